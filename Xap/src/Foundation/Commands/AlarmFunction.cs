/*
 * Models the alarm command for one analogue channel. The command name is a prefix plus the channel
 * index, and typed properties read the alarm settings from a positional field list by index. The
 * deadband sits in one of two fields: Deadband for fixed-width alarms, or ProfileAlarmWidth for
 * profile and envelope alarms. DeadbandValue hides that choice behind one number. A profile-type
 * change moves the value into the field the new type uses, and a percent-flag change rescales it
 * and swaps its clamping bounds; neither handler changes values while fields are being parsed.
 */
using System.Diagnostics;
using Xap.Foundation.Commands.Fields;

//The "Usage" paragraphs in the comments in this file reflect how commands should be used as of the date
//indicated by the main XAP version number for this Xap firmware file, so if you want to change usages in any of them,
//please check the most recent main XAP version in Changelog.txt and verify that it has not changed.
//If it has then please consider whether to alter the appropriate "Vn.n.nn->" comment to reflect the new date.

namespace Xap.Foundation.Commands
{
    public abstract class ChannelIndexCommand : XapCommand, IVersionLimited
    {
        public ChannelIndex ChannelIndex { get; private set; }
        /// <summary>
        /// The command name is the prefix with the channel index's text appended, so "ALM" becomes
        /// ALM followed by that index; "#" and "d" go to XapCommand unchanged.
        /// </summary>
        public ChannelIndexCommand(string strCommandPrefix, ChannelIndex channelIndex)
            : base(strCommandPrefix + channelIndex.ToString(), "#", "d")
        {
            ChannelIndex = channelIndex;
        }


        #region IVersionLimited Members

        public VersionInformation VersionInformation { get; set; }

        #endregion
    }

    //V3.23.05->G,T     Alarms at Analogue Inputs:   ALMi#d(Enable)(SR)(High)(Low)(Deadband)(DSplit)(HAMask)(HClrM)(LAMask)(LClrM)(ProTyp)(ProWid)(Profile24i)             11/09/2012 06:26:06 252
    public class AlarmFunction : ChannelIndexCommand
    {
        /// <summary>
        /// Each property reads a fixed position in Fields, so these indexes must match the order
        /// the constructor adds fields. A setter replaces the field object at that position, and a
        /// replacement at 10 does not carry over the constructor's ValueChanged handler.
        /// </summary>
        public FieldFlag Enabled { get { return Fields[0] as FieldFlag; } set { Fields[0] = value; } }
        public FieldTimeInterval SampleInterval { get { return Fields[1] as FieldTimeInterval; } set { Fields[1] = value; } }
        public FieldFloat HighThreshold { get { return Fields[2] as FieldFloat; } set { Fields[2] = value; } }
        public FieldFloat LowThreshold  { get { return Fields[3] as FieldFloat; } set { Fields[3] = value; } }
        public FieldFloat Deadband { get { return Fields[4] as FieldFloat; } private set { Fields[4] = value; } }
        public FieldTimeInterval DebounceDelay { get { return Fields[5] as FieldTimeInterval; } set { Fields[5] = value; } }
        public FieldMultiFlag HighAlarmEnableMask { get { return Fields[6] as FieldMultiFlag; } set { Fields[6] = value; } }
        public FieldMultiFlag HighAlarmClearMask  { get { return Fields[7] as FieldMultiFlag; } set { Fields[7] = value; } }
        public FieldMultiFlag LowAlarmEnableMask { get { return Fields[8] as FieldMultiFlag; } set { Fields[8] = value; } }
        public FieldMultiFlag LowAlarmClearMask  { get { return Fields[9] as FieldMultiFlag; } set { Fields[9] = value; } }
        public FieldProfileType ProfileAlarmFlag { get { return Fields[10] as FieldProfileType; } set { Fields[10] = value; } }
        public FieldFloat ProfileAlarmWidth { get { return Fields[11] as FieldFloat; } set { Fields[11] = value; } }
        public FieldFlag ProfileWidthFlag { get { return Fields[12] as FieldFlag; } private set { Fields[12] = value; } }//V3.28.53->CA

