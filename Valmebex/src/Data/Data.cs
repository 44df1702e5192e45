/*
 * Holds one reading: a nullable value, its timestamp, an interval, and the ID of the logging
 * function that added it.
 */
using System;

namespace Valmebex.Data
{
    public class Data
    {
        public double? Value { get; set; }
        public DateTime Timestamp { get; set; }
        private long m_ParentID;
        public long ParentID
        {
            get
            {
                return m_ParentID;
            }
            set
            {
                m_ParentID = value;
            }
        }
        public long interval { get; set; }
    }
}
