using System.Net;
using System.Net.Sockets;

namespace Valmebex.Communications.FTP.Commands
{
    /// <summary>
    /// Encapsulates the EPRT command
    /// The command is used to tell the FTP server the IP address and port number used by the client
    /// for a data connection
    /// </summary>
    public class EPRT : FtpCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EPRT"/> class
        /// </summary>
        public EPRT(IPEndPoint endpoint) : base("EPRT", FtpCodes.CommandOK)
        {
            // A null endpoint makes ToString return null instead of a command line.
            m_Endpoint = endpoint;
        }

        #region Methods

        /// <summary>
        /// Returns the EPRT command in string representation
        /// </summary>
        /// <returns></returns>
        protected override string OnToString()
        {
            if (m_Endpoint == null)
            {
                // Callers must handle a null command string when no endpoint was given.
                return null;
            }

            // Figure out whether the address is IPv4 or IPv6
            int protocol = m_Endpoint.AddressFamily == AddressFamily.InterNetwork ? 1 : 2;

            // Grab IP address
            string address = m_Endpoint.Address.ToString();

            // Append the string for the IP address, for port number of the data connection
            return string.Format("{0} |{1}|{2}|{3}|", CommandPrefix, protocol, address, m_Endpoint.Port.ToString());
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
