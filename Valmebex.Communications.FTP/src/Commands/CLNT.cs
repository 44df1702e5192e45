namespace Valmebex.Communications.FTP.Commands
{
    /// <summary>
    /// Encapsulates the CLNT command
    /// The command is used to send client information to the FTP server 
    /// </summary>
    internal sealed class CLNT : FtpCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CLNT"/> class
        /// </summary>
        public CLNT(string parameters) : base("CLNT", FtpCodes.CommandOK)
        {
            // A null or empty string sends the bare "CLNT" prefix, since OnToString skips empty
            // parameters.
            m_Parameters = parameters;
        }
    }
}
