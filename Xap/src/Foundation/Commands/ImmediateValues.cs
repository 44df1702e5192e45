/*
 * Read-only IMV command that parses a comma-separated live reading into 25 fields, then groups
 * them into per-channel values. Fields 0 to 7 hold two digital channels, each as value, units,
 * sub-value and sub-units. Fields 8 to 21 hold seven analogue channels as value and units pairs,
 * and fields 22 to 24 are the two battery voltages and signal strength. OnParse fills the fields
 * through the base parse. The two Sort methods use the raw split text only to decide which
 * channels are present, and copy the already parsed field values into new channel objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xap.Foundation.Commands.Fields;
using Valmebex.Data;

//public name space Xap.Foundation.Commands
namespace Xap.Foundation.Commands
{
    //public class name ImmediateValues
    public class ImmediateValues : XapCommand
    {
        public AnalogueChannelValue[] AnalogueValues {
            // Returns a new array on each call; the channel objects inside it are the ones held in
            // the list.
            get { return m_AnalogValues.ToArray(); }
        }
        public DigitalChannelValue[] DigitalValues {
            get { return m_DigitalValues.ToArray(); }
        }

        public FieldFloat LoggerBatteryVolts { get { return Fields[22] as FieldFloat; } }

        public FieldFloat ExternalBatteryVolts { get { return Fields[23] as FieldFloat; } }

        public FieldFloat SignalStrength { get { return Fields[24] as FieldFloat; } }

        public bool HasReceivedData { get; set; }

        public List<AnalogueChannelValue> m_AnalogValues = new List<AnalogueChannelValue>();
        public List<DigitalChannelValue> m_DigitalValues = new List<DigitalChannelValue>();

        public ImmediateValues()
            : base("IMV", "#", "d")     
        {
            HasReceivedData = false;

            IsReadOnly = true;

            Fields.Add(new FieldFloat(0));
            Fields.Add(new FieldUnits());
            Fields.Add(new FieldFloat(0));
            Fields.Add(new FieldUnits());
            Fields.Add(new FieldFloat(0));
            Fields.Add(new FieldUnits());
            Fields.Add(new FieldFloat(0));
            Fields.Add(new FieldUnits());
            Fields.Add(new FieldFloat(0));
            Fields.Add(new FieldUnits());
            Fields.Add(new FieldFloat(0));
            Fields.Add(new FieldUnits());
            Fields.Add(new FieldFloat(0));
            Fields.Add(new FieldUnits());
            Fields.Add(new FieldFloat(0));
            Fields.Add(new FieldUnits());
            Fields.Add(new FieldFloat(0));
            Fields.Add(new FieldUnits());
            Fields.Add(new FieldFloat(0));
            Fields.Add(new FieldUnits());
            Fields.Add(new FieldFloat(0));
            Fields.Add(new FieldUnits());
            Fields.Add(new FieldFloat(0));
            Fields.Add(new FieldFloat(0));
            Fields.Add(new FieldFloat(0));
        }

        /// <summary>
        /// True for any non-empty text, including whitespace only; a null input throws.
        /// </summary>
        private bool CheckIfNotNull(string input)
        {
            return input.Length > 0;
        }

        protected override bool OnParse(string strCommand)
        {
            // Each NAN is turned into an empty value before the base parse fills the fields.
            string str = strCommand.Replace("NAN", "");

            if (base.OnParse(str))
            {

                // The split comes from the original text, where NAN is still present, so a NAN
                // channel counts as present while its value comes from the emptied text. Index k
                // of the split is read as the text of Fields[k].
                string[] split = RemovePrefix(strCommand).Split(new char[] { ',' });

                // Both lists are cleared and rebuilt on each successful parse. A reply with fewer
                // than 21 comma parts makes the split indexing throw, since the analogue pass
                // reads up to split[20].
                SortDigitalValues(split, 2);
                SortAnalogueValues(split, 7);

                // Sets HasReceivedData and returns true in one step; a later failed parse does not
                // reset it.
                return HasReceivedData = true;
            }

            return false;
        }

        private void SortAnalogueValues(string[] split, int maxChannels)
        {
            m_AnalogValues.Clear();
            for (int i = 0; i < maxChannels; i++)
            {
                // Example: i = 2 reads its value from field 12 and its units from field 13, and is
                // reported as channel 3.
                int indexOfInputForCurrentChannelType = (i * 2 + 8); //the position in the fields array for the value of this analogue channel

                // A channel with empty text is left out of the list, so list positions need not
                // match channel numbers; ChannelIndex holds the number.
                bool fieldValueNotNull = CheckIfNotNull(split[indexOfInputForCurrentChannelType]);
                if (fieldValueNotNull)
                {
                    int indexOfCurrentChannelType = i + 1;

                    AnalogueChannelValue analog1Information = new AnalogueChannelValue();
                    m_AnalogValues.Add(analog1Information);

                    analog1Information.ChannelIndex = indexOfCurrentChannelType;
                    analog1Information.ValueExists = fieldValueNotNull;
                    analog1Information.Value = (Fields[indexOfInputForCurrentChannelType] as FieldFloat).Value;
                    analog1Information.Units = (Fields[indexOfInputForCurrentChannelType + 1] as FieldUnits).Value;
                }
            }
        }

        private void SortDigitalValues(string[] split, int maxChannels)
        {
            m_DigitalValues.Clear();
            for (int i = 0; i < maxChannels; i++)
            {
                // Each digital channel spans four fields. Example: i = 1, channel 2, uses field 4
                // for the value, 5 for units, 6 for the sub-value and 7 for sub-units.
                int indexOfInputForCurrentChannelType = (i * 4); //the position in the fields array for the value of this digital channel

                bool fieldValueNotNull = CheckIfNotNull(split[indexOfInputForCurrentChannelType]);
                if (fieldValueNotNull)
                {
                    int indexOfCurrentChannelType = i + 1;

                    DigitalChannelValue digital1Information = new DigitalChannelValue();
                    m_DigitalValues.Add(digital1Information);

                    digital1Information.ChannelIndex = indexOfCurrentChannelType;
                    digital1Information.ValueExists = fieldValueNotNull;
                    digital1Information.Value = ((FieldFloat)Fields[indexOfInputForCurrentChannelType]).Value;
                    // The sub-channel counts as present only when its own text is non-empty, but
                    // its value is copied either way.
                    digital1Information.HasSubChannel = CheckIfNotNull(split[indexOfInputForCurrentChannelType + 2]);
                    digital1Information.SubChannelValue = ((FieldFloat)Fields[indexOfInputForCurrentChannelType + 2]).Value;

                    digital1Information.Units = (Fields[indexOfInputForCurrentChannelType + 1] as FieldUnits).Value;
                    digital1Information.SubChannelUnits = (Fields[indexOfInputForCurrentChannelType + 3] as FieldUnits).Value;
                }
            }
        }

    }

    /// <summary>
    /// Base for one channel reading. The field initializer sets ValueExists to true, the
    /// constructor then sets it false, and the Sort methods set it true for each channel they add.
    /// </summary>
    public abstract class ChannelValueBase
    {
        private float m_Value;

        public float Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }

        public bool ValueExists
        {
            get { return m_ValueExists; }
            set { m_ValueExists = value; }
        }
        private bool m_ValueExists = true;

        private Valmebex.Data.UnitsEnum m_Units;
        private int m_ChannelIndex;

        public int ChannelIndex
        {
            get { return m_ChannelIndex; }
            set { m_ChannelIndex = value; }
        }
        public Valmebex.Data.UnitsEnum Units
        {
            get { return m_Units; }
            set { m_Units = value; }
        }

        public ChannelValueBase()
        {
            ValueExists = false;
        }
    }

    public class AnalogueChannelValue : ChannelValueBase
    {

    }

    /// <summary>
    /// Adds the second reading a digital channel carries, with its own units and a flag for whether
    /// it was present.
    /// </summary>
    public class DigitalChannelValue : ChannelValueBase
    {
        private Valmebex.Data.UnitsEnum m_SubUnits;
        private float m_SubChannelValue;
        private bool m_HasSubChannel;

        public Valmebex.Data.UnitsEnum SubChannelUnits
        {
            get { return m_SubUnits; }
            set { m_SubUnits = value; }
        }

        public float SubChannelValue
        {
            get { return m_SubChannelValue; }
            set { m_SubChannelValue = value; }
        }

        public bool HasSubChannel
        {
            get { return m_HasSubChannel; }
            set { m_HasSubChannel = value; }
        }


    }
}
