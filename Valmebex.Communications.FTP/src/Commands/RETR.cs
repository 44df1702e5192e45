namespace Valmebex.Communications.FTP.Commands
{
    /// <summary>
    /// Represents the RETR command
    /// The command is used to download a file from the FTP server
    /// </summary>
    internal sealed class RETR : FtpDataCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RETR"/> class with the path of file to download
        /// </summary>
        /// <param name="filePath">File to download</param>
        public RETR(string filePath) : base("RETR", FtpDataType.Read, FtpCodes.FileStatusOK, FtpCodes.DataConnectionAlreadyOpen)
        {
            // Size stays 0 unless the reply carries a bracketed byte count.
            m_Parameters = filePath;
            Size = 0;
        }

        #region Properties

        /// <summary>
        /// Returns the size of the file in bytes
        /// </summary>
        public int Size { get; private set; }

        #endregion

        /// <summary>
        /// Parses an FTP response from the FTP server
        /// </summary>
        /// <param name="reply">The response data to parse</param>
        protected override void OnParse(FtpReply reply)
        {
            base.OnParse(reply);

            // With no '(' this gives 0, not -1, so the check below catches only a missing ')'.
            int start = reply.Message.LastIndexOf('(') + 1;
            int end = reply.Message.LastIndexOf(')');

            if (start == -1 || end == -1)
            {
                Size = 0;
                return;
            }

            string data = reply.Message.Substring(start, end - start);

            string digits = string.Empty;
            foreach (char ch in data)
            {
                // Reads only leading digits, e.g. "(1234 bytes)" gives 1234.
                if (!char.IsDigit(ch)) break;
                digits = digits + ch;
            }

            int size = 0;
            // A count that is empty or too large for an int leaves Size at 0.
            if (int.TryParse(digits, out size))
            {
                Size = size;
            }
        }
    }
}
