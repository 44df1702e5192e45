/*
 * Presents a one-byte field as a UnitsEnum for both the current and the original value.
 */
namespace Xap.Foundation.Commands.Fields
{
    public class FieldUnits : FieldUInt8
    {
		#region Constructors

		public FieldUnits()
			: base()
		{
		}
		
		public FieldUnits(Valmebex.Data.UnitsEnum value) : this()
		{		
			// Setting and then accepting makes the given unit the original value, so the field
			// starts unchanged.
			this.Value = value;
			AcceptChanges();
		}
		#endregion	
		#region Properties
		
		public new Valmebex.Data.UnitsEnum Value
		{
			get
			{
				return (Valmebex.Data.UnitsEnum)base.Value;
			}
			set
			{
				base.Value = (byte)value;
			}
		}
		
		public new Valmebex.Data.UnitsEnum OriginalValue
		{
			get
			{
				return (Valmebex.Data.UnitsEnum)base.OriginalValue;
			}
		}
		#endregion
    }
}
