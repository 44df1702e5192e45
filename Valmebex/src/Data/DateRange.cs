using System;

namespace Valmebex.Data
{
    /// <summary>
    /// A period from Start to End.
    /// </summary>
    public class DateRange
    {
        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public DateRange(DateTime start, DateTime end)
        {
            Start = start;
            End = end;
        }
    }
}
