namespace Valmebex.Communications.FTP.Commands
{
    /// <summary>
    /// Represents the RNTO command
    /// The command is used to specify the new name of a item
    /// Always used along with RNFR command
    /// </summary>
    /// <remarks>
    /// This command must be used in conjunction with RNFR
    /// </remarks>
    internal sealed class RNTO : FtpCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RNTO"/> class
        /// </summary>
        /// <param name="a_strRenameTo">Name to rename to</param>
        public RNTO(string a_strRenameTo) : base("RNTO", FtpCodes.RequestedFileActionOK)
        {
            // Must be sent right after a successful RNFR; the parameter holds the new name.
            m_Parameters = a_strRenameTo;
        }

        /// <summary>
        /// Returns the name to rename to
        /// </summary>
        public string RenameTo
        {
            get { return m_Parameters; }
        }
    }
}
