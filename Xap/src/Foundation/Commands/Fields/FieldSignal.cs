using System.Globalization;

namespace Xap.Foundation.Commands.Fields
{
    /// <summary>
    /// One sample of a signal strength test: the signal value, or "N" when the modem had not
    /// registered on the network.
    /// </summary>
    public class FieldSignal : Field<int?>, ISignalResult
    {
        public FieldSignal(string strField)
        {
            Value = null;
            Parse(strField);
            AcceptChanges();
        }

        public bool IsRegistered
        {
            get { return Value.HasValue; }
        }

        public int SignalValue
        {
            get { return Value ?? 0; }
        }

        protected override string OnToString()
        {
            return Value.HasValue ? Value.Value.ToString(DeviceCulture.Instance.NumberFormat) : "N";
        }

        protected override bool OnParse(string strField)
        {
            int val;
            if (strField == "N")
            {
                Value = null;
                return true;
            }
            if (int.TryParse(strField, NumberStyles.Integer, DeviceCulture.Instance.NumberFormat, out val))
            {
                Value = val;
                return true;
            }
            return false;
        }
    }
}
