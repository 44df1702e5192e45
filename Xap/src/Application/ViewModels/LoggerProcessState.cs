/*
 * Idle, busy, failed and success states of a logger process.
 */
namespace Xap.Application.ViewModels
{
    public enum LoggerProcessState
    {
        Idle,
        Busy,
        Failed,
        Success
    }
}
