namespace Valmebex.Communications.FTP.Commands
{
    /// <summary>
    /// Represents the TYPE command
    /// The command is used to specify the transfer protocol used for all data connections
    /// </summary>
    internal sealed class TYPE : FtpCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TYPE"/> class
        /// </summary>
        /// <param name="protocol"></param>
        public TYPE(TransferProtocol protocol) : base("TYPE", FtpCodes.CommandOK)
        {
            m_Parameters = protocol.ToString();
        }

        /// <summary>
        /// Specifies the type of transferring used
        /// </summary>
        public enum TransferProtocol
        {
            I, A, E
        }
    }
}
