using System;
using Xap.Foundation.Commands.Fields;

//The "Usage" paragraphs in the comments in this file reflect how commands should be used as of the date
//indicated by the main XAP version number for this Xap firmware file, so if you want to change usages in any of them,
//please check the most recent main XAP version in Changelog.txt and verify that it has not changed.
//If it has then please consider whether to alter the appropriate "Vn.n.nn->" comment to reflect the new date.

namespace Xap.Foundation.Commands
{
    //V3.23.05->G,T     Time and Date         DT#d(Date)(Time)(WD)        10/09/2012 15:07:34 4
    public class DateAndTime : XapCommand
    {
        public FieldDateTime LoggerDate   { get { return Fields[0] as FieldDateTime; } set { Fields[0] = value; } }
        public FieldDateTime LoggerTime   { get { return Fields[1] as FieldDateTime; } set { Fields[1] = value; } }

        /// <summary>
        /// Reads the date field only, so the weekday follows LoggerDate and never LoggerTime.
        /// </summary>
        public DayOfWeek Day { get { return ((FieldDateTime)this.Fields[0]).Value.DayOfWeek; } }

        /// <summary>
        /// Builds the "DT" command with "#" and "d" passed to the base, holding a date field then a
        /// time field in that order.
        /// </summary>
        public DateAndTime() : base("DT", "#", "d")
        {
            Fields.Add(new FieldDateTime(FieldDateTime.DisplayType.Date));
            Fields.Add(new FieldDateTime(FieldDateTime.DisplayType.LongTime));
        }

        /// <summary>
        /// When set, ToString sends the current clock instead of the stored values, which are left
        /// as they were.
        /// </summary>
        public bool AlwaysNow { get; set; }

        public override string ToString(CommandFormat format)
        {
            DateTime originalTime = default(DateTime);
            DateTime originalDate = default(DateTime);

            // Stored values are saved first so that formatting with the current clock leaves the
            // edited fields as they were.
            if (AlwaysNow)
            {
                originalTime = LoggerTime.Value;
                originalDate = LoggerDate.Value;

                LoggerTime.Value = DateTime.Now;
                LoggerDate.Value = DateTime.Now;
            }

            // Both fields carry the same DateTime.Now reading; each shows only its own part, date
            // or long time.
            var str = base.ToString(format);

            // Restores the stored values after formatting; an exception from base.ToString would
            // skip this and leave the current clock in the fields.
            if (AlwaysNow)
            {
                LoggerTime.Value = originalTime;
                LoggerDate.Value = originalDate;
            }

            return str;
        }
    }
}
