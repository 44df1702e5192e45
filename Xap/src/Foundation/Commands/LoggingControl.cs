/*
 * LOG command holding a logging window as separate start date, start time, end date and end time
 * fields, plus a minimum byte count before purge. Each property reads and writes its field by
 * index and casts it to the expected field type.
 */
using System;
using Xap.Foundation.Commands.Fields;

namespace Xap.Foundation.Commands
{
    public class LoggingControl : XapCommand
    {
        /// <summary>
        /// Static and not readonly, so it is shared by every instance and any code can reassign it.
        /// </summary>
        public static DateTime MaxDate = new DateTime(2099, 12, 31, 12, 59, 0);

        public DateTime LoggingStartDate { 
            get { return (Fields[0] as FieldDateTime).Value; }
            set { (Fields[0] as FieldDateTime).Value = value; }
        }
        public DateTime LoggingStartTime
        {
            get { return (Fields[1] as FieldDateTime).Value; }
            set { (Fields[1] as FieldDateTime).Value = value; }
        }
        public DateTime LoggingEndDate { 
            get { return (Fields[2] as FieldDateTime).Value; }
            set { (Fields[2] as FieldDateTime).Value = value; }
        }
        public DateTime LoggingEndTime
        {
            get { return (Fields[3] as FieldDateTime).Value; }
            set { (Fields[3] as FieldDateTime).Value = value; }
        }
        public int MinBytesBeforePurge {
            get { return (Fields[4] as FieldInt32).Value; } 
            set { (Fields[4] as FieldInt32).Value = value; }
        }

        /// <summary>
        /// The order of the Fields.Add calls fixes the indices the properties use: 0 and 2 use a
        /// Date display, 1 and 3 ShortTime, and 4 is the purge count.
        /// </summary>
        public LoggingControl()
            : base("LOG", "#", "d")
        {
            Fields.Add(new FieldDateTime(FieldDateTime.DisplayType.Date));
            Fields.Add(new FieldDateTime(FieldDateTime.DisplayType.ShortTime));
            Fields.Add(new FieldDateTime(FieldDateTime.DisplayType.Date));
            Fields.Add(new FieldDateTime(FieldDateTime.DisplayType.ShortTime));
            Fields.Add(new FieldInt32());
        }
    }
}
