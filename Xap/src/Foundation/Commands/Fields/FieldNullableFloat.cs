/*
 * Holds an optional float written in the device's number format, where "N" stands for no value in
 * both parsing and serialising.
 */
using System;
using System.Globalization;

namespace Xap.Foundation.Commands.Fields
{
	public class FieldNullableFloat : Field<Nullable<float>>
	{
		#region Constructors
		public FieldNullableFloat(Nullable<float> value, FieldValidationCallback validationCallback) 
            : base(validationCallback)
        {
			Value = value;
			AcceptChanges();
		}
		
		public FieldNullableFloat(Nullable<float> value) 
            : base()
		{
			this.Value = value;
			this.AcceptChanges();
		}
		
		/// <summary>
		/// Defaults to 0, accepted as the original value, whereas the validation-callback
		/// constructor starts at null.
		/// </summary>
		public FieldNullableFloat()
			: this((Nullable<float>) 0f)
		{
		}

        public FieldNullableFloat(FieldValidationCallback validationCallback) : this(null, validationCallback)
        { 
        }     
		
		#endregion
	
		#region Properties
		
		public new Nullable<float> Value 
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
		
		public new Nullable<float> OriginalValue
		{
			get
			{
				return base.OriginalValue;
			}
		}
		#endregion

		#region Methods Override
		protected override bool OnHasChanges()
		{
			Nullable<float> f1 = this.Value;
            Nullable<float> f2 = OriginalValue;
			// Null and 0 count as different: GetValueOrDefault turns both into 0, but HasValue
			// differs, so changing null to 0 counts as a change.
			return (f1.GetValueOrDefault() != f2.GetValueOrDefault()) || (f1.HasValue != f2.HasValue);
		}

		protected override string OnToString()
		{
            if (this.Value == null)
                return "N";
			return this.Value.Value.ToString(DeviceCulture.Instance.NumberFormat);
		}


		protected override bool OnParse(string strField)
		{
			bool blnSuccess = false;
			float floatValue = float.MinValue;

            // "N" is checked before numeric parsing and sets the value to null.
            if (strField == "N")
            {
                this.Value = null;
                blnSuccess = true;
            } 
			else if (float.TryParse(strField, 
                                        NumberStyles.Float,                                          
                                        DeviceCulture.Instance.NumberFormat,                            
			                            out floatValue))
			{											
				this.Value = floatValue;
				blnSuccess = true;
			} 
            else
            {
                // A failed parse writes a message to the console, returns false and leaves Value
                // as it was.
                System.Console.WriteLine("Failed to parse : " + strField + " to a Float!");
            }
			return blnSuccess;
		}
		#endregion
	}
}
