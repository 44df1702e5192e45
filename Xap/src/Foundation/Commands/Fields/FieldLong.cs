using System;
using System.Globalization;

namespace Xap.Foundation.Commands.Fields
{
    public class FieldLong : Field<Int64>
    {
        public FieldLong(Int64 value)
        {
            Value = value;
            AcceptChanges();
        }

        public FieldLong() : this(0) { }

        protected override bool OnHasChanges()
        {
            // This compares the typed values, so equal numbers count as unchanged whatever boxes
            // hold them.
            return !(Value == OriginalValue);
        }

        protected override string OnToString()
        {
            return Value.ToString(DeviceCulture.Instance.NumberFormat);
        }

        /// <summary>
        /// Text that is not an integer in range leaves Value unchanged and returns false.
        /// </summary>
        protected override bool OnParse(string strField)
        {
            Int64 validatedField;
            // Integer allows surrounding spaces and a leading sign. For example, " -12 " parses,
            // while "1,000" and "1.5" fail, since separators and decimals are refused.
            if (Int64.TryParse(strField, NumberStyles.Integer, DeviceCulture.Instance.NumberFormat, out validatedField))
            {
                Value = validatedField;
                return true;
            }
            return false;
        }
    }
}
