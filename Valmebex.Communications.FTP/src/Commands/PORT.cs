using System.Net;

namespace Valmebex.Communications.FTP.Commands
{
    /// <summary>
    /// Encapsulates the PORT command
    /// The command is used to tell the FTP server the IP address and port number used by the client
    /// for a data connection
    /// </summary>
    public class PORT : FtpCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PORT"/> class
        /// </summary>
        public PORT(IPEndPoint endpoint) : base("PORT", FtpCodes.CommandOK)
        {
            m_Endpoint = endpoint;
        }

        #region Methods

        /// <summary>
        /// Returns the PORT command in string representation
        /// </summary>
        /// <returns></returns>
        protected override string OnToString()
        {
            if (m_Endpoint == null)
            {
                // A null endpoint makes ToString return null instead of a command line.
                return null;
            }

            // Grab port number of the data connection
            string port = EncodePort(m_Endpoint.Port);

            // Grab IP address 
            // Notice that all dots will become commas in order for the server to understand the IP address
            string address = m_Endpoint.Address.ToString().Replace('.', ',');

            // Append the strings for IP address and port number together
            return string.Format("{0} {1},{2}", CommandPrefix, address, port);
        }

        /// <summary>
        /// Encodes the port integer into encoded port string
        /// </summary>
        /// <param name="port">The port to encode</param>
        /// <returns>Port as string</returns>
        private string EncodePort(int port)
        {
            // Shift right 8 steps to chop off last byte
            int p1 = port >> 8;

            // Keep only the last byte
            int p2 = port & 0xFF;

            // Example: port 5001 gives 19 and 137, since 19*256+137 = 5001.
            return string.Format("{0},{1}", p1, p2);
        }

        /// <summary>
        /// Parses an FTP response
        /// </summary>
        /// <param name="reply"></param>
        protected override void OnParse(FtpReply reply)
        {
            base.OnParse(reply);
        }

        #endregion

        #region Fields

        /// <summary>
        /// IP end point on which end point an active data connection will be established
        /// </summary>
        private IPEndPoint m_Endpoint;

        #endregion
    }
}
