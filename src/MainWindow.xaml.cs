/*
 * Builds over-the-air configuration commands for a target radio, such as radio ID, RX/TX
 * frequency, alias, color code, slot, GPS and contact or RX group list changes, sends them through
 * the ADK RCP service and logs each result in a grid and a daily CSV file. Each button or setting
 * passes through ParseCommand into InitAriConfigInfo, which appends the entry to one request per
 * target, held either for immediate sending or for a scheduled time. A 2 s timer moves due
 * scheduled entries into per-target batches and sends at most one request per tick while the
 * _sendEnd gate is open. SendCommand closes the gate and maps the returned request ID to the
 * request. Any RCP event reopens the gate, and a config response is matched back by request ID to
 * fill in each entry's result. SYS channel events keep _channelList and the send channel
 * _channelID current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using ADKCoreEngine_CLR;
using System.IO;
using System.Timers;
using System.Media;

namespace OTAP
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Caps how many due scheduled entries CheckScheduleTimer_Elapsed gathers into one batch
        /// for a target. Once a batch holds 11 entries, the target's remaining due entries stay
        /// where they are and are picked up on a later tick, after the batch has been sent.
        /// </summary>
        private const int MAX_COMMAND_COUNT = 11;

        /// <summary>
        /// One channel as reported by a SYS channel-change event. Because this is a struct, items
        /// read from _channelList are copies, so changing them does not change the list.
        /// </summary>
        public struct Channel
        {
            public UInt32 channelID { get; set; }
            public UInt32 ip { get; set; }
            public UInt32 deviceID { get; set; }
            /// <summary>
            /// Slot number of the channel. SelectChannel compares its decimal text with "1" or "2"
            /// to pick the channel for a slot.
            /// </summary>
            public byte soltID { get; set; }
            /// <summary>
            /// Cast straight from the report's raw channel type. A repeater channel makes the slot
            /// combo box appear, and the slot then chooses the channel.
            /// </summary>
            public ChannelType channelType { get; set; }
            public bool isPlaySound { get; set; }
        }

        /// <summary>
        /// The numeric values must match the raw channel type numbers in ChannelChangedReport,
        /// because EventHandler_SYS casts them without any check.
        /// </summary>
        public enum ChannelType
        {
            MOBILE_CHANNEL = 0,
            REPEATER_CHANNEL = 1,
        }

        /// <summary>
        /// Single framework instance. ADK_Initialized must call Initialize on it before any service
        /// is fetched.
        /// </summary>
        ADKFramework _adk = new ADKFramework();
        /// <summary>
        /// Channels currently connected. comboBoxSlotID_SelectionChanged reads the type of the
        /// first item to decide whether slots apply.
        /// </summary>
        ObservableCollection<Channel> _channelList = new ObservableCollection<Channel>();

        /// <summary>
        /// Immediate requests that are ready to go. The timer sends the first one whenever the gate
        /// is open, and SendCommand removes it from the list.
        /// </summary>
        ObservableCollection<OverTheAirConfigRequest> _nowSendCommandList = new ObservableCollection<OverTheAirConfigRequest>();
        /// <summary>
        /// Scheduled per-target requests. Their entries are taken out one by one as each falls due,
        /// so a request can remain here with no entries left.
        /// </summary>
        ObservableCollection<OverTheAirConfigRequest> _timeSendCommandList = new ObservableCollection<OverTheAirConfigRequest>();
        /// <summary>
        /// Every entry ParseCommand has created, bound to the result grid. Result strings are
        /// changed in place, so the grid needs Items.Refresh to show them.
        /// </summary>
        ObservableCollection<OverTheAirConfigRequest.ConfigurationData> _resultList = new ObservableCollection<OverTheAirConfigRequest.ConfigurationData>();

        /// <summary>
        /// Rebuilt by CheckFileName before each write, so rows written after midnight go into the
        /// next day's file.
        /// </summary>
        string _fileName = "";
        /// <summary>
        /// Log folder under the application base directory. SaveHistoryData creates it on the first
        /// write if it does not exist.
        /// </summary>
        public static string _folderPath = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"Data\";
        /// <summary>
        /// File name prefix. CheckFileName appends the date and ".csv" to it.
        /// </summary>
        string _folderfileName = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"Data\OTAP ";
        /// <summary>
        /// Running number shown in the Index column. ParseCommand increments it once per entry,
        /// btnSetInfo_Click uses the change to count entries added, and btnClear_Click resets it to
        /// 1.
        /// </summary>
        int _index = 1;
        /// <summary>
        /// True from SendCommand until a config response arrives. The checkbox handlers read it to
        /// keep the send buttons disabled while a request is out.
        /// </summary>
        bool _isSending = false;
        /// <summary>
        /// Starts false, so the first row written in a run is preceded by the header line.
        /// </summary>
        bool _isWriteHeader = false;


        /// <summary>
        /// Channel that SendCommand sends on. It is set when a channel connects and again whenever
        /// the slot selection picks a channel.
        /// </summary>
        UInt32 _channelID = 0;
        /// <summary>
        /// Set by UpdateTargetIDTime. ParseCommand and InitAriConfigInfo use its decimal text as
        /// the display value and as the request dictionary key.
        /// </summary>
        UInt32 _targetID = 0;

        /// <summary>
        /// Mirrors the timer-send checkbox and chooses between the scheduled path and the immediate
        /// path throughout.
        /// </summary>
        bool _isTimerSend = false;

        /// <summary>
        /// Schedule time built from the date picker and the hour and minute boxes, with seconds
        /// always 0.
        /// </summary>
        DateTime _datetime;
        /// <summary>
        /// Device ID text of the most recently connected channel. Null or "" means no dispatch
        /// station, which makes the timer fail pending batches. It is also written into every CSV
        /// row.
        /// </summary>
        string _dispatchStationName = null;

        /// <summary>
        /// Started in ADK_Initialized. Each tick runs CheckScheduleTimer_Elapsed.
        /// </summary>
        System.Timers.Timer _checkScheduleTimer;
        System.Timers.Timer _sendCommandTimer;

        /// <summary>
        /// One scheduled request per target, keyed by the target ID's decimal text. Entries added
        /// for that target accumulate here until the timer moves them into batches.
        /// </summary>
        Dictionary<string, OverTheAirConfigRequest> _dictionaryScheduleRequest = new Dictionary<string, OverTheAirConfigRequest>();
        /// <summary>
        /// One immediate request per target, keyed like the schedule dictionary. SendCommand
        /// removes the key, so the next immediate entry for that target starts a new request.
        /// </summary>
        Dictionary<string, OverTheAirConfigRequest> _dictionaryRealTimeRequest = new Dictionary<string, OverTheAirConfigRequest>();

        /// <summary>
        /// Maps the request ID returned by the RCP service to the request that was sent.
        /// EventHandler_RCP uses it to attach answers to entries.
        /// </summary>
        Dictionary<int, OverTheAirConfigRequest> _dicCommandList = new Dictionary<int, OverTheAirConfigRequest>();


        /// <summary>
        /// Gate that allows only one request in flight. SendCommand sets it false, and any RCP
        /// ServiceEvent sets it back to true.
        /// </summary>
        bool _sendEnd = true;
        /// <summary>
        /// Batches of due scheduled entries keyed by target ID. The timer sends them one per tick
        /// once no immediate request is waiting.
        /// </summary>
        Dictionary<int, OverTheAirConfigRequest> _dicCanSendCommandList = new Dictionary<int, OverTheAirConfigRequest>();

        /// <summary>
        /// True while entries come from the Set button. InitAriConfigInfo then holds back the
        /// immediate request until all checked settings have been added.
        /// </summary>
        bool _isClickSetBtn = false;
        /// <summary>
        /// Number of checked setting boxes. CheckBoxSelectedCount recomputes it on each checkbox
        /// click and whenever the buttons are re-enabled.
        /// </summary>
        private int _selectCheckBoxSum = 0;

        VersionWindow versionWindow;

        /// <summary>
        /// Work area captured when the window is created. ImageMax_MouseLeftButtonDown uses it for
        /// both sizes of its toggle.
        /// </summary>
        System.Windows.Rect rc = SystemParameters.WorkArea;
        /// <summary>
        /// When true, the next click on the maximize image fills the work area and sets this to
        /// false. When false, the click restores the smaller size.
        /// </summary>
        bool _isMaxSize = true;

        /// <summary>
        /// Init runs after InitializeComponent because it writes to controls that only exist once
        /// the XAML has loaded.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Init();
        }

        /// <summary>
        /// Presets the schedule one minute ahead, so the default time passes the future-time check.
        /// Example: at 14:59:30 the boxes show hour 15 and minute 0. UpdateTargetIDTime builds
        /// 15:00:00 from them, which is still later than now.
        /// </summary>
        private void Init()
        {
            datePicker.SelectedDate = DateTime.Now;
            DateTime now = DateTime.Now;
            now = now.AddMinutes(1);
            textBoxHour.Text = now.Hour.ToString();
            textBoxMinute.Text = now.Minute.ToString();
        }

        #region ADK

        /// <summary>
        /// Initializes the ADK, registers the RCP handler with two 15000 timeouts, registers the
        /// SYS handler, binds the result grid and starts the schedule timer. Any failure in these
        /// steps shows an error and closes the window.
        /// </summary>
        public void ADK_Initialized(object sender, System.EventArgs e)
        {
            try
            {
                _adk.Initialize();

                // The RCP service carries the OTAP config requests and their responses.
                ServiceBase service = _adk.GetService(ServiceType.RCP);
                if (service != null)
                {
                    service.Register(EventHandler_RCP);
                    service.SetTimeOut(15000, TimeoutType.TIMEOUT_5_MESSAGE_AVAILABLE);
                    service.SetTimeOut(15000, TimeoutType.TIMEOUT_25_COMMAND_AVAILABLE);
                }
                // The SYS service reports channels being added or deleted.
                service = _adk.GetService(ServiceType.SYS);
                if (service != null)
                {
                    // A failure to register for SYS is swallowed here, so the RCP setup and the
                    // timer still run.
                    try
                    {
                        service.Register(EventHandler_SYS);
                    }
                    catch (Exception ex)
                    {
                    }
                }
                dataGridResultList.ItemsSource = _resultList;
                // The 2 s period pairs with the 5 s due window in CheckScheduleTimer_Elapsed, which
                // runs on the dispatcher, as the button handlers that edit the same lists do.
                _checkScheduleTimer = new System.Timers.Timer(2000);
                // Elapsed is raised on a pool thread. Invoke blocks that thread until the tick has
                // finished on the dispatcher.
                _checkScheduleTimer.Elapsed += delegate(object timer, ElapsedEventArgs args)
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Action)delegate() { CheckScheduleTimer_Elapsed(timer, args); });
                };
                _checkScheduleTimer.Start();
            }
            catch
            {
                MessageBox.Show("ADK Initial error!", "OTAP", MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
            }
        }
        /// <summary>
        /// Keeps the channel list and the connection display in step with channel reports. A delete
        /// removes the matching channel and, when none remain, clears the station name and disables
        /// the buttons. An add appends the channel, makes it the send channel and enables the
        /// contact and RX group buttons. List and UI changes go through Dispatcher.Invoke.
        /// </summary>
        private void EventHandler_SYS(EventBase e)
        {
            ServiceEvent sEvent = e as ServiceEvent;
            if (sEvent == null)
            {
                return;
            }
            ChannelChangedReport chahnelChange = sEvent._eventData as ChannelChangedReport;
            if (chahnelChange == null)
            {
                return;
            }


            // Delete reports are matched by channel ID. A report whose ID is not in the list
            // changes nothing.
            if (chahnelChange._isDelete)
            {
                for (int i = 0; i < _channelList.Count; i++)
                {
                    if (chahnelChange._channelID == _channelList[i].channelID)
                    {
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Action)delegate()
                        {
                            _channelList.RemoveAt(i);
                            if (_channelList.Count == 0)
                            {
                                // Clearing the name makes the timer report pending batches as
                                // failures instead of sending them.
                                _dispatchStationName = "";
                                textBlockConnection.Text = "Waiting for device connect......";


                                textBoxDispatchID.Text = "";


                                // The Set button is disabled along with the others, although the
                                // add branch below does not enable it. CheckBox_Click and
                                // ChangeButtonIsEnable turn it back on.
                                btnSetInfo.IsEnabled = false;
                                btnContactAdd.IsEnabled = false;
                                btnContactDel.IsEnabled = false;
                                btnRxGroupAdd.IsEnabled = false;
                                btnRxGroupDel.IsEnabled = false;

                            }
                            else
                            {
                                // The station stays on its remaining channel.
                                comboBoxSlotID_SelectionChanged(null, null);
                            }
                        });
                    }
                }
            }
            else
            {
                // Copies the report's fields into a new Channel value before switching to the UI
                // thread.
                Channel channel = new Channel();
                channel.channelID = chahnelChange._channelID;
                channel.deviceID = chahnelChange._deviceID;
                channel.ip = chahnelChange._channelIP;
                channel.soltID = chahnelChange._soltID;
                channel.isPlaySound = false;
                channel.channelType = (ChannelType)chahnelChange._channelType;


                this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Action)delegate()
                 {
                     _channelList.Add(channel);
                     // The newest channel becomes the send channel until the slot selection below
                     // picks another.
                     _channelID = channel.channelID;
                     textBoxDispatchID.Text = channel.deviceID.ToString();
                     _dispatchStationName = channel.deviceID.ToString();

                     textBlockConnection.Text = "Device:  " + channel.deviceID + "  is connected!";
                     _adk.SetHeardBeatInterval(channel.channelID, 0);

                     // A null sender tells the handler to rebuild the slot list, which now counts
                     // the new channel.
                     comboBoxSlotID_SelectionChanged(null, null);
                     btnContactAdd.IsEnabled = true;
                     btnContactDel.IsEnabled = true;
                     btnRxGroupAdd.IsEnabled = true;
                     btnRxGroupDel.IsEnabled = true;
                 });
            }
        }

        /// <summary>
        /// Any RCP ServiceEvent reopens the send gate before its opcode is examined, so events
        /// other than a config response also free the link. Only OTAP_CONFIG_RESPONSE is processed:
        /// its answers are matched to the sent request by request ID, written into the entries and
        /// logged. Exceptions are swallowed.
        /// </summary>
        private void EventHandler_RCP(EventBase e)
        {
            try
            {
                ServiceEvent evt = e as ServiceEvent;
                if (evt == null)
                {
                    return;
                }
                _sendEnd = true;
                switch (evt._opcode)
                {
                    case OptionCode.OTAP_CONFIG_RESPONSE:
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Action)delegate()
                        {
                            // A response whose request ID was never recorded by SendCommand is
                            // ignored, and the buttons stay as they are.
                            if (!_dicCommandList.ContainsKey((int)evt._requestID))
                            {
                                return;
                            }
                            OverTheAirConfigRequest command = _dicCommandList[(int)evt._requestID];

                            OverTheAirConfigAllAnswers otapResult = evt._eventData as OverTheAirConfigAllAnswers;
                            // Treated as a failure of the whole request when there is no answer
                            // object, the first answer is missing, or its config type is -1. Every
                            // entry is then marked with error code FF and logged.
                            if ((otapResult == null) || (otapResult._allAnswers[0] == null) || (otapResult._allAnswers[0]._configType == -1))
                            {
                                for (int j = 0; j < command._configurationDatas.Length; j++)
                                {
                                    AirConfigInfo result = command._configurationDatas[j] as AirConfigInfo;
                                    result.ResultString = "failure( error code: FF)";
                                    SaveHistoryData(result);
                                }

                                _isSending = false;
                                ChangeButtonIsEnable(true);

                                dataGridResultList.Items.Refresh();
                                DataGridScollToEndRow();
                                return;
                            }
                            // Answers pair with entries by position, with answer i going to entry
                            // i, for as many answers as the response reports. Example: a request
                            // with entries for RX and alias that gets m_nNumber 2 sets both
                            // results, one from each answer.
                            for (int i = 0; i < otapResult.m_nNumber; i++)
                            {
                                OverTheAirConfigAnswer answer = otapResult._allAnswers[i];
                                AirConfigInfo result = command._configurationDatas[i] as AirConfigInfo;
                                if (result != null)
                                {
                                    // A missing answer within the list fails only that one entry.
                                    if (answer == null)
                                    {
                                        result.ResultString = "failure";
                                        SaveHistoryData(result);
                                    }
                                    else
                                    {
                                        // A result of 0 means success. Any other code is shown in
                                        // the result text.
                                        if (answer._configResult == 0)
                                        {
                                            result.ResultString = "success";
                                            SaveHistoryData(result);
                                        }
                                        else
                                        {
                                            result.ResultString = "failure (error code: " + answer._configResult + " )";
                                            SaveHistoryData(result);
                                        }
                                        //if type is ConfigRadioId, show the new radio id as target
                                        if (answer._configType == (byte)ConfigType.ConfigRadioId)
                                        {
                                            // After a radio ID change, the target box shows the
                                            // new ID, so later commands go to the radio under its
                                            // new ID.
                                            tBTargetRadioID.Text = command._configurationDatas[i]._description.ToString();
                                        }
                                    }
                                }
                            }

                            // A handled response ends the send and re-enables the buttons
                            // according to the current selections.
                            _isSending = false;
                            ChangeButtonIsEnable(true);

                            dataGridResultList.Items.Refresh();
                            DataGridScollToEndRow();
                        });
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Runs on the dispatcher every 2 s, so it never overlaps with UI-thread edits to the
        /// command lists and dictionaries. Any exception is only written to the console.
        /// </summary>
        private void CheckScheduleTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // First pass: marks each scheduled entry due within the next 5 s. Example: for an
                // entry at 15:00:00, a tick at 14:59:56 gives ts = 4, which marks it. A tick at
                // 15:00:01 gives -1 and does not. The mark stays set, so an entry that waits
                // behind a full batch is still due later.
                if (_timeSendCommandList.Count != 0)
                {
                    foreach (OverTheAirConfigRequest commandInfo in _timeSendCommandList)
                    {
                        foreach (OverTheAirConfigRequest.ConfigurationData configInfo in commandInfo._configurationDatas)
                        {
                            AirConfigInfo airConfigInfo = (AirConfigInfo)configInfo;
                            TimeSpan ts = airConfigInfo.Date_Time - DateTime.Now;
                            if ((ts.TotalSeconds >= 0) && (ts.TotalSeconds <= 5))
                            {
                                airConfigInfo.IsSendNow = true;
                            }
                        }
                    }
                }

                // Immediate requests take precedence. Only the first one is looked at: it is sent
                // if the gate is open, and the tick returns either way, so scheduled batching
                // waits. Returning right after SendCommand also avoids iterating a list that
                // SendCommand has just changed.
                if (_nowSendCommandList.Count != 0)
                {
                    foreach (OverTheAirConfigRequest commandInfo in _nowSendCommandList)
                    {
                        if (_sendEnd)
                        {
                            SendCommand(commandInfo);
                        }
                        return;
                    }
                }

                // Second pass: moves each marked entry out of its scheduled request and into the
                // target's batch, creating the batch if the target has none yet.
                if (_timeSendCommandList.Count != 0)
                {
                    foreach (OverTheAirConfigRequest commandInfo in _timeSendCommandList)
                    {
                        foreach (OverTheAirConfigRequest.ConfigurationData configInfo in commandInfo._configurationDatas)
                        {
                            AirConfigInfo airConfigInfo = (AirConfigInfo)configInfo;
                            if (airConfigInfo.IsSendNow)
                            {
                                if (_dicCanSendCommandList.ContainsKey((int)commandInfo._targetID))
                                {
                                    OverTheAirConfigRequest tempCommand = _dicCanSendCommandList[(int)commandInfo._targetID];
                                    if (tempCommand._configurationDatas.Length >= MAX_COMMAND_COUNT)
                                    {
                                        // The batch is full, so this request's remaining due
                                        // entries keep their mark and are moved on a later tick.
                                        break;
                                    }
                                    else
                                    {
                                        InitConfigurationData(tempCommand, airConfigInfo);
                                    }
                                }
                                else
                                {
                                    // A new batch takes the source and target IDs of the scheduled
                                    // request it comes from.
                                    OverTheAirConfigRequest tempCommand = new OverTheAirConfigRequest();
                                    tempCommand._sourceID = commandInfo._sourceID;
                                    tempCommand._targetID = commandInfo._targetID;
                                    InitConfigurationData(tempCommand, airConfigInfo);
                                    _dicCanSendCommandList.Add((int)commandInfo._targetID, tempCommand);
                                }

                                // Assigning a new, shorter array to the field is safe inside the
                                // foreach, which keeps walking the array it started with.
                                List<OverTheAirConfigRequest.ConfigurationData> list = commandInfo._configurationDatas.ToList();
                                list.Remove(airConfigInfo);
                                commandInfo._configurationDatas = list.ToArray();
                            }
                        }
                    }
                }


                // Sends the first pending batch when the link is free. If no dispatch station is
                // connected, the first batch is dropped instead, with each entry logged as "failure".
                if (_dicCanSendCommandList.Count != 0)
                {
                    foreach (KeyValuePair<int, OverTheAirConfigRequest> commandInfo in _dicCanSendCommandList)
                    {

                        OverTheAirConfigRequest tempCommand = commandInfo.Value;
                        if ((_dispatchStationName == null) || (_dispatchStationName == ""))
                        {
                            for (int j = 0; j < tempCommand._configurationDatas.Length; j++)
                            {
                                AirConfigInfo result = tempCommand._configurationDatas[j] as AirConfigInfo;
                                result.ResultString = "failure";
                                SaveHistoryData(result);
                                this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Action)delegate()
                                {
                                    dataGridResultList.Items.Refresh();
                                });
                            }
                            // Removing an entry during the foreach is followed at once by break,
                            // so the enumerator never moves on after the dictionary has changed.
                            _dicCanSendCommandList.Remove(commandInfo.Key);
                            break;
                        }
                        if (_sendEnd)
                        {
                            // SendCommand removes the batch from the dictionary, so the break must
                            // come before the enumerator advances. While the gate is closed, no
                            // batch is sent this tick.
                            SendCommand(tempCommand);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("CheckScheduleTimer_Elapsed    " + ex);
            }
        }



        /// <summary>
        /// Sends one request on the current channel when the gate is open and records its request
        /// ID. It then removes the request from every queue and dictionary that holds it, so no
        /// later tick sends it again. Errors are only written to the console.
        /// </summary>
        private void SendCommand(OverTheAirConfigRequest configInfo)
        {
            try
            {
                if (!_sendEnd)
                {
                    return;
                }

                // Closed before sending, so no later tick can send until an RCP event reopens the
                // gate.
                _sendEnd = false;
                // Tells the receiver how many entries follow. Example: a batch of three entries
                // sends _count 3.
                configInfo._count = (byte)configInfo._configurationDatas.Length;
                int requestID = _adk.GetService(ServiceType.RCP).SendCommand(configInfo, OptionCode.OTAP_CONFIG_REQUEST, _channelID);
                _isSending = true;
                System.Console.WriteLine("requestID:  " + requestID + "       configInfo._configurationDatas.Length:  " + configInfo._configurationDatas.Length + "    _channelID: " + _channelID);
                // If the RCP service returns an ID that is already recorded, the first mapping is
                // kept.
                if (!_dicCommandList.ContainsKey(requestID))
                {
                    _dicCommandList.Add(requestID, configInfo);
                }

                if (_nowSendCommandList.Contains(configInfo))
                {
                    _nowSendCommandList.Remove(configInfo);
                }

                if (_timeSendCommandList.Contains(configInfo))
                {
                    _timeSendCommandList.Remove(configInfo);
                }

                // Removes by the target key only after checking that the value is this request,
                // because each target has one request per dictionary.
                if (_dictionaryScheduleRequest.ContainsValue(configInfo))
                {
                    _dictionaryScheduleRequest.Remove(configInfo._targetID.ToString());
                }

                if (_dictionaryRealTimeRequest.ContainsValue(configInfo))
                {
                    _dictionaryRealTimeRequest.Remove(configInfo._targetID.ToString());
                }

                if (_dicCanSendCommandList.ContainsValue(configInfo))
                {
                    _dicCanSendCommandList.Remove((int)configInfo._targetID);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error:  SendCommand()");
            }
        }


        #endregion

        #region Button click event

        /// <summary>
        /// Removes the selected entry from the grid and from any pending immediate or scheduled
        /// request that still holds it. An entry that was already sent only leaves the grid. Errors
        /// are swallowed.
        /// </summary>
        private void btnDeleteCommand_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if ((dataGridResultList.SelectedItem == null) || (_resultList.Count == 0))
                {
                    return;
                }
                AirConfigInfo result = dataGridResultList.SelectedItem as AirConfigInfo;
                if (_resultList.Contains(result))
                {
                    _resultList.Remove(result);
                }

                // The entry's TargetRadioID text matches the dictionary keys, because both come
                // from _targetID.ToString().
                if (_dictionaryScheduleRequest.ContainsKey(result.TargetRadioID))
                {
                    OverTheAirConfigRequest commandInfo = _dictionaryScheduleRequest[result.TargetRadioID];
                    if (commandInfo._configurationDatas.Contains(result))
                    {
                        List<OverTheAirConfigRequest.ConfigurationData> list = commandInfo._configurationDatas.ToList();
                        list.Remove(result);
                        commandInfo._configurationDatas = list.ToArray();
                    }
                }

                if (_dictionaryRealTimeRequest.ContainsKey(result.TargetRadioID))
                {
                    OverTheAirConfigRequest commandInfo = _dictionaryRealTimeRequest[result.TargetRadioID];
                    if (commandInfo._configurationDatas.Contains(result))
                    {
                        List<OverTheAirConfigRequest.ConfigurationData> list = commandInfo._configurationDatas.ToList();
                        list.Remove(result);
                        commandInfo._configurationDatas = list.ToArray();
                    }
                }

                // Each scheduled request in the list is searched too, using the same
                // remove-and-rebuild step on its array.
                foreach (OverTheAirConfigRequest commandInfo in _timeSendCommandList)
                {
                    if (commandInfo._configurationDatas.Contains(result))
                    {
                        List<OverTheAirConfigRequest.ConfigurationData> list = commandInfo._configurationDatas.ToList();
                        list.Remove(result);
                        commandInfo._configurationDatas = list.ToArray();
                    }
                }
                DataGridScollToEndRow();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Reads the target ID and, for timer send, the schedule time, which must be in the future.
        /// Immediate sends need a connected dispatch station. A time that can't be read is reported
        /// and returns false.
        /// </summary>
        private bool UpdateTargetIDTime()
        {
            try
            {

                if (tBTargetRadioID.Text == "")
                {
                    ShowMessage("Target RadioID");
                    return false;
                }
                // A parse failure here also lands in the catch below.
                _targetID = UInt32.Parse(tBTargetRadioID.Text);
                if (_isTimerSend)
                {
                    // The time is built with seconds set to 0. Example: hour "9" and minute "30"
                    // on the selected date give 09:30:00 on that day. A date picker with no date
                    // throws and is reported by the catch.
                    _datetime = new DateTime(datePicker.SelectedDate.Value.Year, datePicker.SelectedDate.Value.Month, datePicker.SelectedDate.Value.Day, int.Parse(textBoxHour.Text), int.Parse(textBoxMinute.Text), 0);
                    if (_datetime <= System.DateTime.Now)
                    {
                        MessageBox.Show("Time setting can't be less than the current time!", "OTAP", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                }
                else
                {
                    // The dispatch box is filled only when a channel has connected, so it stands
                    // in for a connection check.
                    if (textBoxDispatchID.Text == "")
                    {
                        MessageBox.Show("Please connect Dispatch station!", "OTAP", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                }


                return true;
            }
            catch (Exception)
            {
                ShowMessage("Time setting");
            }
            return false;
        }

        /// <summary>
        /// Each checked setting becomes its own entry. They are appended in a fixed order to one
        /// immediate request for the target, which is queued once all checked entries are present,
        /// or after the last one when a setting failed its check.
        /// </summary>
        private void btnSetInfo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Set before validating, so that every entry this click adds is held back until
                // all the checked settings are present.
                _isClickSetBtn = true;

                if (!UpdateTargetIDTime())
                {
                    return;
                }
                if (!CheckBoxIsCheck())
                {
                    return;
                }
                if (!ShowWarningText())
                {
                    return;
                }
                // Only immediate sends lock the buttons. Comparing with false leaves an
                // indeterminate (null) state unlocked.
                if ((checkBoxTimerSend.IsChecked == false) && checkBoxTimerSend.IsChecked != null)
                {
                    ChangeButtonIsEnable(false);
                }
                // ParseCommand increments _index once per entry, so the difference from this value
                // counts the entries this click added.
                int firstIndex = _index;
                // Entries are added in a fixed order: radio ID, RX, TX, alias, color code, slot,
                // GPS. Within the request, answers come back in this same order.
                if ((bool)cBRadioID.IsChecked)
                {
                    SetRadioID();
                }
                if ((bool)cBRx.IsChecked)
                {
                    SetRXSeq();
                }
                if ((bool)cBTx.IsChecked)
                {
                    SetTXSeq();
                }
                if ((bool)cBAlias.IsChecked)
                {
                    SetAlias();
                }
                if ((bool)cBColorCode.IsChecked)
                {
                    SetColorCode();
                }
                if ((bool)cBSlot.IsChecked)
                {
                    SetNewSlot();
                }
                if ((bool)cBGPS.IsChecked)
                {
                    SetGpsOnOrOff();
                }
                // A setting that failed added no entry, so InitAriConfigInfo never saw the checked
                // count: the entries added go now, and with none the buttons are freed.
                if (!_isTimerSend && (_index - firstIndex < _selectCheckBoxSum))
                {
                    if (_index == firstIndex)
                    {
                        ChangeButtonIsEnable(true);
                    }
                    else
                    {
                        // Example: three boxes are checked and the RX value fails its range check.
                        // Two entries are added, and 2 < 3 means InitAriConfigInfo never queued
                        // the request, so it is queued here.
                        _nowSendCommandList.Add(_dictionaryRealTimeRequest[_targetID.ToString()]);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Counts the checked boxes among the seven setting checkboxes. The bool casts assume none
        /// of them is in the indeterminate state.
        /// </summary>
        private void CheckBoxSelectedCount()
        {
            _selectCheckBoxSum = 0;
            if ((bool)cBRadioID.IsChecked)
                _selectCheckBoxSum++;
            if ((bool)cBRx.IsChecked)
                _selectCheckBoxSum++;
            if ((bool)cBTx.IsChecked)
                _selectCheckBoxSum++;
            if ((bool)cBAlias.IsChecked)
                _selectCheckBoxSum++;
            if ((bool)cBColorCode.IsChecked)
                _selectCheckBoxSum++;
            if ((bool)cBSlot.IsChecked)
                _selectCheckBoxSum++;
            if ((bool)cBGPS.IsChecked)
                _selectCheckBoxSum++;
        }

        /// <summary>
        /// Only a Yes answer continues. Any other answer cancels the click.
        /// </summary>
        private bool ShowWarningText()
        {
            if (MessageBox.Show("Warning:Do you want to continue ,maybe this operation will cause disconnection between Dispatch Station and terminal?",
            "OTAP", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false with no message when no box is checked. Otherwise it returns false and
        /// names the first checked setting, in radio ID, RX, TX, alias, color code order, whose
        /// text box is empty. Slot and GPS have no text box to check. The outer condition only
        /// skips the field checks when all five boxes have text.
        /// </summary>
        private bool CheckBoxIsCheck()
        {
            if ((!(bool)cBRadioID.IsChecked) && (!(bool)cBRx.IsChecked) &&
                (!(bool)cBTx.IsChecked) && (!(bool)cBAlias.IsChecked) &&
                (!(bool)cBColorCode.IsChecked) && (!(bool)cBSlot.IsChecked) &&
                (!(bool)cBGPS.IsChecked))
            {
                return false;
            }
            if ((tBRadioID.Text == "") || (tBRx.Text == "") || (tBTx.Text == "") ||
                (tBAlias.Text == "") || (tBColorCode.Text == ""))
            {
                if ((tBRadioID.Text == ""))
                {
                    if ((bool)cBRadioID.IsChecked)
                    {
                        ShowMessage("Radio ID");
                        return false;
                    }
                }
                if ((tBRx.Text == ""))
                {
                    if ((bool)cBRx.IsChecked)
                    {
                        ShowMessage("Rx");
                        return false;
                    }
                }
                if ((tBTx.Text == ""))
                {
                    if ((bool)cBTx.IsChecked)
                    {
                        ShowMessage("Tx");
                        return false;
                    }
                }
                if ((tBAlias.Text == ""))
                {
                    if ((bool)cBAlias.IsChecked)
                    {
                        ShowMessage("Alias");
                        return false;
                    }
                }
                if ((tBColorCode.Text == ""))
                {
                    if ((bool)cBColorCode.IsChecked)
                    {
                        ShowMessage("ColorCode");
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Builds a private-call entry with a 4-byte value. If the text does not convert, an error
        /// is shown and no entry is added, which btnSetInfo_Click sees in the index count.
        /// </summary>
        private void SetRadioID()
        {
            try
            {
                AirConfigInfo airConfigInfo = new AirConfigInfo();
                airConfigInfo._callType = AirConfigCallType.CALL_TYPE_PRIVATE_CALL;
                airConfigInfo._configType = ConfigType.ConfigRadioId;
                airConfigInfo._dataLen = 4;
                airConfigInfo._description = Convert.ToUInt32(tBRadioID.Text);
                ParseCommand(airConfigInfo, "modify radio id");

            }
            catch (Exception ex)
            {
                MessageBox.Show("Set RadioID: " + ex.Message, "OTAP", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void SetRXSeq()
        {
            try
            {
                // CheckRxTxType shows its own message. Returning here adds no entry.
                if (!CheckRxTxType(tBRx.Text))
                {
                    return;
                }
                AirConfigInfo airConfigInfo = new AirConfigInfo();
                airConfigInfo._callType = AirConfigCallType.CALL_TYPE_PRIVATE_CALL;
                airConfigInfo._configType = ConfigType.ConfigRxFrequency;
                airConfigInfo._dataLen = 4;

                // Converts MHz to Hz for the radio. Example: "145.5" becomes 145500000.
                // Convert.ToUInt32 rounds to the nearest integer, as CheckRxTxType does.
                airConfigInfo._description = Convert.ToUInt32(double.Parse(tBRx.Text) * 1000000);
                ParseCommand(airConfigInfo, "modify RX frequency");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Set RX: " + ex.Message, "OTAP", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void SetTXSeq()
        {
            try
            {
                if (!CheckRxTxType(tBTx.Text))
                {
                    return;
                }
                // The same build as SetRXSeq, using the TX box and the TX frequency config type.
                AirConfigInfo airConfigInfo = new AirConfigInfo();
                airConfigInfo._callType = AirConfigCallType.CALL_TYPE_PRIVATE_CALL;
                airConfigInfo._configType = ConfigType.ConfigTxFrequency;
                airConfigInfo._dataLen = 4;
                // Same MHz to Hz conversion as RX. Example: "433.0125" becomes 433012500.
                airConfigInfo._description = Convert.ToUInt32(double.Parse(tBTx.Text) * 1000000);
                ParseCommand(airConfigInfo, "modify TX frequency");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Set TX: " + ex.Message, "OTAP", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void SetAlias()
        {
            try
            {
                // The alias travels as text in _descriptionAlias with a data length of 32, not as
                // a numeric value.
                AirConfigInfo airConfigInfo = new AirConfigInfo();
                airConfigInfo._callType = AirConfigCallType.CALL_TYPE_PRIVATE_CALL;
                airConfigInfo._configType = ConfigType.ConfigAlias;
                airConfigInfo._dataLen = 32;
                airConfigInfo._descriptionAlias = tBAlias.Text;
                ParseCommand(airConfigInfo, "modify alias");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Set Alias: " + ex.Message, "OTAP", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void SetColorCode()
        {
            try
            {
                AirConfigInfo airConfigInfo = new AirConfigInfo();
                airConfigInfo._callType = AirConfigCallType.CALL_TYPE_PRIVATE_CALL;
                airConfigInfo._configType = ConfigType.ConfigColorCode;
                airConfigInfo._dataLen = 4;
                airConfigInfo._description = Convert.ToUInt32(tBColorCode.Text);
                ParseCommand(airConfigInfo, "modify color code");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Set ColorCode: " + ex.Message, "OTAP", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void SetNewSlot()
        {
            try
            {
                // The slot is parsed by name from the combo box's selected value into SlotType. A
                // value that is not a SlotType name throws and is shown as an error.
                AirConfigInfo airConfigInfo = new AirConfigInfo();
                airConfigInfo._callType = AirConfigCallType.CALL_TYPE_PRIVATE_CALL;
                airConfigInfo._configType = ConfigType.ConfigTimeSlot;
                airConfigInfo._dataLen = 4;
                airConfigInfo._descriptionAlias = string.Empty;
                airConfigInfo._descriptionSlot = (SlotType)Enum.Parse(typeof(SlotType), (string)cbBSlot.SelectedValue);
                ParseCommand(airConfigInfo, "modify slot");

            }
            catch (Exception ex)
            {
                MessageBox.Show("Set NewSlot: " + ex.Message, "TMS", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void SetGpsOnOrOff()
        {
            try
            {
                AirConfigInfo airConfigInfo = new AirConfigInfo();
                airConfigInfo._callType = AirConfigCallType.CALL_TYPE_PRIVATE_CALL;
                airConfigInfo._configType = ConfigType.ConfigGps;
                airConfigInfo._dataLen = 4;
                // Sends 1 when the On radio button is checked and 0 otherwise, including when
                // neither is checked.
                airConfigInfo._description = (uint)((radioButtonOn.IsChecked == true) ? 1 : 0);
                ParseCommand(airConfigInfo, "Set Gps");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Set Gps: " + ex.Message, "OTAP", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Accepts an RX/TX text only when its integer MHz part is between 100 and 941 and the
        /// value in Hz ends in 0 or 5. Example: "145.5" gives 145500000, which ends in 0 and is
        /// accepted. "145.0000012" gives 145000001, which is rejected. Text that does not parse
        /// returns false with no message.
        /// </summary>
        private bool CheckRxTxType(string rxtx)
        {
            try
            {
                string[] strTempRxTx = rxtx.Split('.');
                // Only the text before the first dot is checked, so "941.9" passes this range
                // test.
                if ((int.Parse(strTempRxTx[0]) > 941) || (int.Parse(strTempRxTx[0]) < 100))
                {
                    MessageBox.Show("Rx/Tx value invalid, valid range: 100.000000-941.000000.", "OTAP", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
                // Rounded to the nearest Hz, as SetRXSeq and SetTXSeq convert the value sent.
                uint tempRxTx = Convert.ToUInt32(double.Parse(rxtx) * 1000000);
                // The last decimal digit of the Hz value decides whether it is a multiple of 5.
                string lastNum = tempRxTx.ToString().Substring(tempRxTx.ToString().Length - 1, 1);
                if ((lastNum == "0") || (lastNum == "5"))
                {
                    return true;
                }
                else
                {
                    MessageBox.Show("Rx/Tx value must be multiple of 5, which indicates 100.000000-941.000000 respectively.", "OTAP", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }



        /// <summary>
        /// Validates the target, name and call ID, then adds an add-contact entry, or an
        /// add-group-list entry when the call type index is 1. The duplicate check looks through
        /// the target's pending scheduled request and rejects a match on either the name or the
        /// call ID.
        /// </summary>
        private void btnContactAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // False means InitAriConfigInfo queues the immediate request as soon as this entry
                // is added.
                _isClickSetBtn = false;
                if (!UpdateTargetIDTime())
                {
                    return;
                }
                if (tBName.Text == "")
                {
                    ShowMessage("Contact name");
                    return;
                }
                if (tBCallID.Text == "")
                {
                    ShowMessage("Contact call id");
                    return;
                }

                if (_dictionaryScheduleRequest.ContainsKey(_targetID.ToString()))
                {
                    OverTheAirConfigRequest commandInfo = _dictionaryScheduleRequest[_targetID.ToString()];
                    for (int i = 0; i < commandInfo._configurationDatas.Length; i++)
                    {
                        OverTheAirConfigRequest.ConfigurationData configData = commandInfo._configurationDatas[i];
                        if ((configData._descriptionAlias == tBName.Text) ||
                            (configData._description == Convert.ToUInt32(tBCallID.Text)))
                        {
                            MessageBox.Show("Contact already exists", "OTAP", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                    }
                }

                // As in btnSetInfo_Click, only immediate mode locks the buttons while the entry is
                // sent.
                if ((checkBoxTimerSend.IsChecked == false) && checkBoxTimerSend.IsChecked != null)
                {
                    ChangeButtonIsEnable(false);
                }

                AirConfigInfo airConfigInfo = new AirConfigInfo();
                airConfigInfo._callType = AirConfigCallType.CALL_TYPE_PRIVATE_CALL;
                airConfigInfo._configType = (cbBCallType.SelectedIndex == 1) ? ConfigType.ConfigAddGroupList : ConfigType.ConfigAddContact;
                airConfigInfo._dataLen = 36;
                airConfigInfo._descriptionAlias = tBName.Text;
                airConfigInfo._description = Convert.ToUInt32(tBCallID.Text);

                if (cbBCallType.SelectedIndex == 0)
                {
                    ParseCommand(airConfigInfo, "add private contact");
                }
                else
                {
                    ParseCommand(airConfigInfo, "add group contact");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "OTAP", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Adds a delete entry for the call ID. Private and group deletes use the same config type
        /// and differ only in the operation text logged.
        /// </summary>
        private void btnContactDel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _isClickSetBtn = false;
                if (!UpdateTargetIDTime())
                {
                    return;
                }
                if (tBCallID.Text == "")
                {
                    ShowMessage("Contact call id");
                    return;
                }
                if ((checkBoxTimerSend.IsChecked == false) && checkBoxTimerSend.IsChecked != null)
                {
                    ChangeButtonIsEnable(false);
                }
                AirConfigInfo airConfigInfo = new AirConfigInfo();
                airConfigInfo._callType = AirConfigCallType.CALL_TYPE_PRIVATE_CALL;
                airConfigInfo._configType = ConfigType.ConfigDeleteContactList;
                airConfigInfo._dataLen = 4;
                airConfigInfo._description = Convert.ToUInt32(tBCallID.Text);
                if (cbBCallType.SelectedIndex == 0)
                {
                    ParseCommand(airConfigInfo, "delete private contact");
                }
                else
                {
                    ParseCommand(airConfigInfo, "delete group contact");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "OTAP", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Adds an entry that puts the call ID into the target's RX group list.
        /// </summary>
        private void btnRxGroupAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _isClickSetBtn = false;
                if (!UpdateTargetIDTime())
                {
                    return;
                }
                if (tBRxGroupCallID.Text == "")
                {
                    ShowMessage("Rx group list call id");
                    return;
                }
                if ((checkBoxTimerSend.IsChecked == false) && checkBoxTimerSend.IsChecked != null)
                {
                    ChangeButtonIsEnable(false);
                }
                AirConfigInfo airConfigInfo = new AirConfigInfo();
                airConfigInfo._callType = AirConfigCallType.CALL_TYPE_PRIVATE_CALL;
                airConfigInfo._configType = ConfigType.ConfigAddRxGroupList;
                airConfigInfo._dataLen = 4;
                airConfigInfo._description = Convert.ToUInt32(tBRxGroupCallID.Text);
                ParseCommand(airConfigInfo, "add Rx group");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "OTAP", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Adds an entry that deletes the call ID from the target's group list.
        /// </summary>
        private void btnRxGroupDel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _isClickSetBtn = false;
                if (!UpdateTargetIDTime())
                {
                    return;
                }
                if (tBRxGroupCallID.Text == "")
                {
                    ShowMessage("Rx group list call id");
                    return;
                }
                if ((checkBoxTimerSend.IsChecked == false) && checkBoxTimerSend.IsChecked != null)
                {
                    ChangeButtonIsEnable(false);
                }
                AirConfigInfo airConfigInfo = new AirConfigInfo();
                airConfigInfo._callType = AirConfigCallType.CALL_TYPE_PRIVATE_CALL;
                airConfigInfo._configType = ConfigType.ConfigDeleteGroupList;
                airConfigInfo._dataLen = 4;
                airConfigInfo._description = Convert.ToUInt32(tBRxGroupCallID.Text);
                ParseCommand(airConfigInfo, "delete Rx group");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "OTAP", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// 将输入的命令转换成固定格式。
        /// </summary>
        private void ParseCommand(AirConfigInfo airConfig, string operation)
        {
            // Fills in the display fields of a new entry: its running index, the dispatch name,
            // the operation text, the target, the time and the initial result, which is "pending"
            // when scheduled and "sending" when immediate. It then hands the entry to
            // InitAriConfigInfo and adds it to the grid. Exceptions are swallowed, so a failed
            // entry never reaches the grid.
            try
            {
                if (_isTimerSend)
                {
                    // Rebuilt from the same boxes that UpdateTargetIDTime has already checked. The
                    // timer later compares this time with now.
                    _datetime = new DateTime(datePicker.SelectedDate.Value.Year, datePicker.SelectedDate.Value.Month, datePicker.SelectedDate.Value.Day, int.Parse(textBoxHour.Text), int.Parse(textBoxMinute.Text), 0);
                }
                // Post-increment, so the first entry of a run gets index "1" and _index moves to
                // 2.
                airConfig.Index = (_index++).ToString();
                airConfig.ChannelID = _dispatchStationName;
                airConfig.Operation = operation;
                airConfig.TargetRadioID = _targetID.ToString();
                if (_isTimerSend)
                {
                    airConfig.Date_Time = _datetime;
                    airConfig.DateTimeString = _datetime.ToString("yyyy-MM-dd HH:mm:ss");
                    airConfig.ResultString = "pending";
                }
                else
                {
                    airConfig.DateTimeString = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    airConfig.ResultString = "sending";
                }
                InitAriConfigInfo(airConfig);
                _resultList.Add(airConfig);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Finds or creates the target's request in the dictionary for the current mode and appends
        /// the entry. A scheduled request is added once to the scheduled list. An immediate request
        /// from the Set button is queued only when its entry count equals the checked count, while
        /// other immediate requests are queued at once. Example: with two boxes checked, the first
        /// entry gives length 1 and is not queued, and the second gives 2 and is queued.
        /// </summary>
        private void InitAriConfigInfo(OverTheAirConfigRequest.ConfigurationData addAirConfigInfo)
        {
            try
            {
                if (_isTimerSend)
                {
                    OverTheAirConfigRequest commandInfo;

                    if (_dictionaryScheduleRequest.ContainsKey(_targetID.ToString()))
                    {
                        commandInfo = _dictionaryScheduleRequest[_targetID.ToString()];
                    }
                    else
                    {
                        commandInfo = new OverTheAirConfigRequest();
                        // New requests use source ID 0. The target ID is the one read by
                        // UpdateTargetIDTime.
                        commandInfo._sourceID = 0;
                        commandInfo._targetID = _targetID;
                        _dictionaryScheduleRequest.Add(_targetID.ToString(), commandInfo);
                    }

                    InitConfigurationData(commandInfo, addAirConfigInfo);

                    if (!_timeSendCommandList.Contains(commandInfo))
                    {
                        _timeSendCommandList.Add(commandInfo);
                    }
                }
                else
                {
                    OverTheAirConfigRequest commandInfo;

                    if (_dictionaryRealTimeRequest.ContainsKey(_targetID.ToString()))
                    {
                        commandInfo = _dictionaryRealTimeRequest[_targetID.ToString()];
                    }
                    else
                    {
                        commandInfo = new OverTheAirConfigRequest();
                        commandInfo._sourceID = 0;
                        commandInfo._targetID = _targetID;
                        _dictionaryRealTimeRequest.Add(_targetID.ToString(), commandInfo);
                    }

                    InitConfigurationData(commandInfo, addAirConfigInfo);

                    // The Contains check stops a request that is already queued from being queued
                    // twice when more entries are added to it.
                    if (!_nowSendCommandList.Contains(commandInfo))
                    {
                        if ((_selectCheckBoxSum > 0) && _isClickSetBtn)
                        {
                            if (commandInfo._configurationDatas.Length == _selectCheckBoxSum)
                            {
                                _nowSendCommandList.Add(commandInfo);
                            }
                        }
                        else
                        {
                            _nowSendCommandList.Add(commandInfo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Appends by building a new array one element longer. A null array becomes a one-element
        /// array. Code holding the old array, such as a foreach in progress, keeps seeing the old
        /// contents.
        /// </summary>
        private void InitConfigurationData(OverTheAirConfigRequest airConfigInfo, OverTheAirConfigRequest.ConfigurationData configData)
        {
            try
            {
                if (airConfigInfo._configurationDatas == null)
                {
                    airConfigInfo._configurationDatas = new OverTheAirConfigRequest.ConfigurationData[] { configData };
                }
                else
                {
                    List<OverTheAirConfigRequest.ConfigurationData> list = new List<OverTheAirConfigRequest.ConfigurationData>();
                    for (int i = 0; i < airConfigInfo._configurationDatas.Length; i++)
                    {
                        list.Add(airConfigInfo._configurationDatas[i]);

                    }
                    list.Add(configData);
                    airConfigInfo._configurationDatas = null;
                    airConfigInfo._configurationDatas = list.ToArray();
                }
            }
            catch (Exception ex)
            {
            }
        }
        #endregion

        /// <summary>
        /// Every message gets the " can't be empty" suffix, whatever field name is passed in.
        /// </summary>
        private void ShowMessage(string message)
        {
            MessageBox.Show(message + " can't be empty,please try again!", "TMS", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        #region Operation change ui

        //最小化按钮事件
        private void ImageMin_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
        //关闭按钮事件
        private void ImageClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Each click opens a new version window. The field keeps only the most recent one.
        /// </summary>
        private void ImageVersion_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            versionWindow = new VersionWindow();
            versionWindow.Show();
        }

        /// <summary>
        /// 将整数类型转换成IP字符串
        /// </summary>
        private string numberToIp(uint intIp)
        {
            byte[] ipBytes_128 = BitConverter.GetBytes(intIp);
            return string.Format("{0}.{1}.{2}.{3}", ipBytes_128[3], ipBytes_128[2], ipBytes_128[1], ipBytes_128[0]);
        }

        private void WindowTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        private void TBlockTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        /// <summary>
        /// Empties both send lists, both request dictionaries and the grid, restarts numbering at
        /// 1, and re-enables the buttons.
        /// </summary>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            _nowSendCommandList.Clear();
            _timeSendCommandList.Clear();
            _dictionaryScheduleRequest.Clear();
            _dictionaryRealTimeRequest.Clear();
            _resultList.Clear();
            _index = 1;
            ChangeButtonIsEnable(true);
        }

        private void textBoxHour_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The 0 to 23 range matches what the DateTime constructor in UpdateTargetIDTime
            // accepts for the hour.
            UtilTools.LimitTextBoxInput(sender as TextBox, e, 00, 23);
        }

        private void textBoxMinute_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The 0 to 59 range matches what the DateTime constructor accepts for the minute.
            UtilTools.LimitTextBoxInput(sender as TextBox, e, 0, 59);
        }

        private void tBTargetRadioID_TextChanged(object sender, TextChangedEventArgs e)
        {
            UtilTools.LimitTextBoxInput(sender as TextBox, e, 0, 16776415);
        }

        private void tBRadioID_TextChanged(object sender, TextChangedEventArgs e)
        {
            UtilTools.LimitTextBoxInput(sender as TextBox, e, 1, 16776415);
        }

        private void tBName_TextChanged(object sender, TextChangedEventArgs e)
        {
            UtilTools.LimitTextInputLength(sender as TextBox, 16);
        }

        private void tBColorCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            UtilTools.LimitTextBoxInput(sender as TextBox, e, 0, 15);
        }

        private void tBRx_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The box allows 1 to 941, and CheckRxTxType additionally requires at least 100 when
            // the setting is sent.
            UtilTools.LimitTextBoxInputDouble(sender as TextBox, e, 1, 941);
        }





        /// <summary>
        /// Selects the last row and scrolls to it so the newest entry is visible. An empty list
        /// returns early, because index Count - 1 would then be -1.
        /// </summary>
        private void DataGridScollToEndRow()
        {
            try
            {
                if (_resultList.Count == 0)
                {
                    return;
                }


                this.dataGridResultList.SelectedIndex = _resultList.Count - 1;
                this.dataGridResultList.ScrollIntoView(_resultList[_resultList.Count - 1], null);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Switches between scheduled and immediate modes. Scheduled mode always re-enables the
        /// buttons, since scheduled entries only queue and do not wait on the link. Immediate mode
        /// keeps them disabled while a send is out. The date and time controls are visible only in
        /// scheduled mode.
        /// </summary>
        private void checkBoxTimerSend_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            if ((bool)checkBoxTimerSend.IsChecked)
            {
                _isTimerSend = true;
                ChangeButtonIsEnable(true);

                datePicker.Visibility = Visibility.Visible;
                textBoxHour.Visibility = Visibility.Visible;
                textBoxMinute.Visibility = Visibility.Visible;
                label1.Visibility = Visibility.Visible;

            }
            else
            {
                _isTimerSend = false;
                if (_isSending)
                {
                    ChangeButtonIsEnable(false);
                }
                else
                {
                    ChangeButtonIsEnable(true);
                }
                datePicker.Visibility = Visibility.Collapsed;
                textBoxHour.Visibility = Visibility.Collapsed;
                textBoxMinute.Visibility = Visibility.Collapsed;
                label1.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// A null sender means the call comes from code after the channel list changed. The slot
        /// list is then rebuilt, with one slot for one channel and two otherwise, and the first
        /// slot is selected. For a repeater, the slot picks the send channel. Otherwise the first
        /// channel is used. The tooltip shows the chosen channel's IP address and type.
        /// </summary>
        private void comboBoxSlotID_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // With no channels there is nothing to select, and _channelID keeps its last
                // value.
                if (_channelList.Count == 0)
                {
                    return;
                }
                Channel selectedChannel = _channelList[0];
                if (selectedChannel.channelType == ChannelType.REPEATER_CHANNEL)
                {
                    textBlockSlotID.Visibility = Visibility.Visible;
                    comboBoxSlotID.Visibility = Visibility.Visible;

                    if (null == sender)
                    {
                        ObservableCollection<string> list = new ObservableCollection<string>();
                        comboBoxSlotID.ItemsSource = list;

                        list.Clear();

                        if (_channelList.Count == 1)
                        {
                            list.Add("Slot 1");
                        }
                        else
                        {
                            list.Add("Slot 1");
                            list.Add("Slot 2");
                        }
                        comboBoxSlotID.SelectedIndex = 0;
                    }

                    Channel tempChannel = SelectChannel(comboBoxSlotID.SelectedIndex);
                    _channelID = tempChannel.channelID;
                    // Parsing the uint's own text gives back the same value, which numberToIp
                    // formats as an IP address.
                    tBDispatchID.ToolTip = "Channel IP:" + numberToIp(uint.Parse(tempChannel.ip.ToString())) + "\nChannel Type: " + tempChannel.channelType;
                }
                else
                {
                    textBlockSlotID.Visibility = Visibility.Collapsed;
                    comboBoxSlotID.Visibility = Visibility.Collapsed;
                    textBoxDispatchID.Text = _channelList[0].deviceID.ToString();
                    _channelID = _channelList[0].channelID;
                    tBDispatchID.ToolTip = "Channel IP:" + numberToIp(uint.Parse(_channelList[0].ip.ToString())) + "\nChannel Type: " + _channelList[0].channelType;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Index 0 looks for the slot 1 channel, and any other index looks for slot 2. When no
        /// channel has that slot, the first channel is returned. This requires at least one
        /// channel.
        /// </summary>
        private Channel SelectChannel(int selectIndex)
        {
            if (selectIndex == 0)
            {
                foreach (Channel channel in _channelList)
                {
                    if (channel.soltID.ToString() == "1")
                    {
                        return channel;
                    }
                }
            }
            else
            {
                foreach (Channel channel in _channelList)
                {
                    if (channel.soltID.ToString() == "2")
                    {
                        return channel;
                    }
                }
            }
            return _channelList[0];
        }

        /// <summary>
        /// The null checks are there because SelectionChanged can fire while the window is still
        /// loading its XAML, before the named controls are set. The group call type (index 1)
        /// disables contact delete.
        /// </summary>
        private void cbBCallType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbBCallType != null)
            {
                if (cbBCallType.SelectedIndex == 1)
                {
                    btnContactDel.IsEnabled = false;
                }
                else
                {
                    if (btnContactDel != null)
                    {
                        btnContactDel.IsEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Appends one CSV row to the file for the current day, creating the folder and file when
        /// needed. The header goes into each new file, and before a run's first row. Commas in
        /// fields are not escaped.
        /// </summary>
        private void SaveHistoryData(AirConfigInfo airConfigInfo)
        {
            try
            {
                CheckFileName();
                // An empty file is created and closed first, so that the appending writers below
                // can open it.
                if (!File.Exists(_fileName))
                {
                    if (!Directory.Exists(_folderPath))
                    {
                        Directory.CreateDirectory(_folderPath);
                    }
                    using (FileStream fs = new FileStream(_fileName, FileMode.Create))
                    {
                        fs.Close();
                    }
                    // A new file needs its own header, even in the middle of a run.
                    _isWriteHeader = false;

                }
                if (!_isWriteHeader)
                {
                    _isWriteHeader = true;
                    // Encoding.Default writes in the system's ANSI code page.
                    using (StreamWriter sw = new StreamWriter(_fileName, true, Encoding.Default))
                    {
                        sw.WriteLine("Index,Date Time,Dispatch ID,Target ID,Operation,Result");
                        sw.Close();
                    }
                }
                using (StreamWriter sw = new StreamWriter(_fileName, true, Encoding.Default))
                {
                    // The column order matches the header line: index, time, dispatch ID, target
                    // ID, operation, result.
                    sw.WriteLine(airConfigInfo.Index + "," + airConfigInfo.DateTimeString + "," + _dispatchStationName + "," + airConfigInfo.TargetRadioID + "," + airConfigInfo.Operation + "," + airConfigInfo.ResultString);
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("SaveHistoryData    " + ex);
            }
        }

        /// <summary>
        /// Month and day have no leading zeros, so the file is named "OTAP " followed by year-M-d
        /// and ".csv".
        /// </summary>
        private void CheckFileName()
        {
            _fileName = _folderfileName + DateTime.Now.Year + "-" + DateTime.Now.Month + "-" + DateTime.Now.Day + ".csv";
        }

        /// <summary>
        /// The Set button is enabled only when at least one setting is checked and no send is
        /// outstanding.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBoxSelectedCount();
            if (_selectCheckBoxSum == 0)
            {
                btnSetInfo.IsEnabled = false;
            }
            else
            {
                if (_isSending)
                {
                    btnSetInfo.IsEnabled = false;
                }
                else
                {
                    btnSetInfo.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// False disables all five send buttons. True re-enables them according to state: Set needs
        /// at least one checked setting, and contact delete stays off for the group call type.
        /// </summary>
        private void ChangeButtonIsEnable(bool isEnable)
        {
            if (!isEnable)
            {
                btnSetInfo.IsEnabled = false;
                btnContactAdd.IsEnabled = false;
                btnContactDel.IsEnabled = false;
                btnRxGroupAdd.IsEnabled = false;
                btnRxGroupDel.IsEnabled = false;
            }
            else
            {
                CheckBoxSelectedCount();
                if (_selectCheckBoxSum == 0)
                {
                    btnSetInfo.IsEnabled = false;
                }
                else
                {
                    btnSetInfo.IsEnabled = true;
                }

                if (cbBCallType.SelectedIndex == 1)
                {
                    btnContactDel.IsEnabled = false;
                }
                else
                {
                    btnContactDel.IsEnabled = true;
                }
                btnContactAdd.IsEnabled = true;
                btnRxGroupAdd.IsEnabled = true;
                btnRxGroupDel.IsEnabled = true;
            }
        }
        #endregion

        /// <summary>
        /// Toggles between filling the work area and a restored size. The restored size is capped
        /// at 800 by 750 and is offset using the constants 800 and 860. Example: a 1920 by 1040
        /// work area gives an 800 by 750 window at Left 560 and Top 90.
        /// </summary>
        private void ImageMax_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (_isMaxSize)
                {
                    _isMaxSize = false;

                    this.Width = rc.Width;
                    this.Height = rc.Height;

                    this.Left = 0;
                    this.Top = 0;
                }
                else
                {
                    _isMaxSize = true;

                    if (rc.Height > 750)
                    {
                        this.Height = 750;
                    }
                    else
                    {
                        this.Height = rc.Height;
                    }

                    if (rc.Width > 800)
                    {
                        this.Width = 800;
                    }
                    else
                    {
                        this.Width = rc.Width;
                    }



                    this.Left = (rc.Width - 800) / 2;
                    this.Top = (rc.Height - 860) / 2;
                }
            }
            catch (Exception ex)
            {
            }

        }


    }
}
