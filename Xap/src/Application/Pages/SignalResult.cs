namespace Xap.Application.Pages
{
    using Xap.Foundation;

    /// <summary>
    /// One reading of a signal test: whether the logger was registered and the signal value.
    /// </summary>
    public class SignalResult : ISignalResult
    {
        public bool IsRegistered { get; private set; }

        public int SignalValue { get; private set; }

        public SignalResult(bool isRegistered, int signalValue)
        {
            this.IsRegistered = isRegistered;
            this.SignalValue = signalValue;
        }
    }
}
