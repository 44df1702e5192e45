/*
 * Maps dynamic range choices to fixed time spans. DView is a titled view over a data period that
 * holds its range type, an optional custom date range and the logging functions it includes, and
 * its constructor turns ResolveDateRange on by default. When a run-time flag is set,
 * ConvertLoggingFunctions rewrites the pressure readings of the included functions into kilograms
 * per square centimetre and records that unit on each function.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Valmebex.Data;

namespace Valmebex.Data
{
    public static class DynamicRangeEnumExtensions
    {
        /// <summary>
        /// Weeks are 7 days and LastMonth is a flat 30 days, so it always reaches back 720 hours
        /// whatever the calendar month. Any range value without a case here throws
        /// InvalidOperationException.
        /// </summary>
        public static TimeSpan ToTimespan(this DynamicRangeEnum rangeEnum)
        {
            switch (rangeEnum)
            {
                case DynamicRangeEnum.LastHour:
                    return new TimeSpan(1,0,0);
                case DynamicRangeEnum.Last24Hours:
                    return new TimeSpan(24,0,0);
                case DynamicRangeEnum.Last3Days:
                    return new TimeSpan(3, 0, 0, 0);
                case DynamicRangeEnum.LastWeek:
                    return new TimeSpan(7, 0, 0, 0);
                case DynamicRangeEnum.Last2Weeks:
                    return new TimeSpan(14, 0, 0, 0);
                case DynamicRangeEnum.LastMonth:
                    return new TimeSpan(30, 0, 0, 0);
                default:
                    throw new InvalidOperationException("Cannot calculate timespan for this dynamic range. " + rangeEnum);
            }

        }
    }

    public class DView
    {
        public long ID { get; set; }
        public string Title { get; set; }
        public DateTime Timestamp { get; set; }
        public DateTime DataStart { get; set; }
        public DateTime DataEnd { get; set; }
        public DynamicRangeEnum ViewType { get; set; }
        public bool ResolveDateRange { get; set; }
        public DateRange CustomDateRange { get; set; }
        public List<LoggingFunction> IncludedLoggingFunctions { get; set; }


        public DView()
        {
            ResolveDateRange = true;
        }


        public void ConvertLoggingFunctions()
        {
            // Conversion runs only when the lower-cased command line contains "-all" anywhere in
            // its text, or when the environment variable is exactly "-all". Otherwise every
            // reading keeps its own units.
            if (System.Environment.CommandLine.ToLowerInvariant().Contains("-all") || System.Environment.GetEnvironmentVariable("taiwan") == "-all")
            {
                if (this.IncludedLoggingFunctions != null)
                {
                    foreach (var f in this.IncludedLoggingFunctions)
                    {
                        // Only pressure functions are touched. Null readings are left as they are
                        // and do not stop the unit change.
                        if (f.DataTypeIndex == DataTypeEnum.Pressure)
                        {
                            for (int i=0;i<f.DataList.Count;i++)
                            {
                                double? value = f.DataList[i].Value;
                                if (value != null)
                                {
                                    double originalDouble = (double)value;
                                    // Values are converted in place, and UnitsIndex is
                                    // updated to the new unit once the list is done.
                                    double convertedValue = Unit.ConvertUnits(originalDouble, f.UnitsIndex, UnitsEnum.KilogramsPerCentimetreSquared);
                                    f.DataList[i].Value = convertedValue;
                                }
                            }
                            f.UnitsIndex = UnitsEnum.KilogramsPerCentimetreSquared;
                        }
                    }
                }
            }
        }
    }
}
