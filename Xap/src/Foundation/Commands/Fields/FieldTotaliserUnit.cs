/*
 * Holds a totaliser unit that is written as its index and looked up from that index when parsed.
 */
using System;

namespace Xap.Foundation.Commands.Fields
{
    public class FieldTotaliserUnit : Field<TotaliserUnit>
    {
		#region Constructors

		public FieldTotaliserUnit(int index) : base ()
		{		
			this.Value = TotaliserUnit.GetUnitFromIndex(index);
			AcceptChanges();
		}
		
		#endregion		
		
		#region Methods Override

		protected override string OnToString()
        {							
            // A null unit serialises as an empty string.
            if(this.Value == null)
                return string.Empty;
            else
			    return this.Value.Index.ToString();
        }

		protected override bool OnParse(string strField)
		{
			int intIndex = 0;
			// Non-numeric text, or an index for which no unit is found, returns false and keeps
			// the current unit.
			if(int.TryParse(strField, out intIndex))
			{
				TotaliserUnit unit = TotaliserUnit.GetUnitFromIndex(intIndex);
				if (unit != null)
				{													
					this.Value = unit;
					return true;
				}
			}
			return false;
		}
		#endregion		
    }
}
