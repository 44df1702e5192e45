namespace Valmebex.Communications.FTP.Commands
{
    /// <summary>
    /// Represents the PASS command
    /// The command is used to send password to the FTP server
    /// </summary>
    internal sealed class PASS : FtpCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PASS"/> class with the password to send
        /// </summary>
        /// <param name="password"></param>
        public PASS(string password) : base("PASS", FtpCodes.UserLoggedIn)
        {
            // The password is held in m_Parameters, so ToString returns it in clear text.
            Password = password;
        }

        #region Properties

        /// <summary>
        /// Password to send
        /// </summary>
        public string Password
        {
            get { return m_Parameters; }
            private set { m_Parameters = value; }
        }

        #endregion
    }
}
