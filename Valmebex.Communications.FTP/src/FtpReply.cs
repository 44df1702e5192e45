namespace Valmebex.Communications.FTP
{
	/// <summary>
	/// One reply of the server: the three-digit code and the text after it (the lines of a
	/// multi-line reply joined by CRLF).
	/// </summary>
	public class FtpReply
	{
		public FtpCodes Code { get; private set; }

		public string Message { get; private set; }

		public FtpReply() : this(0, string.Empty)
		{
		}

		public FtpReply(FtpCodes code, string message)
		{
			Code = code;
			Message = message;
		}

		public override string ToString()
		{
			return string.Format("{0} {1}", (int)Code, Message);
		}
	}
}
