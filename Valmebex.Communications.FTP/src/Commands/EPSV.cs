using System.Net;

namespace Valmebex.Communications.FTP.Commands
{
    /// <summary>
    /// Represents the EPSV command
    /// The command is used to enter extended passive mode
    /// RFC 2428
    /// </summary>
    internal sealed class EPSV : FtpCommand
    {
        /// <summary>
        /// Creates a new instance of <see cref="EPSV"/> class
        /// </summary>
        /// <param name="controlEndPoint">FTP server information</param>
        public EPSV(IPEndPoint controlEndPoint) : base("EPSV", FtpCodes.EnteringExtendedPassiveMode)
        {
            // Placeholder endpoint until a reply is parsed; port 21 here is not the data port.
            DataConnection = new IPEndPoint(new IPAddress(1), 21);
            m_ControlEndPoint = controlEndPoint;
        }

        /// <summary>
        /// Remote endpoint for data connection
        /// </summary>
        public IPEndPoint DataConnection { get; set; }

        /// <summary>
        /// Parses command response
        /// </summary>
        /// <param name="reply">Response data</param>
        protected override void OnParse(FtpReply reply)
        {
            base.OnParse(reply);

            // The extended passive reply carries the port between pipe characters, e.g.
            // "(|||50000|)" splits so that element 3 is "50000".
            string[] values = reply.Message.Split('|');

            // Only the port comes from the reply; the host is reused from the control connection.
            // A reply with fewer than four fields or a non-numeric port throws here.
            DataConnection = new IPEndPoint(m_ControlEndPoint.Address, int.Parse(values[3]));
        }

        private IPEndPoint m_ControlEndPoint;
    }
}
