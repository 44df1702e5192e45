using System;
using Valmebex.Data;
using System.Linq;
using Valmebex.Utilities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xap.Foundation
{
    /// <summary>
    /// Builds logged data functions from a downloaded data file and stores them against a site,
    /// reusing an existing function per data type, readings type and channel.
    /// </summary>
    public class LoggedDataFileHandler
    {
        private const string TAG = "Logged data file handler";

        /// <summary>
        /// Takes the contents of a data file and converts it into a collection of logged data functions
        /// </summary>
        /// <param name="site">Site to associve data with</param>
        /// <param name="dataFile">Data file to process</param>
        /// <returns>A collection of sensor readings in the form of logged data functions</returns>
        public static List<LoggingFunction> ProcessFile(Site site, DeltaFile dataFile, IDBAdapter database)
        {
            if (site == null)
            {
                throw new ArgumentNullException("site");
            }
            if (dataFile == null)
            {
                throw new ArgumentNullException("dataFile");
            }
            if (database == null)
            {
                // The parameter reported here is "context" even though the argument is named
                // database.
                throw new ArgumentNullException("context");
            }


            //Load all logged functions for the site so we know whether we need to create a new one
            database.GetLoggingFunctions(site);
            List<LoggingFunction> processedData = new List<LoggingFunction>();

            foreach (var currentBlock in dataFile.DataBlocks)
            {
                //The block is invalid if there are no values
                if (currentBlock.Values.Count == 0)
                {
                    // Blocks with no values are skipped, so they create no logging function and no
                    // footer totals are read from them.
                    continue;
                }

                // The interval is passed but not part of the match, so a block with a different
                // interval on the same channel appends to the same function.
                LoggingFunction f = FindLoggingFunction(site.SiteLoggingFunctions, currentBlock.Header.ChannelDescriptionEnum.Value, ReadingsTypeEnum.Clear, currentBlock.Header.Interval, currentBlock.Channel.ToString());
                if (f == null)
                {
                    // A new function takes the block's own units, so the later unit conversion is
                    // a no-op for it; an existing function converts into its stored units instead.
                    f = CreateNewLoggingFunction(currentBlock.Header.UnitsEnumerator.Value, currentBlock.Header.ChannelDescriptionEnum.Value, ReadingsTypeEnum.Clear, currentBlock.Channel.ToString());
                    site.SiteLoggingFunctions.Add(f);
                }

                List<DateTime> dates = new List<DateTime>();
                //Use the block's timestamp and interval to generate the timestamps for each reading
                for (int loop = 0; loop < currentBlock.Values.Count; loop++)
                {
                    // Reading n is stamped StartTime + n * interval, e.g. a 15 minute interval
                    // gives 00:00, 00:15, 00:30 for three values.
                    var ticks = currentBlock.StartTime.Ticks + (currentBlock.Header.Interval.ToTimeSpan().Ticks * loop);
                    dates.Add(new DateTime(ticks));
                }

                // One extra timestamp one interval past the last reading pairs with the trailing
                // null added below, so the dates list is always one longer than the values.
                var ticksx = dates.ElementAt(dates.Count - 1).Ticks + currentBlock.Header.Interval.ToTimeSpan().Ticks;
                dates.Add(new DateTime(ticksx));

                var rawvals = currentBlock.Values.Select(x => Convert.ToDouble(x)).ToList();
                var values = rawvals.Select(x => x == DeltaBlock.NoDataValue ? double.NaN : Unit.ConvertUnits(x, currentBlock.Header.UnitsEnumerator.Value, f.UnitsIndex));

                // NaN readings are stored as gaps (null) rather than as numbers.
                var doublevals = values.Select(x => !double.IsNaN(x) ? (double?)x : null).ToList();
                doublevals.Add(null); //Add an extra null so the interval can be worked out internally

                f.AddData(doublevals, dates);

                processedData.Add(f);

                if (currentBlock.HasFooter)
                {
                    // The footer shares the site's function list, so a totals function it creates
                    // is saved with the site below.
                    processedData.AddRange(ProcessFooter(site.SiteLoggingFunctions, currentBlock));
                }
            }

            // When every block was empty nothing is saved and an empty list is returned.
            if (processedData.Count == 0)
            {
                Log.Message(TAG, "No data available to be stored");
                return processedData;
            }

            //Save site
            if (site.SiteLoggingFunctions == null)
            {
                site.SiteLoggingFunctions = new List<LoggingFunction>();
            }

            // Every function is pointed back at its site before saving, including ones loaded
            // rather than created here.
            site.SiteLoggingFunctions.ForEach(p => p.ParentSite = site);

            if (!database.SaveItem(site, true))
            {
                Log.Error(TAG, "Failed to save Site object");
                // A failed save throws rather than returning the processed data, so callers never
                // get readings that were not stored.
                throw new FailedToSaveException();
            }

            return processedData;
        }

        /// <summary>
        /// Runs on a worker task with its own adapter, disposed once processing ends, whether it
        /// returns or throws.
        /// </summary>
        public static Task<List<LoggingFunction>> ProcessFileAsync(Site site, DeltaFile dataFile)
        {
            return Task.Factory.StartNew(() =>
               {
                   using (var context = Database.GetNewAdapter())
                   {
                       return ProcessFile(site, dataFile, context);
                   }
               }
            );

        }

        /// <summary>
        /// Takes the footer data value from a delta data block and converts it to sensor readings in the form of logged data functions
        /// </summary>
        /// <param name="funcs">The collection of current logged data functions in the site</param>
        /// <param name="currentBlock">The current processing block</param>
        /// <returns>A collection of logged data functions</returns>
        private static IEnumerable<LoggingFunction> ProcessFooter(List<LoggingFunction> funcs, DeltaDataBlock currentBlock)
        {
            // Only flow meter blocks yield a daily total; any other channel type returns an empty
            // sequence.
            if (!currentBlock.HasFooter)
            {
                return new LoggingFunction[0];
            }

            LoggingFunction f = null;
            List<DateTime> dates = new List<DateTime>();
            // The daily total is stamped at midnight ending the block's start day, e.g. a block
            // starting 5 June 09:00 gives 6 June 00:00, plus a closing stamp 24 hours later for
            // the trailing null.
            var timestamp = currentBlock.StartTime.Date.Add(TimeInterval.TWENTYFOUR_HOUR.ToTimeSpan());
            dates.Add(timestamp);
            var ticks = dates.ElementAt(dates.Count - 1).Ticks + TimeInterval.TWENTYFOUR_HOUR.ToTimeSpan().Ticks;
            dates.Add(new DateTime(ticks));

            if (currentBlock.Header.ChannelDescriptionEnum.Value == DataTypeEnum.FlowMeter)
            {
                //check for daily total
                f = FindLoggingFunction(funcs, DataTypeEnum.Totals, ReadingsTypeEnum.DailyTotal, TimeInterval.TWENTYFOUR_HOUR, currentBlock.Header.Channel.ToString());
                if (f == null)
                {
                    f = CreateNewLoggingFunction(currentBlock.Footer.TotalUnits, DataTypeEnum.Totals, ReadingsTypeEnum.DailyTotal, currentBlock.Channel.ToString());
                    funcs.Add(f);
                }


                // The single totaliser value is converted from the footer's units into the
                // function's stored units.
                var val = Unit.ConvertUnits(Convert.ToDouble(currentBlock.Footer.Totaliser), currentBlock.Footer.TotalUnits, f.UnitsIndex);
                var doublevals = new List<double?>();
                doublevals.Add(val);
                doublevals.Add(null); //Add an extra null so the interval can be worked out internally
                f.AddData(doublevals, dates);
            }


            var loggers = new LoggingFunction[] { f };
            // Filters out the null left when the block is not a flow meter.
            return loggers.Where(p => p != null);
        }

        /// <summary>
        /// Self-determined logged data function based on the given parameters
        /// </summary>
        /// <param name="funcs">The current collection of logged data functions</param>
        /// <param name="dataType">Logged data function data type index</param>
        /// <param name="readingsType">Logged data function readings type index</param>
        /// <param name="interval">Logged data function time interval index</param>
        /// <param name="channelIndex">Logged data function channel index</param>
        private static LoggingFunction FindLoggingFunction(List<LoggingFunction> funcs, DataTypeEnum dataType, ReadingsTypeEnum readingsType, TimeInterval interval, string channelIndex)
        {
            // Matches on data type, readings type and channel only; the first match wins if
            // duplicates exist.
            LoggingFunction func = funcs.FirstOrDefault(p => (p.DataTypeIndex == dataType) && (p.ReadingsType == readingsType) && ((p.ChannelIndex == channelIndex)));
            return func;
        }

        private static LoggingFunction CreateNewLoggingFunction(UnitsEnum units, DataTypeEnum dataType, ReadingsTypeEnum readingType, string channelIndex)
        {
            LoggingFunction func = new LoggingFunction(dataType, units, channelIndex, readingType);
            return func;
        }
    }
}
