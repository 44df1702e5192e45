/*
 * Maps TimeInterval enum values to TimeSpan through a TimeIntervalDetails attribute on each enum
 * field, and renders those spans as readable text. The extension method and TimeIntervalType both
 * use the static ToTimeSpan lookup. ToString then turns the span into localized hour, minute,
 * second and millisecond parts joined by commas.
 */
using System;
using System.Linq;
using System.Text;
using Valmebex.Utilities;

namespace Xap.Foundation
{
    public static class TimeIntervalExtension
    {
        public static TimeSpan ToTimeSpan(this TimeInterval value)
        {
            return TimeIntervalType.ToTimeSpan(value);
        }
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    sealed class TimeIntervalDetails : Attribute
    {
        public TimeSpan TimeSpan { get; private set; }

        /// <summary>
        /// The attribute text is parsed with TimeSpan.Parse when the attribute is read, so a
        /// malformed string throws at that point.
        /// </summary>
        public TimeIntervalDetails(string timespanFormat)
        {
            TimeSpan = TimeSpan.Parse(timespanFormat);
        }
    }

    public class TimeIntervalType
    {
        public TimeInterval Value { get; private set; }

        public TimeIntervalType(TimeInterval value)
        {
            Value = value;
        }

        public static TimeSpan ToTimeSpan(TimeInterval value)
        {
            var attr = AttributeHelper.GetEnumValueAttribute<TimeIntervalDetails>(value);
            // An enum value without the attribute maps to TimeSpan.Zero, which ToString reports as
            // off.
            if (attr != null)
                return attr.TimeSpan;

            return TimeSpan.Zero;
        }

        public override string ToString()
        {
            StringBuilder result = new StringBuilder();

            TimeSpan ts = ToTimeSpan(Value);

            if (ts == TimeSpan.Zero)
                return Xap.Properties.Resources.String_Enum_TimeInterval_OFF;

            // This is checked by enum value before the component breakdown, so this interval
            // always gets the daily text.
            if (Value == TimeInterval.TWENTYFOUR_HOUR)
                return Xap.Properties.Resources.String_Enum_TimeInterval_Daily;

            // Each part uses the singular resource when its count is 1 and the plural otherwise.
            // For example, 1 hour 30 minutes gives the single-hour text, then ", ", then the
            // plural-minutes text with 30.
            if (ts.Hours > 0)
            {
                // The separator is added only once the builder already holds text, so the first
                // part gets no leading comma.
                if (result.Length > 0)
                    result.Append(", ");

                result.Append(String.Format(ts.Hours == 1 ? Xap.Properties.Resources.String_Enum_TimeInterval_XHour : Xap.Properties.Resources.String_Enum_TimeInterval_XHours,ts.Hours));
            }

            if (ts.Minutes > 0)
            {
                if (result.Length > 0)
                    result.Append(", ");

                result.Append(String.Format(ts.Minutes == 1 ? Xap.Properties.Resources.String_Enum_TimeInterval_XMinute : Xap.Properties.Resources.String_Enum_TimeInterval_XMinutes,ts.Minutes));
            }

            if (ts.Seconds > 0)
            {
                if (result.Length > 0)
                    result.Append(", ");

                result.Append(String.Format(ts.Seconds == 1 ? Xap.Properties.Resources.String_Enum_TimeInterval_XSecond : Xap.Properties.Resources.String_Enum_TimeInterval_XSeconds,ts.Seconds));
            }

            if(ts.Milliseconds > 0)
            {
                if (result.Length > 0)
                    result.Append(", ");

                result.Append(String.Format(ts.Milliseconds == 1 ? Xap.Properties.Resources.String_Enum_TimeInterval_XMillisecond : Xap.Properties.Resources.String_Enum_TimeInterval_XMilliseconds,ts.Milliseconds));
            }

            return result.ToString().Trim();
        }
    }
}
