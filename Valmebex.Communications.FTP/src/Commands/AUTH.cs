using System.Net;

namespace Valmebex.Communications.FTP.Commands
{
    /// <summary>
    /// Represents the AUTH command
    /// The command is used to negotiate protocol type of the FTP client and server
    /// </summary>
    internal sealed class AUTH : FtpCommand
    {
        /// <summary>
        /// Defaults to TLS, but the constructor always overwrites it through the setter so the
        /// parameter text stays in step.
        /// </summary>
        private SecurityProtocolType authorisation = SecurityProtocolType.Tls;

        /// <summary>
        /// Initializes a new instance of the <see cref="AUTH"/> class 
        /// </summary>
        public AUTH(SecurityProtocolType type) : base("AUTH", FtpCodes.AuthSuccessful)
        {
            Authorisation = type;
        }

        public SecurityProtocolType Authorisation
        {
            get { return authorisation; }
            private set
            {
                authorisation = value;
                // Any value other than Tls, including Ssl3 or combined flags, is sent as "SSL".
                m_Parameters = authorisation == SecurityProtocolType.Tls ? "TLS" : "SSL";
            }
        }
    }
}
