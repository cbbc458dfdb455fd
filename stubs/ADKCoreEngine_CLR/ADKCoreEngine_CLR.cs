// Stand-in for the radio SDK (ADKCoreEngine_CLR) and the dispatch station behind it. The real SDK
// talks to a dispatch station and its radios; this one only lets OTAP run: its SYS service reports
// one repeater on 127.0.0.1 with a channel for each time slot, and its RCP service answers every
// over-the-air configuration request with success for each entry.
using System.Collections.Generic;
using System.Threading;

namespace ADKCoreEngine_CLR
{
    public enum ServiceType
    {
        RCP,
        SYS,
    }

    public enum TimeoutType
    {
        TIMEOUT_5_MESSAGE_AVAILABLE,
        TIMEOUT_25_COMMAND_AVAILABLE,
    }

    public enum OptionCode
    {
        OTAP_CONFIG_REQUEST,
        OTAP_CONFIG_RESPONSE,
    }

    public enum AirConfigCallType
    {
        CALL_TYPE_PRIVATE_CALL,
    }

    public enum ConfigType
    {
        ConfigRadioId,
        ConfigRxFrequency,
        ConfigTxFrequency,
        ConfigAlias,
        ConfigColorCode,
        ConfigTimeSlot,
        ConfigGps,
        ConfigAddContact,
        ConfigAddGroupList,
        ConfigDeleteContactList,
        ConfigAddRxGroupList,
        ConfigDeleteGroupList,
    }

    public enum SlotType
    {
        Slot1 = 1,
        Slot2 = 2,
    }

    public delegate void ServiceEventHandler(EventBase e);

    public class EventBase
    {
    }

    public class ServiceEvent : EventBase
    {
        public OptionCode _opcode;
        public uint _requestID;
        public object _eventData;
    }

    public class ChannelChangedReport
    {
        public bool _isDelete;
        public uint _channelID;
        public uint _deviceID;
        public uint _channelIP;
        public byte _soltID;
        public int _channelType;
    }

    public class OverTheAirConfigRequest
    {
        public class ConfigurationData
        {
            public AirConfigCallType _callType;
            public ConfigType _configType;
            public uint _dataLen;
            public uint _description;
            public string _descriptionAlias;
            public SlotType _descriptionSlot;
        }

        public uint _sourceID;
        public uint _targetID;
        public byte _count;
        public ConfigurationData[] _configurationDatas;
    }

    public class OverTheAirConfigAnswer
    {
        public int _configType;
        public int _configResult;
    }

    public class OverTheAirConfigAllAnswers
    {
        public int m_nNumber;
        public OverTheAirConfigAnswer[] _allAnswers;
    }

    public class ADKFramework
    {
        private Dictionary<ServiceType, ServiceBase> _services = new Dictionary<ServiceType, ServiceBase>();

        public void Initialize()
        {
            _services[ServiceType.RCP] = new ServiceBase(ServiceType.RCP);
            _services[ServiceType.SYS] = new ServiceBase(ServiceType.SYS);
        }

        /// <summary>
        /// Gives the same service object for a type each time; null before Initialize.
        /// </summary>
        public ServiceBase GetService(ServiceType type)
        {
            ServiceBase service;
            _services.TryGetValue(type, out service);
            return service;
        }

        public void SetHeardBeatInterval(uint channelID, int interval)
        {
        }
    }

    public class ServiceBase
    {
        /// <summary>
        /// The station's device ID, its address (127.0.0.1) and the repeater channel type.
        /// </summary>
        private const uint DEVICE_ID = 1001;
        private const uint LOOPBACK_IP = 0x7F000001;
        private const int REPEATER_CHANNEL = 1;

        private ServiceType _type;
        private ServiceEventHandler _handler;
        private int _lastRequestID = 0;

        public ServiceBase(ServiceType type)
        {
            _type = type;
        }

        /// <summary>
        /// Registering on SYS reports the repeater's two slot channels from a background thread.
        /// </summary>
        public void Register(ServiceEventHandler handler)
        {
            _handler = handler;
            if (_type == ServiceType.SYS)
            {
                ThreadPool.QueueUserWorkItem(delegate
                {
                    for (byte slot = 1; slot <= 2; slot++)
                    {
                        ChannelChangedReport report = new ChannelChangedReport();
                        report._isDelete = false;
                        report._channelID = slot;
                        report._deviceID = DEVICE_ID;
                        report._channelIP = LOOPBACK_IP;
                        report._soltID = slot;
                        report._channelType = REPEATER_CHANNEL;
                        ServiceEvent e = new ServiceEvent();
                        e._eventData = report;
                        _handler(e);
                    }
                });
            }
        }

        public void SetTimeOut(int timeout, TimeoutType type)
        {
        }

        /// <summary>
        /// Returns a new request ID; the answers, one per entry with result 0, follow on another
        /// thread a moment later, after the caller has recorded the ID.
        /// </summary>
        public int SendCommand(object data, OptionCode code, uint channelID)
        {
            int requestID = Interlocked.Increment(ref _lastRequestID);
            OverTheAirConfigRequest request = (OverTheAirConfigRequest)data;
            OverTheAirConfigAllAnswers answers = new OverTheAirConfigAllAnswers();
            answers.m_nNumber = request._configurationDatas.Length;
            answers._allAnswers = new OverTheAirConfigAnswer[answers.m_nNumber];
            for (int i = 0; i < answers.m_nNumber; i++)
            {
                answers._allAnswers[i] = new OverTheAirConfigAnswer();
                answers._allAnswers[i]._configType = (int)request._configurationDatas[i]._configType;
                answers._allAnswers[i]._configResult = 0;
            }
            ThreadPool.QueueUserWorkItem(delegate
            {
                Thread.Sleep(500);
                ServiceEvent e = new ServiceEvent();
                e._opcode = OptionCode.OTAP_CONFIG_RESPONSE;
                e._requestID = (uint)requestID;
                e._eventData = answers;
                _handler(e);
            });
            return requestID;
        }
    }
}
