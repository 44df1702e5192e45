using System;
using System.Collections.Generic;
using System.Threading;

namespace DalleRex.CommonData
{
    /// <summary>
    /// A thread-safe, non-persistent, non-durable, in-memory messaging tool that will facilitate communications between threads that need to talk to each other, but don't know each other  
    /// http://www.codeproject.com/KB/threads/thread_messages1.aspx
    /// </summary>
    public class ThreadMessageQueue<T>
    {
        /// <summary>
        /// In-memory queue that drops duplicates and lets a reader wait for a message. Null is used
        /// to mean "nothing available", so T should be a reference type.
        /// </summary>
        public ThreadMessageQueue()
        {
            m_Queue = new Queue<T>();
        }

        ~ThreadMessageQueue()
        {
            Dispose();
        }

        public string Name
        {
            set
            {
                m_Name = value;
            }
        }

        public override string ToString()
        {
            return this.GetType().Name + "{ " + m_Name + " }";
        }

        /// <summary>
        /// Marks the queue disposed and wakes one waiting reader so its loop can exit. Every later
        /// Put, Get and Peek then does nothing or returns default.
        /// </summary>
        public void Dispose()
        {
            m_bDisposed = true;
            m_AutoResetEvent.Set();
        }

        /// <summary>
        /// Current Count
        /// </summary>
        public int Count
        {
            get
            {
                // Read without taking the lock, so the value may already be out of date by the
                // time it is used.
                return m_Queue.Count;
            }
        }

        /// <summary>
        /// Drops every queued message.
        /// </summary>
        public void Clear()
        {
            System.Threading.Monitor.Enter(m_Queue);
            m_Queue.Clear();
            System.Threading.Monitor.Exit(m_Queue);
        }

        /// <summary>
        /// Put a message into the queue
        /// </summary>
        public void Put(T message)
        {
            // A message equal to one already queued is dropped. Each Put scans the whole queue
            // under the lock, so it costs time in proportion to the queue length. A null message
            // throws on Equals.
            if (m_bDisposed) return;
            
            System.Threading.Monitor.Enter(m_Queue);
            try
            {
                foreach (T item in m_Queue)
                {
                    if (item.Equals(message))
                    {
                        return;
                    }
                }
                m_Queue.Enqueue(message);
            }
            finally
            {
                System.Threading.Monitor.Exit(m_Queue);
            }
            
            // The event is set after the lock is released, so a waiting reader wakes only once the
            // item can be dequeued.
            m_AutoResetEvent.Set();
        }

        /// <summary>
        /// Get a message from the queue.  This is thread-safe and threads will block (wait) up to 100 milliseconds if there is no data
        /// </summary>
        /// <param name="bBlock">True if we would like to block until something is put in the list.  If we block, we don't return
        /// until we actually do get a message.</param>
        /// <returns>Null if there are no messages or if the queue is disposed</returns>
        public T Get(bool bBlock)
        {
            T ret = default(T);

            if (m_bDisposed) return ret;

            // When blocking, the loop polls every 100 ms until it gets a message or the queue is
            // disposed. When not blocking, it makes one attempt with a zero wait.
            do
            {
                System.Threading.Monitor.Enter(m_Queue);
                if (m_Queue.Count > 0)
                {
                    ret = m_Queue.Dequeue();
                }
                System.Threading.Monitor.Exit(m_Queue);

                //If we didn't find something, wait until we do get something
                if (ret == null) m_AutoResetEvent.WaitOne((bBlock) ? 100 : 0, false);
            }
            while (bBlock && ret == null && !m_bDisposed);

            return ret;
        }

        /// <summary>
        /// Get a message from the queue without removing it.  This is thread-safe and threads will block (wait) up to 100 milliseconds if there is no data
        /// </summary>
        /// <param name="bBlock">True if we would like to block until something is put in the list.  If we block, we don't return
        /// until we actually do get a message.</param>
        /// <returns>Null if there are no messages or if the queue is disposed</returns>
        public T Peek(bool bBlock)
        {
            T ret = default(T);

            if (m_bDisposed) return ret;

            // Peek does not consume the auto-reset signal's message, so the first waiter to wake
            // may find nothing left and wait again.
            do
            {
                System.Threading.Monitor.Enter(m_Queue);
                if (m_Queue.Count > 0)
                {
                    ret = m_Queue.Peek();
                }
                System.Threading.Monitor.Exit(m_Queue);

                //If we didn't find something, wait until we do get something
                if (ret == null) m_AutoResetEvent.WaitOne((bBlock) ? 100 : 0, false);
            }
            while (bBlock && ret == null && !m_bDisposed);

            return ret;
        }

        private Queue<T> m_Queue;
        private AutoResetEvent m_AutoResetEvent = new AutoResetEvent(false);
        private bool m_bDisposed = false;
        private string m_Name;

    }
}
