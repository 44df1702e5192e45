namespace Valmebex.Communications.FTP.Commands
{
    /// <summary>
    /// Represents the RMD command
    /// The command is used to remove a directory on the FTP server
    /// </summary>
    internal sealed class RMD : FtpCommand
    {
        /// <summary>
        /// Creates a new instance of the <see cref="RMD"/> class
        /// </summary>
        /// <param name="a_strDirectory">Directory to remove</param>
        public RMD(string a_strDirectory) : base("RMD", FtpCodes.RequestedFileActionOK)
        {
            // A null or empty name sends a bare "RMD".
            m_Parameters = a_strDirectory;
        }
    }
}
