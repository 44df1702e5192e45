/*
 * Models one digital input channel with two sub-channels, A and B, each with its own alarm, event
 * configuration, extended-event alarm and extended-event configuration, plus one totaliser for the
 * channel. The constructor builds all of these from the channel number, fills both sub-channels'
 * alarm descriptions and registers four data output channels. Each time the configuration is
 * parsed, the SMS message type is reset to the default unless it is one of two flow report codes.
 * The command lists join the base channel's commands with the sub-alarm and totaliser commands,
 * and leave the latter out for a shadow channel.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Valmebex.Data;
using Valmebex.Utilities;
using Xap.Foundation.Commands;
using Xap.Foundation.Commands.Fields;

#endregion

namespace Xap.Foundation
{
    public class DigitalChannel : Channel, ICloneable, INotifyPropertyChanged
    {
        #region Variables

        /// <summary>
        /// Tag passed to Log.Error so that log entries from this class can be told apart.
        /// </summary>
        private const string TAG = @"Digital Channel";

        #region Subchannels

        /// <summary>
        /// Index of sub-channel B; the sub-channel A index is the one passed to the base
        /// constructor.
        /// </summary>
        private readonly ChannelIndex m_subChannelIndex;

        /// <summary>
        ///     Sub Event configuration
        /// </summary>
        private AlarmFunction m_subAlarmFunction;

        #endregion

        /// <summary>
        /// Created once per channel number and added to both command lists unless this is a shadow
        /// channel.
        /// </summary>
        private readonly Totaliser m_Totaliser;

        #region Channel and subchannel names

        private ConfigureEventChannel m_extendedEventConfigurationA;

        private ConfigureEventChannel m_extendedEventConfigurationB;

        #endregion

        /// <summary>
        /// Filled with four outputs by InitDataOutputs and returned as-is by GetDataChannels.
        /// </summary>
        private readonly List<DataChannelBase> m_DataSourceChannels = new List<DataChannelBase>();

        #endregion

        public DigitalChannel(ChannelIndex index)
            : base(new DigitalChannelConfiguration(index.ChannelNumber),
                   index,
                   new ChannelIndex(index.ChannelNumber, index.ChannelType, SubChannel.A, false))
        {
            // DigitalCommand is already available here because the base constructor set
            // Configuration; the handler runs each time that configuration raises Parsed.
            DigitalCommand.Parsed += DigitalCommand_Parsed;
            m_Totaliser = new Totaliser(index.ChannelNumber);
            m_subChannelIndex = new ChannelIndex(index.ChannelNumber, index.ChannelType, SubChannel.B, false);
            SubAlarm = new Alarm(m_subChannelIndex);
            m_subAlarmFunction = new AlarmFunction(m_subChannelIndex);
            // Configuration A is keyed on the base Alarm's index, and configuration B on the
            // sub-channel B index.
            EventConfigSubChannelA = new EventConfiguration(Alarm.ChannelIndex);
            EventConfigSubChannelB = new EventConfiguration(m_subChannelIndex);

            // The extended-event alarms pass true as the fourth index argument, which sets their
            // indices apart from the plain sub-channel indices; both alarms are also marked
            // ThresholdOnly.
            ExtendedEventAlarmA = new Alarm(new ChannelIndex(index.ChannelNumber,
                                                             ChannelType.Digital,
                                                             SubChannel.A,
                                                             true));
            ExtendedEventAlarmA.ThresholdOnly = true;
            ExtendedEventAlarmB = new Alarm(new ChannelIndex(index.ChannelNumber,
                                                             ChannelType.Digital,
                                                             SubChannel.B,
                                                             true));
            ExtendedEventAlarmB.ThresholdOnly = true; 

            // The extended-event configurations use the non-extended sub-channel indices, unlike
            // the extended alarms above.
            ExtendedEventConfigurationA = new ConfigureEventChannel(new ChannelIndex(index.ChannelNumber,
                                                                                     index.ChannelType,
                                                                                     SubChannel.A,
                                                                                     false));
            ExtendedEventConfigurationB = new ConfigureEventChannel(new ChannelIndex(index.ChannelNumber,
                                                                                     index.ChannelType,
                                                                                     SubChannel.B,
                                                                                     false));

            // This must come after SubAlarm and both EventConfigSubChannel properties are
            // assigned, because SetAlarmDescriptions reads them and would fail on null.
            SetAlarmDescriptions(SubChannel.A);
            SetAlarmDescriptions(SubChannel.B);

            // Must follow the assignment of ExtendedEventConfigurationA and B, because the
            // extended outputs read their fields.
            InitDataOutputs();
        }

        private void DigitalCommand_Parsed(object sender, CommandParsedEventArgs e)
        {
            // Any parsed message type other than the two flow report codes is replaced by
            // GetDefaultSMSType, which here is Flow_10bit_report. AcceptChanges is called on the
            // field before the default is written.
            if (DigitalCommand.SMSMessageType.Value != MessageTypeCode.Flow_10bit_report &&
                DigitalCommand.SMSMessageType.Value != MessageTypeCode.Flow_Pres_Compressed_report)
            {
                DigitalCommand.SMSMessageType.AcceptChanges();
                DigitalCommand.SMSMessageType.Value = GetDefaultSMSType();
            }
        }

        #region Properties

        /// <summary>
        ///     Extended event configuration.
        /// </summary>
        public ConfigureEventChannel ExtendedEventConfigurationA
        {
            get { return m_extendedEventConfigurationA; }
            set { m_extendedEventConfigurationA = value; }
        }

        /// <summary>
        ///     Extended event configuration.
        /// </summary>
        public ConfigureEventChannel ExtendedEventConfigurationB
        {
            get { return m_extendedEventConfigurationB; }
            set { m_extendedEventConfigurationB = value; }
        }

        public DigitalChannel ParentChannel { get; set; }

        /// <summary>
        /// A typed view over the base shadow; the getter returns null when the base holds no
        /// DigitalChannel.
        /// </summary>
        public new DigitalChannel ShadowChannel
        {
            get { return base.ShadowChannel as DigitalChannel; }
            set { base.ShadowChannel = value; }
        }

        /// <summary>
        ///     Digital sub channel.
        /// </summary>
        public ChannelIndex SubChannelIndex
        {
            get { return m_subChannelIndex; }
        }

        /// <summary>
        ///     Configurable command from the unit for this channel.
        /// </summary>
        public DigitalChannelConfiguration DigitalCommand
        {
            // Cast from the base Configuration, which the constructor supplies as a
            // DigitalChannelConfiguration.
            get { return Configuration as DigitalChannelConfiguration; }
        }

        /// <summary>
        ///     Totaliser command for this channel.
        /// </summary>
        public Totaliser Totaliser
        {
            get { return m_Totaliser; }
        }

        /// <summary>
        ///     The extended event alarm object for Digital channel.
        /// </summary>
        public Alarm ExtendedEventAlarmA { get; private set; }

        /// <summary>
        ///     The extended event alarm object for Digital channel.
        /// </summary>
        public Alarm ExtendedEventAlarmB { get; private set; }

        public EventConfiguration EventConfigSubChannelA { get; private set; }

        public EventConfiguration EventConfigSubChannelB { get; private set; }

        public Alarm SubAlarm { get; private set; }

        #endregion

        #region Methods

        public override IEnumerable<DataChannelBase> GetDataChannels()
        {
            return m_DataSourceChannels;
        }

        public override void MirrorToShadowChannel()
        {
            // After the base mirroring, the shadow's digital events are set to None, so the shadow
            // does not keep this channel's event setup.
            base.MirrorToShadowChannel();

            if (ShadowChannel != null)
                ShadowChannel.DigitalCommand.SensorType.DigitalEvents = DigitalEventType.None;
        }

        /// <summary>
        /// Converts a calibration value given in litres into the totaliser volume unit of the
        /// chosen sub-channel. It rounds the result with RoundTCAL and then to three decimals, and
        /// stores it in TCALA or TCALB. None or any other sub-channel value returns without a
        /// change, and a failed unit conversion only writes to the log.
        /// </summary>
        public void CalcTotaliserCalibration(double fcal, SubChannel subChannel)
        {
            double tcal = 0;
            FieldFloat tcalField = null;
            TotaliserUnit tUnit = null;

            switch (subChannel)
            {
                case SubChannel.A:
                    tcalField = Totaliser.TCALA;
                    tUnit = Totaliser.VolumeUnitsA.Value;
                    break;
                case SubChannel.B:
                    tcalField = Totaliser.TCALB;
                    tUnit = Totaliser.VolumeUnitsB.Value;
                    break;
                case SubChannel.None:
                    return;
                default:
                    return;
            }

            // fcal is always treated as litres; if the totaliser unit is also litres, the value
            // goes on to rounding unchanged.
            if (Unit.TryConvertUnits(fcal, UnitsEnum.Litre, tUnit.Unit.Enum, out tcal))
            {
                // Round to TCAL accuracy.//
                tcal = Totaliser.RoundTCAL(tcal);

                // Rounded to 3 decimal places after RoundTCAL, then narrowed to float for the
                // field.
                tcalField.Value = Convert.ToSingle(Math.Round(tcal, 3));
            }
            else Log.Error(TAG, String.Format("Error converting FCAL", UnitsEnum.Litre, tUnit));
        }

        protected override MessageTypeCode GetDefaultSMSType()
        {
            return MessageTypeCode.Flow_10bit_report;
        }

        /// <summary>
        /// A shadow channel contributes only the base commands; otherwise the sub-alarm commands
        /// and the totaliser are appended after them.
        /// </summary>
        public override IEnumerable<XapCommand> GetAllCommands()
        {
            var commands = new List<XapCommand>();

            if (!IsShadowChannel)
            {
                commands.AddRange(SubAlarm.GetAllCommands());
                commands.Add(m_Totaliser);
            }

            return base.GetAllCommands().Concat(commands);
        }

        public override IEnumerable<XapCommand> GetCommands(CommandProviderArgs args)
        {
            var commands = new List<XapCommand>();

            if (!IsShadowChannel)
            {
                commands.Add(m_Totaliser);
                commands.AddRange(SubAlarm.GetAllCommands());
            }

            // Distinct removes any command that also appears in the base list, so it is returned
            // once; GetAllCommands does not filter like this.
            return base.GetCommands(args).Concat(commands).Distinct();
        }

        /// <summary>
        ///     Returns the name of the channel.
        /// </summary>
        public override string ToString()
        {
            // The name uses the configuration's Number, not Index.ChannelNumber.
            return string.Format(Language.sChannel_Digital, DigitalCommand.Number);
        }

        public override IEnumerable<XapCommand> GetAlarmDescriptionCommands()
        {
            // Both sets of descriptions are rebuilt from the current event settings before they
            // are returned.
            SetAlarmDescriptions(SubChannel.A);
            SetAlarmDescriptions(SubChannel.B);

            return new XapCommand[] {Alarm.AlarmDescriptions, SubAlarm.AlarmDescriptions};
        }

        /// <summary>
        /// Fills the channel, high-state and low-state texts on one sub-channel's alarm description
        /// command, chosen from that sub-channel's event type and active level. A uses the main
        /// Alarm and event configuration A, and B uses SubAlarm and configuration B. Any other
        /// value takes the A path through the shared default label. Texts are read in the invariant
        /// culture, and AcceptChanges is called on the descriptions at the end.
        /// </summary>
        public void SetAlarmDescriptions(SubChannel subChannel)
        {
            // Compared with IsActiveOnHigh.Value, so the first branch of each test below runs when
            // the input is not active on high.
            bool zero = true;

            EventConfiguration _configuration = null;
            AlarmDescriptions _descriptions = null;
            // This starting value is replaced in both switch arms.
            Valmebex.Data.EventType
                sensorType =
                    DigitalCommand.
                        SensorType.
                        DigitalEventsA;
                            
            switch (subChannel)
            {
             
                default:
                case SubChannel.A:
                    _configuration = EventConfigSubChannelA;
                    sensorType = DigitalCommand.SensorType.DigitalEventsA;
                    _descriptions = Alarm.AlarmDescriptions;
                    break;
                case SubChannel.B:
                    _configuration = EventConfigSubChannelB;
                    sensorType = DigitalCommand.SensorType.DigitalEventsB;
                    _descriptions = SubAlarm.AlarmDescriptions;
                    break;
            }

            // The stored texts come from the invariant culture, not the UI culture, so they do not
            // depend on the user's language.
            CultureInfo culture = CultureInfo.InvariantCulture;

            string descString = new DataType(Configuration.DataTypeEnum.Value).Description;
            string alarmMessageHigh = Language.ResourceManager.GetString("sAlarmMessage_High", culture);
            string alarmMessageLow = Language.ResourceManager.GetString("sAlarmMessage_Low", culture);

            // With no events assigned, the generic High and Low texts loaded above are kept.
            switch (sensorType)
            {
                case Valmebex.Data.EventType.None:
                    //Unassigned
                    break;
                default:
                    switch (_configuration.EventType.Value)
                    {
                        case Valmebex.Data.EventType.LEVEL:
                            // For a float switch, a value that is not active on high maps High to
                            // Exposed and Low to Submerged; active on high swaps them.
                            if (_configuration.IsActiveOnHigh.Value == zero)
                            {
                                //Float Switch
                                alarmMessageHigh = Language.ResourceManager.GetString("sAlarmMessage_Exposed", culture);
                                alarmMessageLow = Language.ResourceManager.GetString("sAlarmMessage_Submerged", culture);
                            }
                            else
                            {
                                //Float Switch
                                alarmMessageLow = Language.ResourceManager.GetString("sAlarmMessage_Exposed", culture);
                                alarmMessageHigh = Language.ResourceManager.GetString("sAlarmMessage_Submerged", culture);
                            }
                            break;
                        // Particle events show Tipped for both states.
                        case Valmebex.Data.EventType.PARTICLE:
                            alarmMessageHigh = Language.ResourceManager.GetString("sAlarmMessage_Tipped", culture);
                            alarmMessageLow = Language.ResourceManager.GetString("sAlarmMessage_Tipped", culture);
                            break;
                        case Valmebex.Data.EventType.DIGITAL_INPUT:
                            if (_configuration.IsActiveOnHigh.Value == zero)
                            {
                                //Reversed
                                alarmMessageHigh = Language.ResourceManager.GetString("sAlarmMessage_Off", culture);
                                alarmMessageLow = Language.ResourceManager.GetString("AlarmMessage_On", culture);
                            }
                            else
                            {
                                //Normal
                                alarmMessageHigh = Language.ResourceManager.GetString("sAlarmMessage_Off", culture);
                                alarmMessageLow = Language.ResourceManager.GetString("AlarmMessage_On", culture);
                            }
                            break;
                        // Any other event type gets the generic High and Low texts.
                        default:
                            alarmMessageHigh = Language.ResourceManager.GetString("sAlarmMessage_High", culture);
                            alarmMessageLow = Language.ResourceManager.GetString("sAlarmMessage_Low", culture);
                            break;
                    }
                    break;
            }

            // The channel text is the description of the configuration's data type and is the same
            // for both sub-channels.
            _descriptions.ChannelDescription.Value = descString;
            _descriptions.HighStateDescription.Value = alarmMessageHigh;
            _descriptions.LowStateDescription.Value = alarmMessageLow;
            _descriptions.AcceptChanges();
        }

        /// <summary>
        /// Adds four outputs in this order: plain A, plain B, extended A, extended B. Plain outputs
        /// take the enabled flag, units and data type from the digital configuration, and extended
        /// outputs take them from the matching extended-event configuration. All four share the
        /// digital log interval and sensor type. Names add "a" or "b" to the channel number; for
        /// example, channel 3 gives "3a" formatted into the digital or extended-event name
        /// resource.
        /// </summary>
        private void InitDataOutputs()
        {
            m_DataSourceChannels.Add(new DigitalDataChannel(new ChannelIndex(Index.ChannelNumber, ChannelType.Digital, SubChannel.A, false),
                                                            String.Format(Language.sChannel_Digital, Index.ChannelNumber + "a"),
                                                            ReadingsTypeEnum.Average,
                                                            DigitalCommand.Enabled,
                                                            DigitalCommand.Units,
                                                            DigitalCommand.DataTypeEnum,
                                                            DigitalCommand.LogInterval,
                                                            DigitalCommand.SensorType));

            m_DataSourceChannels.Add(new DigitalDataChannel(new ChannelIndex(Index.ChannelNumber, ChannelType.Digital, SubChannel.B, false),
                                                            String.Format(Language.sChannel_Digital, Index.ChannelNumber + "b"),
                                                            ReadingsTypeEnum.Average,
                                                            DigitalCommand.Enabled,
                                                            DigitalCommand.Units,
                                                            DigitalCommand.DataTypeEnum,
                                                            DigitalCommand.LogInterval,
                                                            DigitalCommand.SensorType));

            m_DataSourceChannels.Add(new DigitalDataChannel(new ChannelIndex(Index.ChannelNumber, ChannelType.Digital, SubChannel.A, true),
                                                            String.Format(Language.sChannel_ExtendedEventX, Index.ChannelNumber + "a"),
                                                            ReadingsTypeEnum.Average,
                                                            ExtendedEventConfigurationA.Enabled,
                                                            ExtendedEventConfigurationA.LoggingUnits,
                                                            ExtendedEventConfigurationA.DataType,
                                                            DigitalCommand.LogInterval,
                                                            DigitalCommand.SensorType));

            m_DataSourceChannels.Add(new DigitalDataChannel(new ChannelIndex(Index.ChannelNumber, ChannelType.Digital, SubChannel.B, true),
                                                            String.Format(Language.sChannel_ExtendedEventX, Index.ChannelNumber + "b"),
                                                            ReadingsTypeEnum.Average,
                                                            ExtendedEventConfigurationB.Enabled,
                                                            ExtendedEventConfigurationB.LoggingUnits,
                                                            ExtendedEventConfigurationB.DataType,
                                                            DigitalCommand.LogInterval,
                                                            DigitalCommand.SensorType));
        }

        #endregion

        #region ICloneable implementation

        /// <summary>
        /// Starts from a new channel with the same index, so every sub-object first gets
        /// constructor defaults. The alarms are then replaced by clones, and the configuration and
        /// totaliser are overwritten by parsing their text form with true. Extended-event and event
        /// configurations and the data outputs keep the values the constructor created. A shadow
        /// channel is cloned recursively when present.
        /// </summary>
        public object Clone()
        {
            var clone = new DigitalChannel(Index);
            clone.Alarm = (Alarm)Alarm.Clone();
            clone.SubAlarm = (Alarm)SubAlarm.Clone();
            clone.Configuration.Parse(Configuration.ToString(), true);
            clone.Totaliser.Parse(Totaliser.ToString(), true);

            if (HasShadowChannel)
                clone.ShadowChannel = (DigitalChannel)ShadowChannel.Clone();

            return clone;
        }

        #endregion

        #region Overriden properties

        public override bool GetIsShadowedChannel()
        {
            // Whether this channel is a shadow comes from the configuration's IsShadowChannel
            // field, unwrapped twice to a bool.
            return DigitalCommand.IsShadowChannel.Value.Value;
        }

        #endregion
    }
}
