using System;

namespace Valmebex.Utilities
{
    /// <summary>
    /// Something that posts text messages, such as the application log or a device's output.
    /// </summary>
    public interface IMessageOutputProvider
    {
        event EventHandler<MessageOutputEventArgs> MessagePosted;
    }

    /// <summary>
    /// One posted message and the date format its poster prefers for showing its time.
    /// </summary>
    public class MessageOutputEventArgs : EventArgs
    {
        public string Message { get; set; }

        public string PreferredDateFormat { get; set; }
    }
}
