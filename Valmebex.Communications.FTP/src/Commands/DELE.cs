namespace Valmebex.Communications.FTP.Commands
{
    /// <summary>
    /// Represents the DELE command
    /// The command is used to delete the file at the specified path on the FTP server
    /// </summary>
    internal class DELE : FtpCommand
    {
        #region Fields

        /// <summary>
        /// Path of the file to delete
        /// </summary>
        private string m_RemoteFile = string.Empty;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DELE"/> class with the path of the file to delete
        /// </summary>
        public DELE(string a_strRemoteFile) : base("DELE", FtpCodes.RequestedFileActionOK)
        {
            // The path is stored twice; only m_Parameters reaches the command line sent to the
            // server.
            m_RemoteFile = a_strRemoteFile;
            m_Parameters = a_strRemoteFile;
        }

        #endregion
    }
}
