using System;
using System.Net;

namespace Valmebex.Communications.FTP.Commands
{
    /// <summary>
    /// Represents the PASV command
    /// The command is used to tell the FTP server to enter passive mode, where a data connection is established
    /// from client to server
    /// </summary>
    internal sealed class PASV : FtpCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PASV"/> class 
        /// </summary>
        public PASV() : base("PASV", FtpCodes.EnteringPassiveMode)
        {
            // Placeholder endpoint kept when the reply cannot be parsed.
            DataConnection = new IPEndPoint(new IPAddress(1), 21);
        }

        /// <summary>
        /// IP end point on which to establish the data connection
        /// </summary>
        public IPEndPoint DataConnection { get; private set; }

        #region Methods

        /// <summary>
        /// Parses an FTP response
        /// </summary>
        /// <param name="reply">FTP server response</param>
        protected override void OnParse(FtpReply reply)
        {
            try
            {
                // Uses the last pair of brackets in the reply; with no '(' the start becomes 0.
                int start = reply.Message.LastIndexOf('(') + 1;
                int end = reply.Message.LastIndexOf(')');

                string data = reply.Message.Substring(start, end - start);
                string[] values = data.Split(',');
                IPAddress address = IPAddress.Parse(string.Format("{0}.{1}.{2}.{3}", values[0], values[1], values[2], values[3]));
                int port = byte.Parse(values[4]) * 256 + byte.Parse(values[5]);
                DataConnection = new IPEndPoint(address, port);
            }
            catch
            {
                // A badly formed reply is recorded as the last exception rather than thrown, and
                // DataConnection keeps its old value.
                m_lastException = new Exception(string.Format("{0} ({1})", Language.srDoesntConformToFTP, reply.ToString()));
            }
            // Runs after the try, so the reply is recorded even when parsing failed.
            base.OnParse(reply);
        }

        #endregion
    }
}
