namespace Valmebex.Communications.FTP.Commands
{
    /// <summary>
    /// Encapsulates the ABOR command
    /// The command is used to abort the current transfer, if any, without closing the connection with the FTP server 
    /// </summary>
    public class ABOR : FtpCommand
    {
        /// <summary>
        /// Succeeds only on the closing-data-connection reply; any other code makes Parse report an
        /// error.
        /// </summary>
        public ABOR() : base("ABOR", FtpCodes.ClosingDataConnection)
        {
        }
    }
}
