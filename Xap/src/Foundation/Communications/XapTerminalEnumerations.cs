using System;
namespace Xap.Foundation.Communications
{
    /// <summary>
    /// Defines the flags used to categorize serial output messages.
    /// </summary>
    [Flags]
    public enum OutputType
    {
        /// <summary>
        /// Data from the logger (and actually anything not following the rules below)
        /// </summary>
        Data = 0x00000001,
        /// <summary>
        /// End of line ends with the "Um>" prompt (beware the 15 byte limit from the firmware)
        /// </summary>
        Prompt = 0x00000002,
        /// <summary>
        /// End of line that starts with "Um> " ".
        /// </summary>
        Response = 0x00000004,
        /// <summary>
        /// Some line that we sent. Actually this one cannot be reliably detected, and must be flagged by the application
        /// that sent the command.
        /// </summary>
        Echo = 0x00000008
    }

    /// <summary>
    /// The connection status of the port has changed.
    /// </summary>
    public enum ConnectionAction
    {
        /// <summary>
        /// Connection was established.
        /// </summary>
        Connected,
        /// <summary>
        /// Connection was lost.
        /// </summary>
        Disconnected
    }
}
