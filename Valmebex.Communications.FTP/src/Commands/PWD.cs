namespace Valmebex.Communications.FTP.Commands
{
    /// <summary>
    /// Represents the PWD command
    /// The command used to retrieve current directory of FTP server
    /// </summary>
    internal sealed class PWD : FtpCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PWD"/> class
        /// </summary>
        public PWD() : base("PWD", FtpCodes.PathNameCreated)
        {
            // Empty until a reply has been parsed.
            CurrentDirectory = string.Empty;
        }

        #region Properties

        /// <summary>
        /// Returns the current directory
        /// </summary>
        public string CurrentDirectory { get; internal set; }

        #endregion

        #region Methods

        /// <summary>
        /// Parses an FTP response from the FTP server
        /// </summary>
        /// <param name="reply">FTP server response</param>
        protected override void OnParse(FtpReply reply)
        {
            // The path is read from between the quotes, e.g. 257 "/home" gives "/home". A message
            // that begins with a quote-free status text gives that text instead, and a message of
            // only quotes throws.
            string[] splitUp = reply.Message.Split(new char[] { '"' }, System.StringSplitOptions.RemoveEmptyEntries);
            CurrentDirectory = splitUp[0];
            base.OnParse(reply);
        }

        #endregion
    }
}
