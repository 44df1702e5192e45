using System.Globalization;

namespace Xap.Foundation.Commands.Fields
{
    /// <summary>
    /// A float field, written and read in the device culture.
    /// </summary>
    public class FieldFloat : Field<float>
    {
        public FieldFloat(float value)
        {
            Value = value;
            AcceptChanges();
        }

        public FieldFloat() : this(0f) { }

        /// <summary>
        /// A plain float comparison, so NaN always counts as changed.
        /// </summary>
        protected override bool OnHasChanges()
        {
            return Value != OriginalValue;
        }

        protected override string OnToString()
        {
            // No format string is given, so the general format of the device culture is used.
            return Value.ToString(DeviceCulture.Instance.NumberFormat);
        }

        protected override bool OnParse(string strField)
        {
            float val;
            // Float allows a sign, an exponent and surrounding spaces, but not thousands
            // separators.
            if (float.TryParse(strField, NumberStyles.Float, DeviceCulture.Instance.NumberFormat, out val))
            {
                Value = val;
                return true;
            }
            return false;
        }
    }
}
