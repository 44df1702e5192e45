/*
 * Formats each entry as one line (local time to the millisecond, level, tag and text), writes it
 * to Trace, then hands it to the single shared LogOutputProvider. The provider keeps a bounded
 * queue of recent lines under a lock and raises MessagePosted for each one; GetLogHistory copies
 * the tail of that queue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Valmebex.Utilities
{
    /// <summary>
    /// The application log. Every entry goes to the trace listeners and to OutputProvider, which
    /// posts it and keeps the latest entries for "Show log".
    /// </summary>
    public static class Log
    {
        private static readonly LogOutputProvider m_OutputProvider = new LogOutputProvider();

        public static LogOutputProvider OutputProvider
        {
            get { return m_OutputProvider; }
        }

        public static void Message(string tag, string message)
        {
            Write("INFO", tag, message);
        }

        public static void Warning(string tag, string message)
        {
            Write("WARN", tag, message);
        }

        public static void Error(string tag, string message)
        {
            Write("ERROR", tag, message);
        }

        public static void Error(string tag, Exception ex)
        {
            // A null exception leaves the text after the tag empty.
            Write("ERROR", tag, ex == null ? null : ex.ToString());
        }

        public static void Error(string tag, string message, Exception ex)
        {
            // The exception's ToString (type, message and stack) follows the message on the next
            // line.
            Write("ERROR", tag, ex == null ? message : message + Environment.NewLine + ex);
        }

        private static void Write(string level, string tag, string message)
        {
            var line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}: {3}", DateTime.Now, level, tag, message);
            Trace.WriteLine(line);
            m_OutputProvider.Post(line);
        }
    }

    /// <summary>
    /// Posts the log's entries and keeps the last MaxHistory of them.
    /// </summary>
    public class LogOutputProvider : IMessageOutputProvider
    {
        private const int MaxHistory = 1000;

        private readonly Queue<string> m_History = new Queue<string>();

        public event EventHandler<MessageOutputEventArgs> MessagePosted;

        public bool CanProvideHistory
        {
            get { return true; }
        }

        /// <summary>
        /// The last count entries, oldest first.
        /// </summary>
        public IEnumerable<string> GetLogHistory(int count)
        {
            lock (m_History)
            {
                // With 1000 lines held and count 50, it skips 950 and returns the last 50; a count
                // above the number held skips none. ToList copies the lines inside the lock, so
                // the caller's enumeration never reads the queue afterwards.
                return m_History.Skip(Math.Max(0, m_History.Count - count)).ToList();
            }
        }

        internal void Post(string line)
        {
            lock (m_History)
            {
                m_History.Enqueue(line);
                // Caps the queue at MaxHistory; the 1001st line pushes out the oldest.
                while (m_History.Count > MaxHistory)
                    m_History.Dequeue();
            }

            // Subscribers run after the lock is released, on the thread that wrote the entry.
            var handler = MessagePosted;
            if (handler != null)
                handler(this, new MessageOutputEventArgs { Message = line, PreferredDateFormat = "yyyy-MM-dd HH:mm:ss.fff" });
        }
    }
}
