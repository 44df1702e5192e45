/*
 * Represents a 24-value alarm or envelope profile for one channel, exchanged as one command whose
 * values are packed in fixed-width chunks with no separators. The constructor builds 24 numeric
 * fields and forwards each one's value change as a ProfileValueChanged event carrying its
 * position. Parsing strips the prefix, checks the payload length, splits it by the width the data
 * type sets and parses each chunk. The ToString overrides remove commas so that output matches the
 * same packed layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xap.Foundation.Commands.Fields;

//The "Usage" paragraphs in the comments in this file reflect how commands should be used as of the date
//indicated by the main XAP version number for this Xap firmware file, so if you want to change usages in any of them,
//please check the most recent main XAP version in Changelog.txt and verify that it has not changed.
//If it has then please consider whether to alter the appropriate "Vn.n.nn->" comment to reflect the new date.

namespace Xap.Foundation.Commands
{
    //V3.28.54->Y
    public class AlarmProfile : ChannelIndexCommand
    {
        /// <summary>
        /// Raised with position and new value whenever any of the 24 profile fields changes.
        /// </summary>
        public event EventHandler<ProfileValueChangedEventArgs> ProfileValueChanged;        //V3.28.54->Y     

        private List<FieldNullableFloat21> m_ProfileValues = new List<FieldNullableFloat21>();
        /// <summary>
        /// Returns a new array on each call, holding the same field objects that are in Fields.
        /// </summary>
        public FieldNullableFloat21[] ProfileValues { get { return m_ProfileValues.ToArray(); } }

        private Float21DataType m_DataType;

        public int Number { get; private set; }

        /// <summary>
        /// The name is the type prefix plus the profile number, and ChannelIndexCommand then
        /// appends the channel index; for example, HighEnvelopeProfile with 2 gives AEH2 followed
        /// by the index.
        /// </summary>
        public AlarmProfile(ProfileType profileType, int number, ChannelIndex channelIndex, Float21DataType dataType)
            : base(ProfileTypeToString(profileType) + number, channelIndex)
        {
            this.Number = number;
            m_DataType = dataType;
            for (int i = 0; i < 24; i++)
            {
                var field = new FieldNullableFloat21(dataType);//V3.28.54->Y
                field.Priority = FieldPriority.AlwaysNeverQuery; //V3.25.07->U
                field.ValueChanged += AlarmProfile_ValueChanged;
                Fields.Add(field);
                m_ProfileValues.Add(field);
            }
            IsVolatile = false;

            NotifyPropertyChanged("ProfileValues");
        }

        private static string ProfileTypeToString(ProfileType type)
        {
            switch (type)
            {
                case ProfileType.AlarmProfile:
                    return "AP"; //V3.28.54->Y
                case ProfileType.HighEnvelopeProfile:
                    return "AEH";
                case ProfileType.LowEnvelopeProfile:
                    return "AEL";
                default:
                    // An unlisted profile type gives no prefix, leaving only the number and the
                    // channel index.
                    return string.Empty;
            }
        }

        void AlarmProfile_ValueChanged(object sender, ValueChangedEventsArgs<Float21?> e)
        {
            if (ProfileValueChanged != null)
            {
                // Index comes from looking up the sender in Fields, giving the changed value's
                // position within the profile.
                ProfileValueChanged(this, new //V3.28.54->Y
                    ProfileValueChangedEventArgs(this.Fields.IndexOf(sender as FieldNullableFloat), Convert.ToDouble(e.NewValue)));
            }
        }

        /// <summary>
        /// Width in characters of one packed value: 6 for hex, 3 for ASCII, and 0 for any other
        /// data type.
        /// </summary>
        public int GetCharsPerField(Float21DataType dataType)
        {
            int ret = 0;
            switch (dataType)
            {
                case Float21DataType.HexCharacters:
                    ret = 6;
                    break;
                case Float21DataType.ASCIICharacter:
                    ret = 3;
                    break;
            }
            return ret;
        }

        private string[] SplitToFields(string input)
        {
            int nCharsPerField = GetCharsPerField(m_DataType);

            List<string> returnList = new List<string>();

            // Takes whole chunks only and drops a trailing partial one; for example, 74 ASCII
            // characters give 24 chunks and the last two characters are ignored.
            for (int i = 0; (i + (nCharsPerField - 1)) < input.Length; i += nCharsPerField)
            {
                returnList.Add(input.Substring(i, nCharsPerField));
            }

            return returnList.ToArray();
        }

        protected override bool OnParse(string strCommand)
        {
            bool parseResult = true;
            if (StartsWith(strCommand) == true)
            {
                var commandString = RemovePrefix(strCommand);

                // Integer division, so 145 hex characters still count as 24 values; any other
                // count throws ParameterCountException.
                var nBytes = commandString.Length / GetCharsPerField(m_DataType);

                if (nBytes != Fields.Count)
                {
                    throw new ParameterCountException(this, strCommand, nBytes);
                }

                var splitString = SplitToFields(commandString);

                for (int i = 0; i < Fields.Count; i++)
                {
                    // A chunk that fails throws InvalidFormatException with its position, and
                    // earlier fields keep the values already parsed.
                    if (Fields[i].Parse(splitString[i]) == false)
                    {
                        throw new InvalidFormatException(this, strCommand, i, null);
                    }
                }
            }
            else
            {
                throw new WrongPrefixException(this, strCommand);
            }
            // Failures are reported as exceptions, so reaching this line means true.
            return parseResult;
        }

        public override string ToString()
        {
            // Every comma in the base formatting is removed, so the values come out packed in the
            // layout OnParse reads.
            string strConstructedCommand = base.ToString().Replace(','.ToString(), "");

            return strConstructedCommand;
        }

        public override string ToString(CommandFormat format)
        {
            string strConstructedCommand = base.ToString(format).Replace(','.ToString(), "");

            return strConstructedCommand;
        }
    }

    //V3.28.54->Y
    public class ProfileValueChangedEventArgs : EventArgs
    {
        public int Index { get; private set; }

        public double NewValue { get; private set; }

        public ProfileValueChangedEventArgs(int index, double newValue)
        {
            Index = index;
            NewValue = newValue;
        }
    }
}
