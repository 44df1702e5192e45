namespace Valmebex.Communications.FTP.Commands
{
    /// <summary>
    /// Represents the PBSZ command
    /// </summary>
    internal sealed class PBSZ : FtpCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PBSZ"/> class 
        /// </summary>
        public PBSZ(int size) : base("PBSZ", FtpCodes.CommandOK)
        {
            // The size is sent as a decimal number, e.g. 0 gives "PBSZ 0".
            m_Parameters = size.ToString();
        }
    }
}
