/*
 * Exposes a registration flag and an integer signal value.
 */
namespace Xap.Foundation
{
    public interface ISignalResult
    {
        bool IsRegistered { get; }

        int SignalValue { get; }
    }
}
