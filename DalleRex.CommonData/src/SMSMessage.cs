using DalleRex.CommonLib;

namespace DalleRex.CommonData
{
	/// <summary>
	/// base class of sms message
	/// </summary>
	public abstract class SMSMessage : MessageBase
	{
		/// <summary>
		/// The phone number is kept in the base Destination; PhoneNumber casts it back from there.
		/// </summary>
		public SMSMessage(PhoneNumber phonenumber)
		{
			Destination = phonenumber;
		}

		public PhoneNumber PhoneNumber
		{
			get { return (PhoneNumber)Destination; }
		}
	}

	/// <summary>
	/// sms message with generic content
	/// </summary>
	/// <typeparam name="T_Data"></typeparam>
	public abstract class SMSMessage<T_Data> : SMSMessage
	{
		public SMSMessage(PhoneNumber phoneNumber)
			: base(phoneNumber)
		{
		}

		/// <summary>
		/// Hides the base object Content with a typed view. The cast throws if the stored content
		/// is not a T_Data.
		/// </summary>
		public new T_Data Content
		{
			get { return (T_Data)base.Content; }
			set { base.Content = value; }
		}
	}

	/// <summary>
	/// sms message with binary data
	/// </summary>
	public class SMSBinaryMessage : SMSMessage<byte[]>
	{
		public SMSBinaryMessage(PhoneNumber phoneNumber, byte[] message)
			: base(phoneNumber)
		{
			Content = message;
		}

		public SMSBinaryMessage(string phoneNumber, byte[] message)
			: this(new PhoneNumber(phoneNumber), message)
		{
		}

	}

	/// <summary>
	/// sms message with text data
	/// </summary>
	public class SMSTextMessage : SMSMessage<string>
	{
		public SMSTextMessage(PhoneNumber phoneNumber, string message)
			: base(phoneNumber)
		{
			Content = message;
		}

		public SMSTextMessage(string phoneNumber, string message)
			: this(new PhoneNumber(phoneNumber), message)
		{
		}
	}
}
