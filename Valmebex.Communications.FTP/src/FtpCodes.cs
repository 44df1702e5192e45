namespace Valmebex.Communications.FTP
{
	/// <summary>
	/// The FTP reply codes (RFC 959, RFC 2228, RFC 2428) that the commands accept as success.
	/// </summary>
	public enum FtpCodes
	{
		DataConnectionAlreadyOpen = 125,
		FileStatusOK = 150,
		CommandOK = 200,
		SystemStatus = 211,
		ServiceReady = 220,
		ServiceClosingControlConnection = 221,
		ClosingDataConnection = 226,
		EnteringPassiveMode = 227,
		EnteringExtendedPassiveMode = 229,
		UserLoggedIn = 230,
		AuthSuccessful = 234,
		RequestedFileActionOK = 250,
		PathNameCreated = 257,
		UserNameOK = 331,
		RequestedFileAction = 350
	}
}
