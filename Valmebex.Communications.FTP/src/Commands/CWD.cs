namespace Valmebex.Communications.FTP.Commands
{
    /// <summary>
    /// Represents the CWD command
    /// The command is used to change current working directory on the FTP server
    /// </summary>
    internal sealed class CWD : FtpCommand
    {
        /// <summary>
        /// Creates a new instance of <see cref="CWD"/> class which requests directory change
        /// </summary>
        /// <param name="directory">Name of the directory to change to</param>
        public CWD(string directory) : base("CWD", FtpCodes.RequestedFileActionOK)
        {
            // A null or empty directory sends a bare "CWD".
            m_Parameters = directory;
        }
    }
}
