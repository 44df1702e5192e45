namespace DalleRex.CommonLib
{
	/// <summary>
	/// A phone number an SMS message goes to or comes from.
	/// </summary>
	public class PhoneNumber
	{
		private readonly string m_strNumber;

		public PhoneNumber(string number)
		{
			m_strNumber = number;
		}

		public override string ToString()
		{
			return m_strNumber;
		}
	}
}
