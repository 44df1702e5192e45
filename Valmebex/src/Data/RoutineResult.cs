using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Valmebex.Data
{
    /// <summary>
    /// Collects per-item messages keyed by element id, alongside an overall success flag that is
    /// never derived from the messages.
    /// </summary>
    public class RoutineResult
    {
        /// <summary>
        /// Result
        /// </summary>
        public bool Success { get; set; }
        /// <summary>
        /// Messages from the result. Key is the id of element associated with a message
        /// </summary>
        public Dictionary<string, StringBuilder> Messages { get; set; }


        public RoutineResult()
        {
            Messages = new Dictionary<string, StringBuilder>();
        }

        /// <summary>
        /// Repeated messages for the same id are appended to one builder, one line each. A null id
        /// throws, because it is a dictionary key.
        /// </summary>
        public void AddMessage(string id, string message)
        {
            if (Messages.ContainsKey(id))
                Messages[id].AppendLine(message);
            else
                Messages.Add(id, new StringBuilder(message + Environment.NewLine));
        }

        public bool HasMessages { get { return Messages.Any(); } }

    }
}