        /// <summary>
        /// Bounds the percent-flag handler installs once the width is a percentage.
        /// </summary>
        private static readonly float PERCENTAGE_MAX = 100.0f;//V3.28.60->CA
        private static readonly float PERCENTAGE_MIN = 0.0f;//V3.28.60->CA
        /// <summary>
        /// Plain-number bounds, used as the starting DeadbandMax and DeadbandMin and restored when
        /// the percent flag is cleared.
        /// </summary>
        private static readonly float DEADBAND_MAX = 1000000.0f;//V3.28.60->CA
        private static readonly float DEADBAND_MIN = 0.0f;//V3.28.60->CA

        /// <summary>
        /// Current clamping bounds for CoerceDeadBandValue; they follow the percent flag and raise
        /// change notifications.
        /// </summary>
        private float m_DeadbandMax = DEADBAND_MAX;//V3.28.60->CA
        public float DeadbandMax { get { return m_DeadbandMax; } set { m_DeadbandMax = value; NotifyPropertyChanged("DeadbandMax"); } }

        private float m_DeadbandMin = DEADBAND_MIN;//V3.28.60->CA
        public float DeadbandMin { get { return m_DeadbandMin; } set { m_DeadbandMin = value; NotifyPropertyChanged("DeadbandMin"); } }

        public float DeadbandValue
        {
            get
            {
                float val = 0f;
                // Fixed-width alarms keep the deadband in Deadband; profile and envelope alarms
                // keep it in ProfileAlarmWidth, with the other field zero.
                switch (ProfileAlarmFlag.Value)//V3.28.54->Y
                {
                    case ProfileFlagType.FixedWidth:
                        val = Deadband.Value;
                        break;
                    case ProfileFlagType.Profile:
                    case ProfileFlagType.Envelope:
                        val = ProfileAlarmWidth.Value;
                        break;
                    default:
                        Debug.Assert(false); //Should cover all cases
                        val = Deadband.Value;
                        break;
                }
                // With the percent flag set, the stored fraction is shown as a percentage, so a
                // stored 0.25 reads as 25; Value.Value requires the flag to hold a value.
                if (ProfileWidthFlag.Value.Value)
                {
                    return val * 100;
                }
                return val;
            }
            set
            {
                float val = value;
                // In percent mode the input is clamped to DeadbandMin..DeadbandMax and then turned
                // into a fraction; for example, 150 with bounds 0 and 100 becomes 100, then 1.0.
                if (ProfileWidthFlag.Value.Value)
                {//V3.28.60->CA
                    val = CoerceDeadBandValue(val) / 100;
                }
                // Writes the selected field and zeroes the other, so only the field for the
                // current profile type holds the deadband. The coercion here sees the
                // already-divided value, so 1.0 stays 1.0.
                switch (ProfileAlarmFlag.Value)//V3.28.54->Y
                {
                    case ProfileFlagType.FixedWidth:
                        Deadband.Value = CoerceDeadBandValue(val);
                        ProfileAlarmWidth.Value = 0;
                        break;
                    case ProfileFlagType.Profile:
                    case ProfileFlagType.Envelope:
                        ProfileAlarmWidth.Value = CoerceDeadBandValue(val);
                        Deadband.Value = 0;
                        break;
                    default:
                        Debug.Assert(false); //Should cover all cases
                        Deadband.Value = CoerceDeadBandValue(val);
                        ProfileAlarmWidth.Value = 0;
                        break;
                }

                NotifyPropertyChanged("DeadbandValue");
            }
        }

        /// <summary>
        /// Clamps only while the percent flag is set; otherwise the value passes through whatever
        /// the bounds hold.
        /// </summary>
        private float CoerceDeadBandValue(float val)//V3.28.60->CA
        {
            if (ProfileWidthFlag.Value.Value)
            {
                if (val > this.DeadbandMax)
                {
                    return this.DeadbandMax;
                }

                if (val < this.DeadbandMin)
                {
                    return this.DeadbandMin;
                }
            }
            return val;
        }

