/*
 * Builds a SIGTST command with a 16-bit Delay field and two 8-bit fields, Interval and
 * NumberOfSamples, which default to 60, 10 and 30.
 */
using Xap.Foundation.Commands.Fields;

namespace Xap.Foundation.Commands
{
    class SignalStrengthTest : XapCommand
    {
        public FieldUInt16 Delay
        {
            get { return (FieldUInt16)Fields[0]; }
        }

        public FieldUInt8 Interval
        {
            get { return (FieldUInt8)Fields[1]; }
        }

        public FieldUInt8 NumberOfSamples
        {
            get { return (FieldUInt8)Fields[2]; }
        }

        public SignalStrengthTest(string strSendPrefix, string strReceivePrefix)
            : base("SIGTST", strSendPrefix, strReceivePrefix)
        {
            Fields.Add(new FieldUInt16());
            Fields.Add(new FieldUInt8());
            Fields.Add(new FieldUInt8());

            // The defaults are set after the fields are added, because the properties read them
            // from Fields by index.
            this.Delay.Value = 60;
            this.Interval.Value = 10;
            this.NumberOfSamples.Value = 30;
        }
    }
}
