namespace Valmebex.Communications.FTP.Commands
{
    /// <summary>
    /// Represents the STOR command
    /// The command is used to upload a file from the FTP client to the FTP server
    /// </summary>
    internal sealed class STOR : FtpDataCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="STOR"/> class with the path of a file
        /// </summary>
        /// <param name="filePath">File to upload</param>
        public STOR(string filePath) : base("STOR", FtpDataType.Write, FtpCodes.FileStatusOK, FtpCodes.DataConnectionAlreadyOpen)
        {
            // The path is passed as given; success means the server is ready for the upload data
            // connection.
            m_Parameters = filePath;
        }
    }
}
