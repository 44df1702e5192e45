using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Valmebex.Threading
{
    /// <summary>
    /// A simple coroutine implementation. 
    /// Alows you to pass a list of ISubroutine objects to execute in order and 
    /// syncronise on the context.
    /// Ensures that only one thread is running at a time (unless you tell it not to sync on the context) 
    /// and that the order of execution occurs in the given order.
    /// </summary>
    public class Coroutine
    {        
        /// <summary>
        /// Start the coroutine with the default thread context. e.g syncronise to the application thread.
        /// </summary>
        public static void Start(IEnumerator<ISubroutine> subroutines)
        {
            // SynchronizationContext.Current may be null, for example on a thread-pool thread, and
            // in that case steps advance without marshalling.
            Start(subroutines, SynchronizationContext.Current);
        }

        /// <summary>
        /// Start the coroutine with a given thread synchronisation context.
        /// </summary>
        public static void Start(IEnumerator<ISubroutine> subroutines, SynchronizationContext context)
        {
            new CoroutineWorker(subroutines, context).Enumerate();
        }

        /// <summary>
        /// Helper method to get an ISubroutine object using the given action.
        /// </summary>
        /// <param name="synchronise">Syncronise on the current context.</param>
        public static ISubroutine Get(Action action, bool synchronise = true)
        {
            var result = Get(action, null) as Subroutine;

            result.IsSynchronised = synchronise;

            return result;
        }

        /// <summary>
        /// Helper method to get an ISubroutine object using the given action and synchronisation context.
        /// </summary>
        /// <param name="syncContext">Syncronise on the given context.</param>
        public static ISubroutine Get(Action action, SynchronizationContext syncContext)
        {
            return new Subroutine(action)
            {
                IsSynchronised = syncContext != null,
                SyncContext = syncContext
            };
        }
    }

    

    /// <summary>
    /// Drives the enumerator one step at a time. Each step queues its own Execute on the thread
    /// pool, and the next MoveNext waits for that step's Completed event.
    /// </summary>
    internal class CoroutineWorker
    {
        private IEnumerator<ISubroutine> m_Enumerator;
        private SynchronizationContext m_DefaultSyncContext;

        public CoroutineWorker(IEnumerator<ISubroutine> enumerator) :
            this(enumerator, SynchronizationContext.Current)
        {
            m_Enumerator = enumerator;
        }

        public CoroutineWorker(IEnumerator<ISubroutine> enumerator, SynchronizationContext defaultContext)
        {
            m_Enumerator = enumerator;
            m_DefaultSyncContext = defaultContext;
        }

        public void Enumerate()
        {
            ExecuteNext(null, EventArgs.Empty);
        }

        /// <summary>
        /// The first call has a null sender and always uses the default context. Later calls take
        /// the context and sync flag from the step that just finished.
        /// </summary>
        private void ExecuteNext(object sender, EventArgs args)
        {
            var syncContext = m_DefaultSyncContext;
            var synchronise = true;

            // Unregister feedback from prior operation and check whether we are demanding a custom context.
            if (sender is ISubroutine)
            {
                var routine = sender as Subroutine;
                routine.Completed -= ExecuteNext;                
                
                if(routine.SyncContext != null)
                    syncContext = routine.SyncContext;

                synchronise = routine.IsSynchronised;
            }

            // If there is another prospective co-routine.
            bool hasNext = false;

            var syncCallback =
                new SendOrPostCallback((p) => { hasNext = m_Enumerator.MoveNext(); });

            // MoveNext goes through Send when a context is present and synchronisation is
            // requested; otherwise it runs on the current thread.
            if (synchronise && syncContext != null)
                syncContext.Send(syncCallback, null);
            else
                syncCallback.Invoke(null);
                   
            if (hasNext)
            {
                // Set the delegate to handle the callback for the next coroutine, so we can chain procedural method calls.
                m_Enumerator.Current.Completed += ExecuteNext;

                // Execute runs on a pool thread, so the action itself is never marshalled to the
                // context.
                ThreadPool.QueueUserWorkItem(p => m_Enumerator.Current.Execute());
            }
        }
    }

}
