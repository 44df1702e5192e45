/*
 * Byte field that writes its value in decimal and parses it using the device culture's number
 * format.
 */
using System;
using System.Globalization;

namespace Xap.Foundation.Commands.Fields
{
    public class FieldUInt8 : Field<Byte>
    {
        public FieldUInt8(Byte value)
        {
            Value = value;
            AcceptChanges();
        }

        public FieldUInt8() : this(0) { }

        protected override bool OnHasChanges()
        {
            return !(Value == OriginalValue);
        }

        protected override string OnToString()
        {
            return Value.ToString();
        }

        protected override bool OnParse(string strField)
        {
            bool bResult = false;
            Byte validatedField = 0;
            // The Integer style allows surrounding whitespace and a leading sign. Text that is not
            // a number, or falls outside 0 to 255, fails and leaves Value unchanged.
            if (Byte.TryParse(strField, NumberStyles.Integer, DeviceCulture.Instance.NumberFormat, out validatedField))
            {
                Value = validatedField;
                bResult = true;
            }
            return bResult;
        }

    }
}
