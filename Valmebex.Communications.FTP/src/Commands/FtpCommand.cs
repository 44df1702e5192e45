using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Valmebex.Communications.FTP.Commands
{
    /// <summary>
    /// Base class for any command which can be sent from FTP client to FTP server
    /// </summary>
    public abstract class FtpCommand
    {
        public string CommandPrefix { get { return m_CommandPrefix; } }

        /// <summary>
        /// Returns the FTP server response to this command
        /// </summary>
        public FtpReply ActualResponse { get { return m_ActualResponse; } }

        /// <summary>
        /// Get the list of valid responses from server
        /// </summary>
        public IEnumerable<FtpCodes> ExpectedCodes { get { return m_ExpectedResponses.Select(r => r.Code); } }

        protected string m_CommandPrefix = string.Empty;
        protected List<FtpReply> m_ExpectedResponses = new List<FtpReply>();
        protected System.Exception m_lastException;
        /// <summary>
        /// Starts as an empty reply so ActualResponse is never null before parsing.
        /// </summary>
        protected FtpReply m_ActualResponse = new FtpReply();

        /// <summary>
        /// Command parameter(s)
        /// </summary>
        /// <remarks>
        /// In case the command has more than one parameter, they should be separated by one single character which should be most above ASCII(127) character (e.g. ASCII(128)
        /// </remarks>
        protected string m_Parameters = string.Empty;

        /// <summary>
        /// Constructs a new instance of the FtpCommand class
        /// </summary>
        /// <param name="strCommandPrefix">Command prefix in form of e.g. "USER"</param>
        /// <param name="ftpCodes">FTP codes which indicate success of command</param>
        protected FtpCommand(string strCommandPrefix, params FtpCodes[] ftpCodes)
        {
            // Each success code is wrapped as a reply with empty text so it can be matched by code
            // alone.
            m_CommandPrefix = strCommandPrefix;

            foreach (FtpCodes code in ftpCodes)
            {
                m_ExpectedResponses.Add(new FtpReply(code, string.Empty));
            }
        }

        public System.Exception GetLastException()
        {
            return m_lastException;
        }

        /// <summary>
        /// Returns command as string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return OnToString();
        }

        /// <summary>
        /// Parses a reply from FTP server
        /// </summary>
        /// <param name="reply">Data sent from FTP server</param>
        /// <returns>True if parsing was successful, otherwise false</returns>
        public bool Parse(FtpReply reply)
        {
            bool startsWithError = false;
            // OnParse runs only when the reply code is among the expected codes, so ActualResponse
            // keeps its old value on failure.
            if ((startsWithError = OnStartsWithError(reply)) == false)
            {
                OnParse(reply);
            }
            return !startsWithError;
        }

        /// <summary>
        /// Parses a reply from FTP server
        /// </summary>
        /// <param name="reply">Data sent from FTP server</param>
        protected virtual void OnParse(FtpReply reply)
        {
            m_ActualResponse = reply;
        }

        /// <summary>
        /// Indicates whether the response from server is an error
        /// </summary>
        /// <param name="reply">The data from FTP server</param>
        /// <returns>True if reply is an error, otherwise false</returns>
        protected virtual bool OnStartsWithError(FtpReply reply)
        {
            bool startsWithError = false;

            // Matching is on the code only; the reply text is ignored.
            if (m_ExpectedResponses.Exists(searchReply => searchReply.Code == reply.Code) == false)
            {
                // An unexpected code is kept as the last exception, not thrown.
                m_lastException = new CommandFailedException(reply);
                startsWithError = true;
            }
            else
            {
                // Clears an earlier failure so GetLastException reflects only this reply.
                m_lastException = null;
            }

            return startsWithError;
        }

        /// <summary>
        /// Returns the command as string
        /// </summary>
        /// <returns></returns>
        protected virtual string OnToString()
        {
            StringBuilder sb = new StringBuilder(CommandPrefix);

            if (!string.IsNullOrEmpty(m_Parameters))
            {
                sb.Append(string.Format(" {0}", m_Parameters));
            }

            return sb.ToString();
        }
    }
}
