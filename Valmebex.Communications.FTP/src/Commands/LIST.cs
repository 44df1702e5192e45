namespace Valmebex.Communications.FTP.Commands
{
    /// <summary>
    /// Encapsulates the LIST command
    /// The command is used to retrieve the list of files and directories at the current working directory of the FTP server
    /// </summary>
    internal sealed class LIST : FtpDataCommand
    {
        /// <summary>
        /// Creates a new instance of <see cref="LIST"/> class
        /// </summary>
        /// <param name="folder">Folder from which to retrieve the list</param>
        public LIST(string folder) : base("LIST", FtpDataType.Read, FtpCodes.FileStatusOK, FtpCodes.DataConnectionAlreadyOpen)
        {
            // Success is either the file-status-OK or the already-open reply, since the listing
            // arrives over a separate data connection.
            m_Parameters = folder;
        }

        /// <summary>
        /// Parses an FTP response from the FTP server
        /// </summary>
        /// <param name="reply">Response from FTP server</param>
        protected override void OnParse(FtpReply reply)
        {
            base.OnParse(reply);
        }
    }
}
