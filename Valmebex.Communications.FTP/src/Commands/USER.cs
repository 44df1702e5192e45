namespace Valmebex.Communications.FTP.Commands
{
    /// <summary>
    /// Represents the USER command
    /// The command is used to send user name to the FTP server
    /// </summary>
    internal sealed class USER : FtpCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="USER"/> class with the user name
        /// </summary>
        /// <param name="userName">The username to use</param>
        public USER(string userName) : base("USER", new FtpCodes[] { FtpCodes.UserNameOK, FtpCodes.UserLoggedIn })
        {
            // Either the need-password reply or the already-logged-in reply counts as success.
            UserName = userName;
        }

        public string UserName
        {
            get { return m_Parameters; }
            private set { m_Parameters = value; }
        }

        public bool IsPasswordRequired
        {
            // Valid only after a reply has been parsed; before that the default reply is checked.
            get { return ActualResponse.Code == FtpCodes.UserNameOK; }
        }
    }
}
