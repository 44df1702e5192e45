using System.Globalization;

namespace Xap.Foundation.Commands.Fields
{
    /// <summary>
    /// A double field.
    /// </summary>
    public class FieldDouble : Field<double>
    {
        public FieldDouble(double value)
        {
            Value = value;
            // Makes the starting value the original so a new field does not report a change.
            AcceptChanges();
        }

        /// <summary>
        /// double.MinValue marks a field that has not been given a real value.
        /// </summary>
        public FieldDouble() : this(double.MinValue)
        {
        }

        #region Overridden Methods
        /// <summary>
        /// Raised when <see cref="FieldBase.HasChanged"/> is invoked.
        /// </summary>
        protected override bool OnHasChanges()
		{
            // Plain double comparison, so NaN is always reported as changed.
            return Value != OriginalValue;
		}

		/// <summary>
		/// Raised when a command or response is converted into a <see cref="IMessage.Message"/>.
		/// </summary>
		protected override string OnToString()
		{
            return Value.ToString("R", DeviceCulture.Instance.NumberFormat);	
		}


        /// <summary>
        /// Raised when a command or response message is parsed.
        /// </summary>
        /// <param name="strField">The STR field.</param>
        /// <returns></returns>
        protected override bool OnParse(string strField)
        {
            bool success = false;
            double val = double.MinValue;

            // A sign and an exponent are allowed, so the text OnToString writes, the default
            // minimum too, parses back. The device culture fixes the decimal separator.
            if (double.TryParse(strField,  
                                       NumberStyles.Float,
                                       DeviceCulture.Instance.NumberFormat,
                                       out val))
            {
                // On failure Value is left as it was and false is returned.
                Value = val;
                success = true;
            }

            return success;
        }

        #endregion
    }
}
