namespace Valmebex.Communications.FTP
{
	/// <summary>
	/// Direction of a command's data connection: none, read from the server or written to it.
	/// </summary>
	public enum FtpDataType
	{
		None,
		Read,
		Write
	}
}
