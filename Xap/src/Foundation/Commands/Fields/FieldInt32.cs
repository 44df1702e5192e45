using System;
using System.Globalization;

namespace Xap.Foundation.Commands.Fields
{
    public class FieldInt32 : Field<Int32>
    {
        public FieldInt32(Int32 value)
        {
            Value = value;
            AcceptChanges();
        }

        public FieldInt32() : this(0) { }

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
            Int32 validatedField;
            // Integer allows surrounding spaces and a leading sign. For example, " -12 " parses,
            // while "1,000" and "3000000000" fail, the last being out of range.
            if (Int32.TryParse(strField, NumberStyles.Integer, DeviceCulture.Instance.NumberFormat, out validatedField))
            {
                Value = validatedField;
                return true;
            }
            return false;
        }
    }
}
