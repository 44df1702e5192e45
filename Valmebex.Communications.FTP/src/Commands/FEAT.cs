using System;
using System.Collections.Generic;

namespace Valmebex.Communications.FTP.Commands
{
    /// <summary>
    /// Represents the FEAT command
    /// The command is used to list extension capabilities supported of FTP server
    /// </summary>
    internal sealed class FEAT : FtpCommand
    {
        /// <summary>
        /// Creates a new instance of <see cref="FEAT"/> class
        /// </summary>
        public FEAT() : base("FEAT", FtpCodes.SystemStatus)
        {
            // Starts empty so callers can read Features before any reply arrives.
            Features = new List<string>();
        }

        /// <summary>
        /// Returns a list of features supported
        /// </summary>
        public List<string> Features { get; private set; }

        /// <summary>
        /// Parses response of FTP server
        /// </summary>
        /// <param name="reply">Data returned from command</param>
        protected override void OnParse(FtpReply reply)
        {
            Features.Clear();
            // Splits on CRLF and drops blank lines, so a multi-line reply becomes one entry per
            // line.
            Features.AddRange(reply.Message.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries));

            //Drop the first and last lines of the response

            if (Features.Count > 2)
            {
                // Removes the opening and closing status lines, leaving only the feature lines;
                // with two or fewer lines nothing is removed.
                Features.RemoveAt(0);
                Features.RemoveAt(Features.Count - 1);
            }

            base.OnParse(reply);
        }
    }
}
