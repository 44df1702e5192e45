/*
 * Holds an integer that is serialised as hexadecimal text.
 */
namespace Xap.Foundation.Commands.Fields
{
	public class FieldHex : Field<int>
	{
		#region Constructors
		/// <summary>
		/// Sets and accepts the value so the field starts unchanged; the parameterless constructor
		/// does neither.
		/// </summary>
		public FieldHex(int value) : base()
		{
			this.Value = value;
			AcceptChanges();
		}
		
		public FieldHex()
			: base()
		{
		}	
		#endregion

		#region Methods Override

		protected override bool OnHasChanges()
		{
			return !(Value == OriginalValue);
		}

		
		protected override string OnToString()
		{			
			// Uses uppercase digits with no prefix, so 255 becomes "FF".
			return string.Format("{0:X}", Value);
		}
		
		protected override bool OnParse(string strField)
		{
			bool blnSuccess = false;
			int intvalue = int.MinValue;

			// HexNumber parsing takes digits only, so "ff" gives 255 while a "0x" prefix fails; a
			// failure returns false and leaves Value unchanged.
			if (int.TryParse(strField, System.Globalization.NumberStyles.HexNumber, DeviceCulture.Instance.NumberFormat, out intvalue))
			{											
				this.Value = intvalue;
				blnSuccess = true;
			}
			return blnSuccess;
		}
		#endregion
		
	}
}
