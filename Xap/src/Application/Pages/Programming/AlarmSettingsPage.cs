/*
 * Edits one alarm of a channel on a connected logger. The constructor stores the alarm, its
 * AlarmFunction, the channel and the config, then Populate copies the function's stored values
 * into bindable properties; ApplySettings writes them back, narrowing thresholds to float, turning
 * mask lists into arrays and copying the sample interval from the channel's command. Mediator
 * messages keep the page in step: a logging unit change for this channel and device updates
 * LoggingUnit, and a transmission mode change on this config rebuilds the four alarm masks from
 * the config's modem, SMS and FTP settings. The threshold and deadband setters record a validation
 * error when a value is NaN.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Valmebex.MVVM;
using Valmebex.Data;
using Xap.Foundation;
using Xap.Foundation.Commands;
using Xap.Properties;
using Valmebex.MVVM.Messaging;
using Alarm = Xap.Foundation.Alarm;

namespace Xap.Application.Pages.Programming
{
    public class AlarmSettingsPage : BaseDevicePage
    {
        public const string TAG = "Alarm Settings Page";

        // -----------------------------------------------
        //                      Properties
        // -----------------------------------------------
        private XapConfig m_Config;
        public XapConfig Config
        {
            get { return m_Config; }
            private set
            {
                m_Config = value;
                OnPropertyChanged(() => Config);
            }
        }

        private Alarm m_Alarm;
        public Alarm Alarm
        {
            get { return m_Alarm; }
            set
            {
                m_Alarm = value;
                OnPropertyChanged(() => Alarm);
            }
        }

        private AlarmFunction m_AlarmFunction;
        public AlarmFunction AlarmFunction
        {
            get { return m_AlarmFunction; }
            set
            {
                m_AlarmFunction = value;
                OnPropertyChanged(() => AlarmFunction);
            }
        }

        /// <summary>
        /// Each mask has three nullable slots, filled by GetAlarmMask in the order alarm log, SMS,
        /// FTP.
        /// </summary>
        private NullableBoolList m_LowAlarmClearMask;
        public NullableBoolList LowAlarmClearMask
        {
            get { return m_LowAlarmClearMask; }
            set
            {
                m_LowAlarmClearMask = value;
                OnPropertyChanged(() => LowAlarmClearMask);
            }
        }

        private NullableBoolList m_LowAlarmEnableMask;
        public NullableBoolList LowAlarmEnableMask
        {
            get { return m_LowAlarmEnableMask; }
            set
            {
                m_LowAlarmEnableMask = value;
                OnPropertyChanged(() => LowAlarmEnableMask);
            }
        }

        private NullableBoolList m_HighAlarmClearMask;
        public NullableBoolList HighAlarmClearMask
        {
            get { return m_HighAlarmClearMask; }
            set
            {
                m_HighAlarmClearMask = value;
                OnPropertyChanged(() => HighAlarmClearMask);
            }
        }

        private NullableBoolList m_HighAlarmEnableMask;
        public NullableBoolList HighAlarmEnableMask
        {
            get { return m_HighAlarmEnableMask; }
            set
            {
                m_HighAlarmEnableMask = value;
                OnPropertyChanged(() => HighAlarmEnableMask);
            }
        }

        private bool m_AlarmEnabled;
        public bool AlarmEnabled
        {
            get
            {
                return m_AlarmEnabled;
            }
            set
            {
                m_AlarmEnabled = value;
                OnPropertyChanged(() => AlarmEnabled);
            }
        }

        /// <summary>
        /// Held as double for binding; ApplySettings narrows it to float when writing back.
        /// </summary>
        private double m_LowThreshold;
        public double LowThreshold
        {
            get
            {
                return m_LowThreshold;
            }
            set
            {
                // The field is stored before ValidateIsNAN runs because that check reads all three
                // values through their properties.
                m_LowThreshold = value;
                ValidateIsNAN();
                OnPropertyChanged(() => LowThreshold);
            }
        }

        private double m_HighThreshold;
        public double HighThreshold
        {
            get
            {
                return m_HighThreshold;
            }
            set
            {
                m_HighThreshold = value;
                ValidateIsNAN();
                OnPropertyChanged(() => HighThreshold);
            }
        }

        private float m_Deadband;
        public float Deadband
        {
            get
            {
                return m_Deadband;
            }
            set
            {
                m_Deadband = value;
                ValidateIsNAN();
                OnPropertyChanged(() => Deadband);
            }
        }

        private Unit m_LoggingUnit;
        public Unit LoggingUnit
        {
            get { return m_LoggingUnit; }
            set
            {
                m_LoggingUnit = value;
                OnPropertyChanged(() => LoggingUnit);
            }
        }

        private List<TimeIntervalType> m_IntervalList;
        public List<TimeIntervalType> IntervalList
        {
            get { return m_IntervalList; }
            set
            {
                m_IntervalList = value;
                OnPropertyChanged(() => IntervalList);
            }
        }

        private TimeInterval m_DebounceDelay;
        public TimeInterval DebounceDelay
        {
            get
            {
                return m_DebounceDelay;
            }
            set
            {
                m_DebounceDelay = value;
                OnPropertyChanged(() => DebounceDelay);
            }
        }

        private RelayCommand m_Apply;
        public RelayCommand ApplyCommand
        {
            get
            {
                return m_Apply;
            }
            set
            {
                m_Apply = value;
                OnPropertyChanged(() => ApplyCommand);
            }
        }

        /// <summary>
        /// Used to match unit-change messages by channel index and, in ApplySettings, to choose
        /// where the sample interval comes from.
        /// </summary>
        private Channel m_channel;
        private bool m_IsSubAlarm;

        // -----------------------------------------------
        //                      Class Constructor
        // -----------------------------------------------
        public AlarmSettingsPage(Channel channel, Alarm alarm, XapConfig config, XapDevice device)
            : base(device)
        {
            this.DisplayName = Resources.sAlarmSettingsPage_Header; 

            // Config and AlarmFunction are set before Populate runs at the end of the constructor,
            // because Populate reads AlarmFunction and its mask step reads Config.
            Config = config;
            Alarm = alarm;
            AlarmFunction = alarm.AlarmFunction;
            this.m_AlarmEnabled = true;
            m_channel = channel;

            // The command has no can-execute check and simply calls ApplySettings.
            ApplyCommand = new RelayCommand(p => this.ApplySettings());

            // Ten fixed choices, from OFF up to one hour.
            IntervalList = new List<TimeIntervalType>()
            {
                new TimeIntervalType(TimeInterval.OFF),
                new TimeIntervalType(TimeInterval.ONE_MIN),
                new TimeIntervalType(TimeInterval.TWO_MIN),
                new TimeIntervalType(TimeInterval.THREE_MIN),
                new TimeIntervalType(TimeInterval.FIVE_MIN),
                new TimeIntervalType(TimeInterval.TEN_MIN),
                new TimeIntervalType(TimeInterval.FIFTEEN_MIN),
                new TimeIntervalType(TimeInterval.TWENTY_MIN),
                new TimeIntervalType(TimeInterval.THIRTY_MIN),
                new TimeIntervalType(TimeInterval.ONE_HOUR)
            };

            this.Populate();
        }

        // -----------------------------------------------
        //                     Public Methods
        // -----------------------------------------------
        public void Populate()
        {
            // Reads each field's Value, so AlarmFunction must already hold its settings;
            // Enabled.Value.Value throws InvalidOperationException when the nullable flag is
            // empty.
            m_IsSubAlarm = this.Alarm.ChannelIndex.SubChannel == SubChannel.B;

            AlarmEnabled = AlarmFunction.Enabled.Value.Value;
            LowThreshold = AlarmFunction.LowThreshold.Value;
            HighThreshold = AlarmFunction.HighThreshold.Value;
            Deadband = AlarmFunction.Deadband.Value;
            DebounceDelay = AlarmFunction.DebounceDelay.Value;
            HighAlarmEnableMask = new NullableBoolList(AlarmFunction.HighAlarmEnableMask.Value);
            HighAlarmClearMask = new NullableBoolList(AlarmFunction.HighAlarmClearMask.Value);
            LowAlarmEnableMask = new NullableBoolList(AlarmFunction.LowAlarmEnableMask.Value);
            LowAlarmClearMask = new NullableBoolList(AlarmFunction.LowAlarmClearMask.Value);
            // Runs last, so the four mask properties end up holding masks derived from the current
            // config.
            SetAlarmTransmissionModes();
        }

        // -----------------------------------------------
        //                     Private Methods
        // -----------------------------------------------
        /// <returns>true if all the fields that are not NAN</returns>
        private bool ValidateIsNAN()
        {
            // Checks low threshold, high threshold and deadband in that order and records an error
            // only for the first NaN; with both thresholds NaN, only the LowThreshold key gets the
            // message. Since all three setters call this, changing one value re-checks all three.
            String lowThresholdKey = this.GetMemberNameFromExpression(() => this.LowThreshold);
            String hightThresholdKey = this.GetMemberNameFromExpression(() => this.HighThreshold);
            String deadbandKey = this.GetMemberNameFromExpression(() => this.Deadband);

            if (Double.IsNaN(this.LowThreshold))
            {
                this.AddError(lowThresholdKey, Resources.sValidationError_AlarmSettings);
                return false;
            }
            else if (Double.IsNaN(this.HighThreshold))
            {
                this.AddError(hightThresholdKey, Resources.sValidationError_AlarmSettings);
                return false;
            }
            else if (Double.IsNaN(this.Deadband))
            {
                this.AddError(deadbandKey , Resources.sValidationError_AlarmSettings);
                return false;
            }

            return true;
        }

        public void ApplySettings()
        {
            // Casting to float rounds each threshold to the nearest single-precision value, so 0.1
            // becomes about 0.100000001.
            AlarmFunction.Enabled.Value = this.AlarmEnabled;
            AlarmFunction.LowThreshold.Value = (float)this.LowThreshold;
            AlarmFunction.HighThreshold.Value = (float)this.HighThreshold;
            AlarmFunction.Deadband.Value = this.Deadband;
            AlarmFunction.DebounceDelay.Value = this.DebounceDelay;
            AlarmFunction.HighAlarmEnableMask.Value = this.HighAlarmEnableMask.ToArray();
            AlarmFunction.HighAlarmClearMask.Value = this.HighAlarmClearMask.ToArray();
            AlarmFunction.LowAlarmEnableMask.Value = this.LowAlarmEnableMask.ToArray();
            AlarmFunction.LowAlarmClearMask.Value = this.LowAlarmClearMask.ToArray();
            // The sample interval follows the channel's own command; for a channel that is neither
            // digital nor analogue it keeps its previous value.
            if (m_channel is DigitalChannel)
            {
                DigitalChannel dc = (DigitalChannel)m_channel;
                this.AlarmFunction.SampleInterval.Value = dc.DigitalCommand.SampleInterval.Value;
            }
            else if(m_channel is AnalogueChannel)
            {
                AnalogueChannel ac = (AnalogueChannel)m_channel;
                this.AlarmFunction.SampleInterval.Value = ac.AnalogueCommand.SampleInterval.Value;
            }
        }

        /// <summary>
        /// Applies only when channel index, device serial and the Logging unit type all match;
        /// calibration or totaliser changes and messages for other channels or loggers are ignored.
        /// </summary>
        [MediatorMessageSink(ProgrammingMessageKeys.LoggingUnitsChanged,
                                        ParameterType = typeof(UnitsChangedEventArgs))]
        public void OnDataUnitChanged(UnitsChangedEventArgs args)
        {
            if (m_channel.Index.Equals(args.Channel) 
				&& (Device.LoggerInformation.SerialNumber.Value == args.DeviceSerial)
				&& (args.UnitType == UnitsChangedEventArgs.ConfigUnitType.Logging))
            {
                LoggingUnit = args.NewUnit;
            }
        }

        [MediatorMessageSink(ProgrammingMessageKeys.TransmissionModeChanged)]
        public void OnTransmissionModeChanged(XapConfig config)
        {
            // Masks are rebuilt only when the message carries a config equal to this page's
            // Config, so changes to another logger's config leave this page alone.
            if (config == this.Config)
            {
                SetAlarmTransmissionModes();
            }
        }


        /// <summary>
        /// Each of the four masks gets a separate list from its own GetAlarmMask call, so editing
        /// one in the view does not alter the others.
        /// </summary>
        private void SetAlarmTransmissionModes()
        {
            HighAlarmClearMask = GetAlarmMask(true);
            HighAlarmEnableMask = GetAlarmMask(false);
            LowAlarmClearMask = GetAlarmMask(true);
            LowAlarmEnableMask = GetAlarmMask(false);
        }

        private NullableBoolList GetAlarmMask(bool isClear)
        {
            // SMS counts as set up when either alarm number is non-empty.
            bool smsNumberEnabled = !string.IsNullOrEmpty(Config.SMSConfiguration.AlarmNumber1.Value) 
                                    || !string.IsNullOrEmpty(Config.SMSConfiguration.AlarmNumber2.Value);

            // Value.Value throws InvalidOperationException if either nullable flag has no value.
            var isFTPEnabled = Config.ModemPowerSchedule.IsFTPEnabled.Value.Value;
            var hasModem = Config.LoggerInformation.HasModem.Value.Value;

            // Without a modem all three slots are false. With one, the alarm log is on, FTP
            // follows the schedule flag, and SMS is on when a number is set or FTP is off: FTP on
            // with no numbers gives true, false, true; FTP off with no numbers gives true, true,
            // false.
            var mask = new NullableBoolList(new bool?[3]);
            if (!hasModem)
            {
                mask[0] = mask[1] = mask[2] = false;
                return mask;
            }
            mask[0] = true;                                          //Alarm log
            mask[1] = smsNumberEnabled || !isFTPEnabled;             //SMS
            mask[2] = isFTPEnabled;                                  //FTP
            return mask;
        }
    }
}
