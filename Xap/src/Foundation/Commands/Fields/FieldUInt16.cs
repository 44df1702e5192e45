using System;
using System.Globalization;

namespace Xap.Foundation.Commands.Fields
{
    /// <summary>
    /// An unsigned 16-bit field from 0 to 65535, read and written in the device culture's number
    /// format.
    /// </summary>
    public class FieldUInt16 : Field<UInt16>
    {
        public FieldUInt16(UInt16 value)
        {
            Value = value;
            AcceptChanges();
        }

        public FieldUInt16() : this(0) { }

        protected override bool OnHasChanges()
        {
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
            UInt16 validatedField;
            // Values below 0 or above 65535 fail the range check rather than wrapping.
            if (UInt16.TryParse(strField, NumberStyles.Integer, DeviceCulture.Instance.NumberFormat, out validatedField))
            {
                Value = validatedField;
                return true;
            }
            return false;
        }
    }
}
