namespace Valmebex.Communications.FTP.Commands
{
    /// <summary>
    /// Represents the MKD command
    /// The command is used to create a directory on the FTP server
    /// </summary>
    internal sealed class MKD : FtpCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MKD"/> class with the name of directory to create
        /// </summary>
        public MKD(string directory) : base("MKD", FtpCodes.PathNameCreated)
        {
            // Success is the path-created reply, the same code PWD expects.
            m_Parameters = directory;
        }
    }
}
