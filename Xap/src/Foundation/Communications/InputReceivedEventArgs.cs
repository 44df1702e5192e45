using System;

namespace Xap.Foundation.Communications
{
    /// <summary>
    /// Text that passed over the logger's terminal, with its kind.
    /// </summary>
    public class InputReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// The text as received (or sent, for an echo).
        /// </summary>
        public string Data { get; private set; }

        /// <summary>
        /// What the text is: data, prompt, response or echo.
        /// </summary>
        public OutputType OutputType { get; private set; }

        public InputReceivedEventArgs(string data, OutputType outputType)
        {
            Data = data;
            OutputType = outputType;
        }
    }
}
