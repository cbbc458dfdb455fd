using System;

namespace OTAP
{
    /// <summary>
    /// 空中配置基本信息
    /// </summary>
    public class AirConfigInfo : ADKCoreEngine_CLR.OverTheAirConfigRequest.ConfigurationData
    {
        /// <summary>
        /// 列表索引
        /// </summary>
        public String Index { get; set; }
        /// <summary>
        /// 日期时间
        /// </summary>
        public DateTime Date_Time { get; set; }
        /// <summary>
        /// 日期时间字符串
        /// </summary>
        public String DateTimeString { get; set; }
        /// <summary>
        /// 信道ID
        /// </summary>
        public String ChannelID { get; set; }
        /// <summary>
        /// 目标台ID
        /// </summary>
        public string TargetRadioID { get; set; }
        /// <summary>
        /// 操作
        /// </summary>
        public String Operation { get; set; }
        /// <summary>
        /// 结果
        /// </summary>
        private String resultString;
        /// <summary>
        /// 设置结果
        /// </summary>
        public String ResultString
        {
            get { return resultString; }
            set { resultString = value; }
        }
        /// <summary>
        /// 是否马上发送
        /// </summary>
        public bool IsSendNow { get; set; }
    }
}
