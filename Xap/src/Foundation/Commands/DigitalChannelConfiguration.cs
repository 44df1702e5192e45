/*
 * Models one digital channel's configuration command as a fixed, ordered list of 29 fields,
 * created under the "DCC" prefix with a channel number. Each typed accessor casts the list entry
 * at a fixed position, and the constructor fills the list in the same order those accessors read
 * it, so the two must change together. CanSMSMessagesCompress reads several of those accessors to
 * decide whether messages qualify for compression.
 */
using Xap.Foundation.Commands.Fields;

namespace Xap.Foundation.Commands
{
    public class DigitalChannelConfiguration : ChannelConfigCommand
	{
        /// <summary>
        /// Each accessor reads Fields by position, so adding, removing or reordering an Add call in
        /// the constructor shifts every later index and makes these casts fail or return the wrong
        /// field.
        /// </summary>
        public override FieldFlag Enabled { get { return (FieldFlag)Fields[0]; } }
        
        public FieldDigitalType SensorType { get { return (FieldDigitalType)Fields[1]; } }
        public FieldFlag ContinuousPower { get { return (FieldFlag)Fields[2]; } }
        public FieldFlag VoltageDoubler { get { return (FieldFlag)Fields[3]; } }
        public FieldFlag CombinePulseCounts { get { return (FieldFlag)Fields[4]; } }
        public override FieldFlag MessagingEnabled { get { return (FieldFlag)Fields[5]; } }
        public override FieldTimeInterval SampleInterval { get { return (FieldTimeInterval)Fields[6]; } }
        public override FieldTimeInterval LogInterval { get { return (FieldTimeInterval)Fields[7]; } }
        public override FieldTimeInterval MinMaxSampleInterval { get { return (FieldTimeInterval)Fields[8]; } }
        public override FieldTimeInterval SMSDataInterval { get { return (FieldTimeInterval)Fields[9]; } }
        public FieldTimeInterval EventLogMinimumPeriod { get { return (FieldTimeInterval)Fields[10]; } }
        public FieldTimeInterval PulseIntervalTimingMinimumPeriod { get { return (FieldTimeInterval)Fields[11]; } }
        public FieldFloat FCALA { get { return (FieldFloat)Fields[12]; } }
        public FieldFloat FCALB { get { return (FieldFloat)Fields[13]; } }
        public FieldRateLoggingEnum RateLoggingEnum { get { return (FieldRateLoggingEnum)Fields[14]; } }
        public FieldUInt8 SensorIndex { get { return (FieldUInt8)Fields[15]; } }

        /// <summary>
        /// These positions override members of the base command, so code working through the base
        /// type reads these same entries.
        /// </summary>
        public override FieldSMSMessageType SMSMessageType { get { return (FieldSMSMessageType)Fields[16]; } }
        public override FieldDataTypeEnum DataTypeEnum { get { return (FieldDataTypeEnum)Fields[17]; } }
        public override FieldUnits Units { get { return (FieldUnits)Fields[18]; } }

        public FieldUInt8 FlashFireWidth { get { return (FieldUInt8)Fields[19]; } }
        public FieldUInt8 FlashFire0 { get { return (FieldUInt8)Fields[20]; } }
        public FieldUInt8 FlashFire1 { get { return (FieldUInt8)Fields[21]; } }
        public FieldUInt8 FlashFire2 { get { return (FieldUInt8)Fields[22]; } }
        public FieldUInt8 FlashFire3 { get { return (FieldUInt8)Fields[23]; } }
        public FieldUInt8 FlashFire4 { get { return (FieldUInt8)Fields[24]; } }
        public FieldUInt8 FlashFire5 { get { return (FieldUInt8)Fields[25]; } }
        public FieldUInt8 FlashFire6 { get { return (FieldUInt8)Fields[26]; } }
        public FieldUInt8 FlashFire7 { get { return (FieldUInt8)Fields[27]; } }

		public override FieldFlag IsShadowChannel { get { return (FieldFlag)Fields[28]; } }

        public DigitalChannelConfiguration(int channelnumber) : base("DCC", channelnumber)
		{
			// Exactly 29 fields are added, positions 0 through 28, in the order the accessors
			// above expect; position 16 starts as Flow_10bit_report and position 28, the
			// shadow-channel flag, is marked read-only.
			Fields.Add(new FieldFlag());
			Fields.Add(new FieldDigitalType());
			Fields.Add(new FieldFlag());
			Fields.Add(new FieldFlag());
			Fields.Add(new FieldFlag());
			Fields.Add(new FieldFlag());
            Fields.Add(new FieldTimeInterval());
            Fields.Add(new FieldTimeInterval());
            Fields.Add(new FieldTimeInterval());
            Fields.Add(new FieldTimeInterval());
            Fields.Add(new FieldTimeInterval());
            Fields.Add(new FieldTimeInterval());
			Fields.Add(new FieldFloat());
			Fields.Add(new FieldFloat());
			Fields.Add(new FieldRateLoggingEnum());
			Fields.Add(new FieldUInt8());
			Fields.Add(new FieldSMSMessageType(MessageTypeCode.Flow_10bit_report));
			Fields.Add(new FieldDataTypeEnum());
			Fields.Add(new FieldUnits());
            Fields.Add(new FieldUInt8());
            Fields.Add(new FieldUInt8());
            Fields.Add(new FieldUInt8());
            Fields.Add(new FieldUInt8());
            Fields.Add(new FieldUInt8());
            Fields.Add(new FieldUInt8());
            Fields.Add(new FieldUInt8());
            Fields.Add(new FieldUInt8());
            Fields.Add(new FieldUInt8());
			Fields.Add(new FieldFlag() {Priority = FieldPriority.ReadOnly});
            // This must run after all the Adds because DataTypeEnum reads Fields[17], which would
            // not exist earlier; every new channel therefore starts as water level data.
            DataTypeEnum.Value = Valmebex.Data.DataTypeEnum.WATERLEVEL;
		}

		public bool CanSMSMessagesCompress()
        {
            // All five conditions must hold together: a fifteen-minute SMS data interval, water
            // level data, metre units, and both the channel and its messaging enabled; if any one
            // fails the result is false.
            if ( (SMSDataInterval.Value == TimeInterval.FIFTEEN_MIN) &&
            (DataTypeEnum.Value == Valmebex.Data.DataTypeEnum.WATERLEVEL)  &&
            (Units.Value == Valmebex.Data.UnitsEnum.METRE)  &&
            (Enabled.Value.Value == true) && 
            (MessagingEnabled.Value.Value == true) )
            {
                return true;
            }
            else
            {
                return false;
            }
        }

    }
}
