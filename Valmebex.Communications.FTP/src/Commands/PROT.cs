namespace Valmebex.Communications.FTP.Commands
{
    /// <summary>
    /// Represents the PROT command
    /// </summary>
    internal sealed class PROT : FtpCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PROT"/> class 
        /// </summary>
        public PROT(ProtectionLevel level) : base("PROT", FtpCodes.CommandOK)
        {
            // The enum member name is sent as it is, so each name must match the letter the server
            // expects.
            m_Parameters = level.ToString();
        }

        /// <summary>
        /// Indicated the protection level of FTP connection
        /// </summary>
        public enum ProtectionLevel
        {
            C, S, E, P
        }
    }
}
