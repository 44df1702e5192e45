/*
 * Shell window contract exposing its synchronization context and a close method.
 */
using System.Threading;

namespace Xap.Application
{
    public interface IShellView
    {
        SynchronizationContext Context { get; }

        void Close();
    }
}
