/*
 * Holds a ProfileFlagType, written as its integer value and defaulting to FixedWidth.
 */
using System;

using Valmebex.Data;

namespace Xap.Foundation.Commands.Fields
{
    public class FieldProfileType : Field<ProfileFlagType>
    {
		#region Constructors

		public FieldProfileType() : base()
		{
            Value = ProfileFlagType.FixedWidth;
			AcceptChanges();
		}

		#endregion	
	
		#region Methods Override

		protected override string OnToString()
        {				
			return ((int)this.Value).ToString();
        }

		protected override bool OnParse(string strField)
		{
			try
			{
				// Enum.Parse accepts member names or numbers; text it rejects resets Value to
				// FixedWidth and returns false.
				object obj = Enum.Parse(typeof(ProfileFlagType), strField);
				if(obj != null && obj is ProfileFlagType)
				{								
					this.Value = (ProfileFlagType)obj;
					return true;
				}
			}
			catch
			{				
				this.Value = ProfileFlagType.FixedWidth;
			}
			return false;
		}
		#endregion		
	}
}
