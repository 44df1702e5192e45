/*
 * Holds an ErrorCode that is parsed from integer text and written back by member name only when it
 * has changed.
 */
using System;

namespace Xap.Foundation.Commands.Fields
{
  	public class FieldErrorCode : Field<ErrorCode>
	{
		#region Constructors

		public FieldErrorCode()
			: base()
		{
			// Starts as COMMAND_TOO_LONG and accepts it, so an untouched field reports no change.
			Value = ErrorCode.COMMAND_TOO_LONG;
			AcceptChanges();
		}

		#endregion	
	
		public new ErrorCode Value
		{
			get
			{
				return base.Value;
			}
			set
			{
				base.Value = value;
			}
		}

		public new ErrorCode OriginalValue
		{
			get
			{
				return base.OriginalValue;
			}
		}

		#region Methods Override

		protected override bool OnHasChanges()
		{
			return !(Value == OriginalValue);
		}

		protected override bool OnParse(string strField)
		{
			bool blnSuccess = false;
			int intvalue = 0;
			
			if (int.TryParse(strField, out intvalue))
			{											
                // Accepts integers from 0 up to and including the number of ErrorCode members;
                // anything outside that range, or non-numeric text, returns false with Value
                // unchanged.
                if (intvalue < 0 || intvalue > Enum.GetValues(typeof(ErrorCode)).Length)
                {
                    return blnSuccess;
                }
                else
                {
      				this.Value = (ErrorCode)intvalue;
      				blnSuccess = true;
			    	return blnSuccess;
                }
			}
			return blnSuccess;
		}
		
		protected override string OnToString()
		{
            // An unchanged field serialises as an empty string.
            if (IsChanged == true)
			    return this.Value.ToString();
            else
                return "";
		}
		#endregion
	}
}
