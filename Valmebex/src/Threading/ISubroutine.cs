using System;

namespace Valmebex.Threading
{
    /// <summary>
    /// One step of a Coroutine: Execute runs it and Completed tells the coroutine to go on.
    /// </summary>
    public interface ISubroutine
    {
        event EventHandler Completed;

        void Execute();
    }
}
