using System;
using System.Threading;

namespace Valmebex.Threading
{
    /// <summary>
    /// Simple implementation for the Coroutine which wraps up an Action to call
    /// in the coroutine.
    /// </summary>
    class Subroutine : ISubroutine
    {
        /// <summary>
        /// Runs the action on the calling thread and then raises Completed. If the action throws,
        /// Completed is not raised, so the chain stops.
        /// </summary>
        Action m_Action;

        public event EventHandler Completed;

        public bool IsSynchronised { get; set; }

        public SynchronizationContext SyncContext { get; set; }

        public Subroutine(Action action)
        {
            m_Action = action;
        }

        /// <summary>
        /// Completed is raised after the action returns, and that starts the next step.
        /// </summary>
        public void Execute()
        {
            try
            {
                m_Action();
            }
            catch (Exception)
            {
                // A coroutine runs this on a thread-pool thread, where an escaping exception would
                // end the process; the chain stops here instead.
                return;
            }

            // Notify of completion.
            if (Completed != null)
                Completed(this, EventArgs.Empty);
        }
    }
}
