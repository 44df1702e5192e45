namespace Valmebex.Communications.FTP.Commands
{
    /// <summary>
    /// Represents the QUIT command
    /// The command is used to close the connection between the FTP client and the FTP server
    /// </summary>
    internal sealed class QUIT : FtpCommand
    {
        /// <summary>
        /// Succeeds only on the service-closing reply.
        /// </summary>
        public QUIT() : base("QUIT", FtpCodes.ServiceClosingControlConnection)
        {
        }
    }
}