        public AlarmFunction(ChannelIndex channelIndex)
            : base("ALM", channelIndex)
        {
            // The add order is the field order in the command, and the typed properties above
            // depend on these positions.
            Fields.Add(new FieldFlag());            // 0 Enable
            Fields.Add(new FieldTimeInterval());    // 1 Sample Rate
            Fields.Add(new FieldFloat());           // 2 High Threshold
            Fields.Add(new FieldFloat());           // 3 Low Threshold
            Fields.Add(new FieldFloat());           // 4 Deadband
            Fields.Add(new FieldTimeInterval());    // 5 Debounce Delay
            Fields.Add(new FieldMultiFlag(3));      // 6 High Alarm Enable Mask
            Fields.Add(new FieldMultiFlag(3));      // 7 High Alarm Clear Mask
            Fields.Add(new FieldMultiFlag(3));      // 8 Low Alarm Enable Mask
            Fields.Add(new FieldMultiFlag(3));      // 9 Low Alarm Clear Mask

            Fields.Add(new FieldProfileType());     // 10 Profile type Flag //V3.28.53->CA
            Fields.Add(new FieldFloat());           // 11 Profile Width     //V3.28.53->CA
            Fields.Add(new FieldFlag());            // 12 Profile percent flag //V3.28.53->CA
            // Handlers attach to these exact field objects and stay in effect only while those
            // objects remain at positions 10 and 12.
            ProfileAlarmFlag.ValueChanged += ProfileAlarmFlag_ValueChanged;//V3.28.54->Y
            ProfileWidthFlag.ValueChanged += ProfileWidthFlag_ValueChanged;//V3.28.60->CA
        }

        void ProfileWidthFlag_ValueChanged(object sender, //V3.28.60->CA
            ValueChangedEventsArgs<bool?> e)
        {
            // Skipped while parsing, so values read from the device are kept as sent rather than
            // rescaled.
            if (e.IsParsing == false)
            {
                // Rescaling goes through DeadbandValue, so both its percent scaling and its choice
                // of field by profile type apply.
                if (e.NewValue.Value)
                {
                    this.DeadbandValue = this.DeadbandValue / 100;
                    this.DeadbandMax = PERCENTAGE_MAX;
                    this.DeadbandMin = PERCENTAGE_MIN;
                }
                else
                {
                    this.DeadbandMax = DEADBAND_MAX;
                    this.DeadbandMin = DEADBAND_MIN;
                    this.DeadbandValue = this.DeadbandValue * 100;
                }

                // Clamps against the bounds just installed; this has an effect only when the
                // percent flag is on, since CoerceDeadBandValue passes values through otherwise.
                this.DeadbandValue = CoerceDeadBandValue(this.DeadbandValue);
            }
        }

        void ProfileAlarmFlag_ValueChanged(object sender, ValueChangedEventsArgs<ProfileFlagType> e)//V3.28.54->Y
        {
            if (e.IsParsing == false)
            {
                // Moves the number into the new type's field and zeroes the old one; for example,
                // switching to Profile with Deadband 5 leaves ProfileAlarmWidth 5 and Deadband 0.
                switch (e.NewValue)
                {
                    case ProfileFlagType.FixedWidth:
                        this.Deadband.Value = this.ProfileAlarmWidth.Value;
                        this.ProfileAlarmWidth.Value = 0;
                        break;
                    case ProfileFlagType.Profile:
                    case ProfileFlagType.Envelope:
                        this.ProfileAlarmWidth.Value = this.Deadband.Value;
                        this.Deadband.Value = 0;
                        break;
                    default:
                        Debug.Assert(false); //Should cover all cases
                        this.Deadband.Value = this.ProfileAlarmWidth.Value;
                        this.ProfileAlarmWidth.Value = 0;
                        break;
                }
            }

            // Raised even during parsing, since a type change alters which field DeadbandValue
            // reads.
            NotifyPropertyChanged("DeadbandValue");
        }
    }
}
