using System.Globalization;

namespace DalleRex.CommonLib
{
	/// <summary>
	/// Culture-independent formats for values kept in files, so that what one culture writes any
	/// other reads back.
	/// </summary>
	public class LanguageConversion
	{
		public NumberFormatInfo NumberFormat
		{
			get { return CultureInfo.InvariantCulture.NumberFormat; }
		}
	}
}
