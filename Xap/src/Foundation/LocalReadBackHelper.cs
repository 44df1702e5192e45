/*
 * Finds the daily logged-data files on a connected device that fall in a date range, downloads and
 * decodes them, and stores them while building a view of the stored data. DiscoverDataFiles walks
 * the device tree from LOGDATA through date, year and month directories down to day files, using
 * RecurseYear, RecurseMonth and RecurseDay. It fills DataFilePaths and adds the file sizes to a
 * total owned by the caller. ReadData must run after it, since it reads DataFilePaths: it resolves
 * a Site record, reads each file, reports it through a callback that may cancel, and chains the
 * processing so only one file is processed at a time while the next one is read.
 * UpdateReadbackDate writes the current time back to the device's host block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Valmebex.Data;
using Valmebex.MVVM.Messaging;
using Valmebex.Utilities;
using Xap.Application;
using Xap.Foundation.Commands;
using Xap.Foundation.Communications;
using Microsoft.Win32;
using System.Windows;
using System.Xml.Serialization;

namespace Xap.Foundation
{
    /// <summary>
    /// Provides all the features of the local read back.
    /// </summary>
    internal class LocalReadBackHelper
    {
        #region Constants
        /// <summary>
        /// Source name passed to every log call in this class.
        /// </summary>
        private const string TAG = "LocalReadBackHelper";
        #endregion

        #region Properties

        /// <summary>
        /// Set once in the constructor, which rejects null.
        /// </summary>
        public XapDevice Device { get; private set; }
        /// <summary>
        /// Null until DiscoverDataFiles runs; ReadData treats null or empty as nothing to read.
        /// </summary>
        public IEnumerable<string> DataFilePaths { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalReadBackHelper"/> class.
        /// </summary>
        /// <param name="device">The device.</param>
        public LocalReadBackHelper(XapDevice device)
        {
            if (device == null)
                throw new ArgumentNullException("device");

            Device = device;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Discovers the data files to be downloaded in the specified time range.
        /// </summary>
        /// <param name="start">The specified start.</param>
        /// <param name="end">The specified end.</param>
        /// <param name="totalSize">Total size of the data files downloaded.</param>
        /// <exception cref="System.ArgumentNullException">device</exception>
        public void DiscoverDataFiles(DateTime start, DateTime end, ref uint totalSize)
        {
            if (Device == null) throw new ArgumentNullException("device");

            // Filled by the recursion and always assigned to DataFilePaths at the end, so a failed
            // root listing or a missing LOGDATA leaves an empty list rather than the paths of an
            // earlier call.
            List<string> paths = new List<string>();
            DeviceContent root = new DeviceContent();
            LoggerInformation loggerInformation = new LoggerInformation();

            // If the root listing fails, nothing is collected and no toast is shown.
            if (root.GetChildren(Device))
            {
                // LOGDATA must match both the exact name and the directory attribute; a file with
                // that name is ignored.
                DeviceContent logdata = root.Children.FirstOrDefault(p => p.Name == "LOGDATA" && p.Attribute == DeviceContent.FileAttribute.Directory);

                if (logdata != null)
                {
                    // Each level's Children is only filled after GetChildren is called on it, so
                    // every level loads its children before enumerating them.
                    logdata.GetChildren();

                    // Top level data date directory.
                    foreach (DeviceContent dateDirs in logdata.Children)
                    {
                        // Expected layout is LOGDATA/<date dir>/<year>/<month>/<day file>; plain
                        // files at the date level are skipped.
                        if (dateDirs.Attribute == DeviceContent.FileAttribute.Directory)
                        {

                            dateDirs.GetChildren();

                            // Next level (year directories)
                            foreach (DeviceContent year in dateDirs.Children)
                            {
                                if (year.Attribute == DeviceContent.FileAttribute.Directory)
                                {
                                    // totalSize is passed by ref through every level and is added
                                    // to, not reset, so the caller's starting value is included in
                                    // the result.
                                    RecurseYear(year, start, end, paths, ref totalSize);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The toast is shown only when the device has no LOGDATA directory.
                    var toast = new Toast(Toast.LONG);
                    toast.DisplayName = Xap.Properties.Resources.sReadback_NoLoggedData;
                    Mediator.PostMessage(MessageKeys.ShowToast, toast);
                }
            }

            DataFilePaths = paths;
        }

        public DView ReadData(Action<FileReadEventArgs> fileReceivedCallback = null)
        {
            // Setup the view to use...
            var view = new DView();
            // Created up front so the processing continuations can AddRange into it and the final
            // Any check works when no file is read.
            view.IncludedLoggingFunctions = new List<LoggingFunction>();
            List<Task> tasks = new List<Task>();

            if (DataFilePaths != null && DataFilePaths.Any())
            {
                var hostBlock = new HostBlock();
                var name = new Name();
                // Queries the host block and name so the phone number and site name can be used
                // for the site lookup.
                Device.QueryCommand(hostBlock);
                Device.QueryCommand(name);
                Site site = null;
                using (IDBAdapter adpt = Database.GetNewAdapter())
                {
                    // The adapter is disposed after the lookup, but the site object is still used
                    // by every processing task below.
                    site = FindOrCreateSite(Device.LoggerInformation.SerialNumber.Value, name.SiteName.Value, hostBlock.PhoneNumber.Value, adpt);
                }

                Log.Message(TAG, "Reading logged data from logger: " + Device.LoggerInformation.SerialNumber.Value);

                // Holds the most recent processing task, so the next file can wait for it and the
                // final wait can catch its failure.
                Task task = null;
                foreach (var file in DataFilePaths)
                {
                    long fileSize = 0;
                    // A null result and an empty result are both skipped, but they are logged with
                    // different messages.
                    string fileData = Device.ReadFile(file);
                    if (fileData == null)
                    {
                        Log.Warning(TAG, string.Format("Reading logged data file returned null. Potential error: {0} -> {1}", Device.LoggerInformation.SerialNumber.Value, file));
                        continue;
                    }
                    else if (fileData.Length == 0)
                    {
                        Log.Warning(TAG, string.Format("Logged data file is empty: {0} -> {1}", Device.LoggerInformation.SerialNumber.Value, file));
                        continue;
                    }
                    else
                    {
                        // fileSize is the decoded byte count, not the string length.
                        DeltaFile dataFile = DecodeLogDataFile(fileData, out fileSize);
                        if (!dataFile.IsValidFile)
                        {
                            Log.Warning(TAG, string.Format("Downloaded invalid logged data file: {0} -> {1}", Device.LoggerInformation.SerialNumber.Value, file));
                            continue;
                        }

                        var data = new FileReadEventArgs(dataFile, fileSize);

                        // Report on the file read
                        if (fileReceivedCallback != null)
                        {
                            fileReceivedCallback(data);
                        }

                        // A cancel returns null at once, without waiting for a processing task
                        // that is already running.
                        if (data.Cancel)
                        {
                            return null;
                        }

                        // Waiting here keeps only one file in processing at a time, while the next
                        // file's download already happened above; a failed earlier file stops the
                        // read and returns null.
                        if (task != null)
                        {
                            Task.WaitAny(task);
                            if (task.IsFaulted) return null;
                        }

                        // The continuation reads the data blocks of this iteration's file.
                        var dFile = dataFile; //Needed to get hold of the variables
                        task = LoggedDataFileHandler.ProcessFileAsync(site, dataFile).ContinueWith((t) =>
                        {
                            // Rethrowing makes the continuation itself faulted, which is what the
                            // IsFaulted checks on task observe.
                            if (t.IsFaulted)
                            {
                                throw t.Exception;
                            }

                            // Continuations run on pool threads, so updates to the shared view are
                            // serialized on it.
                            lock (view)
                            {
                                var loggingFunctions = t.Result;
                                // Update the date range of the view
                                if (loggingFunctions != null && loggingFunctions.Any())
                                {
                                    var smallest = dFile.DataBlocks.Min(p => p.StartTime);
                                    if (smallest < view.DataStart)
                                        view.DataStart = smallest;

                                    // A block's end is its start plus interval times value count;
                                    // for example, a block starting at 08:00 with a 15-minute
                                    // interval and 4 values ends at 09:00.
                                    var largest = dFile.DataBlocks.Max(p => p.StartTime.AddMilliseconds(p.Header.Interval.ToTimeSpan().TotalMilliseconds * p.Values.Count));
                                    if (largest > view.DataEnd)
                                        view.DataEnd = largest;
                                }
                                view.IncludedLoggingFunctions.AddRange(loggingFunctions);
                            }
                        });
                    }
                }

                // Waits for the last file, which no later iteration waited for.
                if (task != null)
                {
                    Task.WaitAny(task);
                    if (task.IsFaulted) return null;
                }
            }
            else
            {
                Log.Error("Error while reading data", "No date files found for the dates specified!");
            }

            // The range gathered per file is replaced here by one taken from the database, which
            // covers everything stored for each logging function, not only the files just read.
            if (view.IncludedLoggingFunctions.Any())
            {
                // Find the highest and lowest timestamps for the applicable data files...
                using (var adpt = Database.GetNewAdapter())
                {
                    List<DateTime> firstTimestamps = new List<DateTime>();
                    List<DateTime> lastTimestamps = new List<DateTime>();

                    for (int k = 0; k < view.IncludedLoggingFunctions.Count; k++)
                    {
                        // Uses the earliest and latest timestamp of each logging function's stored
                        // data.
                        firstTimestamps.Add(adpt.GetDataList(view.IncludedLoggingFunctions[k].ID).Min(t => t.Timestamp));
                        lastTimestamps.Add(adpt.GetDataList(view.IncludedLoggingFunctions[k].ID).Max(t => t.Timestamp));
                    }

                    // Duplicates of the same logging function are removed, keeping the first; it
                    // runs after the timestamps are gathered, and a duplicate only repeats the
                    // same values, so the minimum and maximum are unchanged.
                    view.IncludedLoggingFunctions = view.IncludedLoggingFunctions.ToList().GroupBy(l => l.ID).Select(g => g.First()).ToList();
                    view.DataStart = firstTimestamps.Min();
                    view.DataEnd = lastTimestamps.Max();
                    return view;
                }
            }
            else
            {
                // Nothing returned from data files discovered
                return null;
            }
        }

        /// <summary>
        /// Decodes the downloaded data into a delta file.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="fileSize">Size of the decoded data in bytes.</param>
        /// <returns>The decoded delta file.</returns>
        public DeltaFile DecodeLogDataFile(string data, out long fileSize)
        {
            // Turns the downloaded string back into bytes with the device encoding; the byte count
            // given out as fileSize can differ from the string length.
            byte[] dataBytes = USBDevice.Encoding.GetBytes(data);
            fileSize = dataBytes.Length;
            return new DeltaFile(dataBytes);
        }

        #region Private stuff

        /// <summary>
        /// Keeps a directory whose name parses as a year between start.Year and end.Year inclusive;
        /// for example, 2023-11-20 to 2024-02-05 keeps 2023 and 2024.
        /// </summary>
        private static void RecurseYear(DeviceContent devcont,
                                        DateTime start,
                                        DateTime end,
                                        List<string> paths, ref uint totalSize)
        {

            if (devcont.Attribute == DeviceContent.FileAttribute.Directory)
            {
                int year = 0;
                // Directory names that are not numbers are skipped.
                if (int.TryParse(devcont.Name, out year))
                {
                    if (year >= start.Year && year <= end.Year)
                    {
                        devcont.GetChildren();
                        foreach (DeviceContent child in devcont.Children)
                        {
                            RecurseMonth(child, start, end, year, paths, ref totalSize);
                        }
                    }
                }
            }
        }

        private static void RecurseMonth(DeviceContent devcont,
                                         DateTime start,
                                         DateTime end,
                                         int year,
                                         List<string> paths, ref uint totalSize)
        {

            if (devcont.Attribute == DeviceContent.FileAttribute.Directory)
            {
                int month = 0;
                if (int.TryParse(devcont.Name, out month))
                {
                    // Compares the first of that month with the first of the start month, so a
                    // month that is only partly in range is still searched; for start 2023-11-20,
                    // November 2023 passes because 2023-11-01 <= 2023-11-01.
                    DateTime moveStart = new DateTime(year, month, 1);

                    // The end month is included because its first day is never later than end.
                    if (new DateTime(start.Year, start.Month, 1) <= moveStart && moveStart <= end)
                    {

                        devcont.GetChildren();
                        foreach (DeviceContent child in devcont.Children)
                        {
                            RecurseDay(child, start, end, year, month, paths, ref totalSize);
                        }
                    }
                }
            }
        }

        private static void RecurseDay(DeviceContent devcont,
                                       DateTime start,
                                       DateTime end,
                                       int year,
                                       int month,
                                       List<string> paths, ref uint totalSize)
        {

            // Filter file name for daily file
            Regex rx = new Regex(@"[\d\w]+-(?<day>\d\d)\d\d.TXT$");
            // The two digits right after the dash are taken as the day; for example,
            // "ABC-0512.TXT" gives day 05.
            Match match = rx.Match(devcont.Name);

            if (match.Success)
            {
                // The day is combined with the year and month parsed from the parent directories.
                DateTime day = new DateTime(year, month, int.Parse(match.Groups["day"].Value));
                // start.Date means the time of day of start can't exclude the start day itself,
                // and a day file is dated at midnight, so any end time on a day includes that day.
                if (start.Date <= day && day <= end)
                {
                    paths.Add(devcont.CompletePath);
                    // Each kept file adds its reported size to the running total.
                    totalSize += devcont.Size.Value;
                }
            }
        }

        /// <summary>
        /// Finds the logger site and creates one if it doesn't exist.
        /// </summary>
        /// <param name="serial">The serial number of the logger.</param>
        /// <param name="name">The site name on the logger.</param>
        /// <param name="phonenumber">The phonenumber.</param>
        /// <param name="adapter">The database adapter.</param>
        /// <returns>The found or created site.</returns>
        private static Site FindOrCreateSite(int serial, string name, 
            string phonenumber, IDBAdapter adapter)
        {
            // Check if the Site exists...
            var site = adapter.GetSites().FirstOrDefault(p => p.SerialNumber == serial);
            // Sites are matched only by serial number; a new one is saved when none matches.
            if (site == null)
            {
                site = new Site(serial.ToString(), "Xap");
                site.SerialNumber = serial;
                // A null or empty name falls back to the serial number as text.
                site.SiteName = !String.IsNullOrEmpty(name) ? name.Trim() : serial.ToString();
                adapter.SaveItem(site, false);
            }

            // The raw name is compared, so any non-null name that differs, including one that
            // differs only by surrounding spaces or an empty one, replaces the stored name and is
            // written back.
            if (name != null && site.SiteName != name)
            {
                // Update the site name to that on the logger
                site.SiteName = name;
                adapter.UpdateItem(site);
            }

            return site;
        }

        #endregion

        /// <summary>
        /// Reads the host block first so its other fields hold the device's current values, then
        /// sets LastRead to local time and sends the whole block back.
        /// </summary>
        public void UpdateReadbackDate()
        {
            var hostBlock = new HostBlock();
            Device.QueryCommand(hostBlock);
            hostBlock.LastRead.Value = DateTime.Now;
            Device.SendCommand(hostBlock, CommandFormat.Normal, true);
        }

        #endregion

        #region FileReadEventArgs

        /// <summary>
        /// Arguments for the FileReceived event.
        /// </summary>
        public class FileReadEventArgs : EventArgs
        {
            /// <summary>
            /// Gets or sets a value indicating whether this <see cref="LocalReadBackHelper.FileReadEventArgs" /> is cancel.
            /// </summary>
            /// <value>
            ///   <c>true</c> if cancel; otherwise, <c>false</c>.
            /// </value>
            public bool Cancel { get; set; }

            /// <summary>
            /// Gets the data.
            /// </summary>
            /// <value>The data.</value>
            public DeltaFile Data { get; private set; }

            /// <summary>
            /// Gets or sets the size of the file.
            /// </summary>
            /// <value>The size of the file.</value>
            public long FileSize { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="LocalReadBackHelper.FileReadEventArgs" /> class.
            /// </summary>
            /// <param name="dataFile">The data file.</param>
            /// <param name="fileSize">Size of the file.</param>
            public FileReadEventArgs(DeltaFile dataFile, long fileSize)
            {
                // Data is fixed when created, while Cancel and FileSize can be changed by the
                // callback.
                Data = dataFile;
                FileSize = fileSize;
            }
        }
        #endregion
    }
}
