using System;
using System.Globalization;

namespace Xap.Foundation.Commands.Fields
{
    /// <summary>
    /// A time interval; on the wire it is the TimeInterval index, e.g. 13 for TEN_MIN.
    /// </summary>
    public class FieldTimeInterval : Field<TimeInterval>
    {
        public FieldTimeInterval(TimeInterval value)
        {
            Value = value;
            AcceptChanges();
        }

        public FieldTimeInterval() : this(TimeInterval.OFF) { }

        protected override bool OnHasChanges()
        {
            return Value != OriginalValue;
        }

        protected override string OnToString()
        {
            return ((int)Value).ToString(DeviceCulture.Instance.NumberFormat);
        }

        /// <summary>
        /// An index that names no interval fails and leaves Value unchanged.
        /// </summary>
        protected override bool OnParse(string strField)
        {
            int index;
            if (int.TryParse(strField, NumberStyles.Integer, DeviceCulture.Instance.NumberFormat, out index)
                && Enum.IsDefined(typeof(TimeInterval), index))
            {
                Value = (TimeInterval)index;
                return true;
            }
            return false;
        }
    }
}
