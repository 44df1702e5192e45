namespace Valmebex.Communications.FTP.Commands
{
    /// <summary>
    /// Represents the RNFR command
    /// The command is used to specify which item to rename
    /// Always used along with RNTO command
    /// </summary>
    internal sealed class RNFR : FtpCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RNFR"/> class
        /// </summary>
        /// <param name="a_strRenameFrom">Item to rename</param>
        public RNFR(string a_strRenameFrom) : base("RNFR", new FtpCodes[] { FtpCodes.RequestedFileAction })
        {
            // Success is the pending-further-action reply, which RNTO then completes.
            m_Parameters = a_strRenameFrom;
        }

        public string RenameFrom
        {
            get { return m_Parameters; }
        }
    }
}
