namespace Valmebex.Communications.FTP.Commands
{
    /// <summary>
    /// Represents an FTP command which requires a data transfer such as upload or download
    /// </summary>
    public abstract class FtpDataCommand : FtpCommand
    {
        #region Constructors

        /// <summary>
        /// Creates a new FTP data command instance.
        /// </summary>
        /// <param name="strCommandPrefix">Command prefix such as "RETR" or "STOR"</param>
        /// <param name="direction">Data direction</param>
        /// <param name="successCodes">List of ftp codes which indicate success</param>
        public FtpDataCommand(string strCommandPrefix, FtpDataType direction, params FtpCodes[] successCodes) : base(strCommandPrefix, successCodes)
        {
            // Direction tells the caller whether the data connection is read from or written to;
            // the setter stays open to subclasses.
            DataDirection = direction;
        }

        #endregion

        public FtpDataType DataDirection { get; protected set; }
    }
}
