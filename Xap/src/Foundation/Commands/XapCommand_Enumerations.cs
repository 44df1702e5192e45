/*
 * Enums for command output format, profile kinds and a signal status held as characters.
 */
namespace Xap.Foundation.Commands
{
    public enum CommandFormat
    {
        ForceAll,
        Normal,
        ChangesOnly,
        Query
    }

    public enum ProfileType
    {
        AlarmProfile,
        HighEnvelopeProfile,
        LowEnvelopeProfile
    }

    public enum SignalStatus
    {
        /// <summary>
        /// Each value is its letter's character code, so casting 'R' to SignalStatus gives Running.
        /// </summary>
        Waiting = 'W',
        Running = 'R',
        Finished = 'F',
        Aborted = 'A',
        NoService = 'N',
        Error = 'E',
        ModemFailedToRegister = 'M',
    }
}
