/*
 * Wraps any raw command line as a data command; the whole string is the prefix and the parameters
 * stay empty, so ToString sends it unchanged.
 */
namespace Valmebex.Communications.FTP.Commands
{
    /// <summary>
    /// Encapsulates the Custom command
    /// </summary>
    internal sealed class Custom : FtpDataCommand
    {
        public Custom(string strCommand, FtpDataType dataDirection, params FtpCodes[] codesExpectedResults) : base(strCommand, dataDirection, codesExpectedResults)
        {
        }

        /// <summary>
        /// Used for commands with no data transfer. A reply code outside the given codes makes
        /// Parse return false.
        /// </summary>
        public Custom(string strCommand, params FtpCodes[] codesExpectedResults) : base(strCommand,
            FtpDataType.None, codesExpectedResults)
        {
        }
    }
}
