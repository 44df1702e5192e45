/*
 * Writes a data view and its time-stamped values to a comma-separated text file. CsvExport first
 * looks up the parent site through a database adapter, using the first logging function. It then
 * creates or overwrites the file at the given path and writes three header blocks: the date range,
 * the site name, and each logging function with its units. After these comes a table with one row
 * per TimeValue. Every cell passes through FormatForCSV, which turns the value into text and
 * applies CSV quoting. Failures are logged and reported as a false result, not thrown.
 */
using Valmebex.Data;
using Valmebex.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Xap.Foundation;

namespace Xap.Application.Utility
{
    public class CsvExporter
    {
        private const string TAG = "CSV Exporter";

        /// <summary>
        /// The invariant culture keeps numbers and dates in fixed formats whatever the machine's
        /// regional settings are.
        /// </summary>
        private static CultureInfo invariantCul = CultureInfo.InvariantCulture;
        private static string tSepr = CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator;

        /// <summary>
        /// Exports CSV file from data view using user specified path/name
        /// </summary>
        /// <param name="dataView">The data view.</param> 
        /// <param name="values">The values to export.</param>
        /// <param name="thispath">The User Specified Path </param>
        /// <returns>Returns true if sucessfully exported false otherwise.</returns>
        static public bool CsvExport(DView dataView ,IEnumerable<TimeValue> values , string thispath)
        {
            // Stays null unless the view has at least one included logging function.
            Site myParentSite = null;
            int i, j;
            bool Result;


            Log.Message(TAG, "Export has started");

            // The site is read from the first logging function alone.
            if (dataView.IncludedLoggingFunctions != null && dataView.IncludedLoggingFunctions.Count != 0)
            {
                // The adapter is disposed before the file is opened, so no database connection is
                // held while the file is written.
                using (IDBAdapter adapter = Database.GetNewAdapter())
                {//loads all the Needed Associated Info
                    myParentSite = adapter.GetSiteFromID(dataView.IncludedLoggingFunctions[0].ParentSiteID);
                    adapter.GetDataList(dataView.IncludedLoggingFunctions[0].ID);

                }
            }


            try
            {


                // FileMode.Create truncates an existing file at this path or creates a new one.
                using (var writer = new StreamWriter(new FileStream(thispath, FileMode.Create, FileAccess.Write)))
                {

                    // Every header and data line ends with a trailing comma before the line break,
                    // e.g. "Start Date,End Date,".
                    writer.Write("Start Date");
                    writer.Write(",");
                    writer.Write("End Date");
                    writer.Write(",");
                    writer.Write(writer.NewLine);

                    writer.Write(FormatForCSV(dataView.DataStart));
                    writer.Write(",");
                    writer.Write(FormatForCSV(dataView.DataEnd));
                    writer.Write(",");
                    writer.Write(writer.NewLine);
                    writer.Write(writer.NewLine);

                    writer.Write("Site name");
                    writer.Write(",");

                    writer.Write(writer.NewLine);
                    writer.Write(FormatForCSV(myParentSite.SiteName));
                    writer.Write(",");

                    writer.Write(writer.NewLine);
                    writer.Write(writer.NewLine);


                    writer.Write("Logging Function Name");
                    writer.Write(",");
                    writer.Write("Units");
                    writer.Write(",");

                    writer.Write(writer.NewLine);

                    for (i = 0; i < dataView.IncludedLoggingFunctions.Count; i++)
                    {
                        using (IDBAdapter adapter = Database.GetNewAdapter())
                        {

                            // Each argument is formatted by the FormatForCSV branch that matches
                            // its runtime type.
                            writer.Write(FormatForCSV(dataView.IncludedLoggingFunctions[i]));
                            writer.Write(",");
                            writer.Write(FormatForCSV(dataView.IncludedLoggingFunctions[i].UnitsIndex));
                            writer.Write(",");

                            writer.Write(writer.NewLine);
                        }
                    }

                    writer.Write(writer.NewLine);
                    writer.Write(writer.NewLine);

                    writer.Write("Time");
                    writer.Write(",");

                    // Column headers follow the order of IncludedLoggingFunctions, and each row's
                    // values are written in array order. Header and cell line up only by position.
                    foreach (var l in dataView.IncludedLoggingFunctions)
                    {
                        writer.Write(FormatForCSV(l));
                        writer.Write(",");
                    }

                    writer.Write(writer.NewLine);

                    foreach (var t in values)
                    {
                        writer.Write(FormatForCSV(t.Timestamp));
                        writer.Write(",");

                        // Cells per row follow t.Values.Length, not the number of logging
                        // functions.
                        for (j = 0; j < t.Values.Length; j++)
                        {
                            writer.Write(FormatForCSV(t.Values[j]));
                            writer.Write(",");
                        }
                        writer.Write(writer.NewLine);
                    }

                        writer.Flush();
                        writer.Close();



                // Reached only after every row has been written and flushed.
                Result = true;
                return Result;
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown while opening, writing or formatting ends here, is logged,
                // and makes the export return false.
                Log.Error(TAG, "Csv exporting has encountered errors");
                Log.Error(TAG, ex);

                Result = false;
                return Result;
            }


        }

        /// <summary>
        /// Formats for Comma Separated Value File format.
        /// </summary>
        /// <param name="value">The value to put in csv.</param>
        /// <returns>The string sucessfully formatted if successful empty otherwise.</returns>
        public static string FormatForCSV(object value)
        {
            // Stays empty if a conversion below throws.
            string val = string.Empty;

            try
            {
                // Enum values are wrapped in their Unit or ReadingsType objects first, so the enum
                // form and the object form give the same text.
                if (value is UnitsEnum)
                {
                    Unit unitValue = new Unit((UnitsEnum)value);
                    val = unitValue.Abbreviation;
                }
                else if (value is Unit)
                {
                    val = ((Unit)value).Abbreviation;
                }
                else if (value is ReadingsTypeEnum)
                {
                    ReadingsType readingsTypeValue = new ReadingsType((ReadingsTypeEnum)value);
                    val = readingsTypeValue.ToString(invariantCul);
                }
                else if (value is ReadingsType)
                {
                    val = ((ReadingsType)value).ToString(invariantCul);
                }

                else if (value is LoggingFunction)
                {
                    val = (value as LoggingFunction).ToString(invariantCul);
                }
                else if (value is DateTime)
                {
                    DateTime d = (DateTime)value;
                    // The year-first layout is chosen when the process command line contains
                    // "-all" in any letter case, or when the environment variable taiwan equals
                    // exactly "-all". Otherwise the layout is day-first. Both use a 24-hour clock.
                    if (Environment.CommandLine.ToLowerInvariant().Contains("-all") || Environment.GetEnvironmentVariable("taiwan") == "-all")
                    {
                        val = d.ToString("yyyy/MM/dd HH:mm:ss", invariantCul);
                    }
                    else
                    {
                        val = d.ToString("dd/MM/yyyy HH:mm:ss", invariantCul);
                    }
                }

                else
                {
                    // Every other value, including numbers and strings, uses invariant number
                    // formatting, so one and a half becomes "1.5", never "1,5". A null value gives
                    // an empty string.
                    val = string.Format(invariantCul.NumberFormat, "{0}", value);
                }

                // Each quote is doubled, e.g. 5" becomes 5"".
                val = val.Replace("\"", "\"\"");

                char[] CHARACTERS_THAT_MUST_BE_QUOTED = { ',', '"', '\n', '\r' };
                // Quoting runs after the quote doubling. For example, a,b becomes "a,b", and 5"
                // first becomes 5"" and then "5""".
                if (val.Any(CHARACTERS_THAT_MUST_BE_QUOTED.Contains))
                {
                    // Wrapped in quotes, so a comma or line break stays inside the field.
                    val = string.Format("\"{0}\"", val);
                    return val;

                }

                return val;
            }
            catch (Exception ex)
            {
                // The field becomes empty, so the export keeps going with a blank cell.
                Log.Error(TAG, ex);

                return string.Empty;


            }
        }
    }
}
