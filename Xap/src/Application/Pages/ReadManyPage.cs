/*
 * Runs batch readback of data from several connected loggers at once. A single shared page
 * instance tracks each connected device as a BatchDeviceViewModel in Devices. A device is added
 * when it connects or when the page is shown, and it is dropped or marked failed when it
 * disconnects. Each read goes through ReadLoggerAsync on a background task, using a date range
 * that ResolveDataRange picks from the LastReadDates, AllDataDates and CustomDates flags, in that
 * priority. The read-all command, the per-device command and automatic reading on connect all go
 * through that same path.
 */
using Valmebex.Data;
using Valmebex.MVVM;
using Valmebex.MVVM.Messaging;
using Valmebex.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xap.Application.ViewModels;
using Xap.Foundation;
using Xap.Foundation.Commands;
using Xap.Properties;


namespace Xap.Application.Pages
{
    public class ReadManyPage : Page
    {
        private const string TAG = "Multi Logger ViewModel";
        /// <summary>
        /// Single instance handed out by GetPage; created on the first call.
        /// </summary>
        private static ReadManyPage Page;
        /// <summary>
        /// Only the first caller's context is used; later calls return the existing page and ignore
        /// the context passed in.
        /// </summary>
        public static ReadManyPage GetPage(SynchronizationContext context)
        {
            if (Page == null)
            {
                Page = new ReadManyPage(context);
            }
            return Page;
        }

        private SynchronizationContext m_context;

        private bool m_ReadAutomatically;

        public bool ReadAutomatically
        {
            get { return m_ReadAutomatically; }
            set { m_ReadAutomatically = value; OnPropertyChanged(() => ReadAutomatically); }
        }

        private double m_TotalSize;

        public double TotalSize
        {
            get { return m_TotalSize; }
            set { m_TotalSize = value; OnPropertyChanged(() => TotalSize); }
        }

        /// <summary>
        /// Overwritten with the logging start date of each device as it is processed, so it holds
        /// the last processed device's value; ResolveDataRange reads it only when CustomDates is
        /// chosen.
        /// </summary>
        DateTime m_Start = default(DateTime);
        public DateTime Start
        {
            get { return m_Start; }
            set { m_Start = value; }
        }

        /// <summary>
        /// Also reset to the current time for each processed device; for custom ranges only its
        /// date part matters.
        /// </summary>
        DateTime m_End = DateTime.Now;
        public DateTime End
        {
            get { return m_End; }
            set { m_End = value; }
        }

        List<DateTime> StartDates = new List<DateTime>();
       
        bool m_AllDataDates = true;
        public bool AllDataDates
        {
            get { return m_AllDataDates; }
            set { m_AllDataDates = value; OnPropertyChanged(() => AllDataDates); }
        }

        private bool m_CustomDates;

        public bool CustomDates
        {
            get { return m_CustomDates; }
            set { m_CustomDates = value; OnPropertyChanged(() => CustomDates); }
        }

        private bool m_LastReadDates;

        public bool LastReadDates
        {
            get { return m_LastReadDates; }
            set { m_LastReadDates = value; OnPropertyChanged(() => LastReadDates); }
        }

        private RelayCommand m_ReadBackAll;

        public RelayCommand ReadBackAll
        {
            get { return m_ReadBackAll; }
            set { m_ReadBackAll = value; OnPropertyChanged(() => ReadBackAll); }
        }

        private bool m_Taiwan;

        public bool Taiwan
        {
            get { return m_Taiwan; }
            set { m_Taiwan = value; OnPropertyChanged(() => Taiwan); }
        }
	

        private ContextCollection<BatchDeviceViewModel> m_Devices;

        public ContextCollection<BatchDeviceViewModel> Devices
        {
            get { return m_Devices; }
            private set { m_Devices = value; OnPropertyChanged(() => Devices); }
        }


        private ReadManyPage(SynchronizationContext context)
        {
            DisplayName = Resources.sReadbackPage_Header;
            Devices = new ContextCollection<BatchDeviceViewModel>(context);
            ReadBackAll = new RelayCommand(new System.Action<object>(p => ReadManyAsync()));

            m_context = context;
            // Matches "-all" anywhere in the lowercased command line, or an environment variable
            // named taiwan equal to exactly "-all". The backing field is set directly, so no
            // change notification is raised during construction.
            if (Environment.CommandLine.ToLowerInvariant().Contains("-all") || Environment.GetEnvironmentVariable("taiwan") == "-all")
            {
                m_Taiwan = true;
            }
        }

        /// <summary>
        /// Marked as the sink for LoggerConnected messages, which are handed to ProcessNew.
        /// </summary>
        [MediatorMessageSink(MessageKeys.LoggerConnected)]
        public void DeviceConnected(XapDevice.ConnectionArgs e)
        {
            ProcessNew(e.Device);
        }

        private void ProcessNew(XapDevice xapDevice)
        {
            // Looks up an existing entry with Equals, so a reconnected device that compares equal
            // to the old one reuses its view model instead of adding a row.
            var vm =
                Devices.FirstOrDefault(p => p.Device.Equals(xapDevice));

            if (vm == null)
            {
                LoggingControl lcmd;
                XapDevice device = xapDevice;

                CommandViewModel readback;
                readback = new CommandViewModel();

                readback.DisplayName = Resources.sLocalReadBackPage_ReadBack;
                // The lambda captures the variable vm, which is assigned below before the command
                // can run, so it reads the new view model; the date range is resolved at click
                // time from the current flags.
                readback.Command = new RelayCommand(new System.Action<object>(p => ReadLoggerAsync(vm, ResolveDataRange(xapDevice), AllDataDates)));

                vm = new BatchDeviceViewModel(device, readback, m_context);

                vm.IsCancellable = true;
                // Removing before adding keeps a single subscription even if this handler was
                // attached to the same device earlier; removing a handler that is not attached
                // does nothing.
                xapDevice.Disconnected -= new EventHandler(xapDevice_Disconnected);
                xapDevice.Disconnected += new EventHandler(xapDevice_Disconnected);


                // Queries the device's logging control to get its logging start date.
                lcmd = new LoggingControl();
                vm.Device.SendCommand(lcmd, CommandFormat.Query, true);
                Start = lcmd.LoggingStartDate;
                End = DateTime.Now;

                Devices.Add(vm);

                if (ReadAutomatically)
                {
                    ReadLoggerAsync(vm, ResolveDataRange(xapDevice), AllDataDates);
                }
            }
            else
            {
                // Same instance already tracked, so there is nothing to rebind.
                if (vm.Device == xapDevice)
                {
                    return;
                }
                // A new instance for the same device: the disconnect handler moves from the old
                // object to the new one before it is swapped in.
                vm.Device.Disconnected -= new EventHandler(xapDevice_Disconnected);
                vm.Device = xapDevice;
                xapDevice.Disconnected += new EventHandler(xapDevice_Disconnected);

                // A read that failed because the device dropped mid-read is retried on reconnect;
                // any other state goes back to Idle.
                if (vm.State == LoggerProcessState.Failed)
                {
                    ReadLoggerAsync(vm, ResolveDataRange(vm.Device), AllDataDates);
                }
                else
                    vm.State = LoggerProcessState.Idle;
            }
        }


        private void xapDevice_Disconnected(object sender, System.EventArgs e)
        {
            var xapDevice = sender as XapDevice;
            var vm = Devices.FirstOrDefault(p => p.Device == xapDevice);

            // Failed entries stay in the list so that a reconnect can retry them in ProcessNew.
            if (vm != null && vm.State != LoggerProcessState.Failed)
            {
                // A read in progress is marked Failed rather than removed; idle or finished
                // entries are removed.
                if (vm.State == LoggerProcessState.Busy)
                {
                    vm.State = LoggerProcessState.Failed;
                }
                else
                    Remove(vm);
            }
        }

        /// <summary>
        /// Detaches the handler first so the removed entry's device no longer calls back into the
        /// page.
        /// </summary>
        private void Remove(BatchDeviceViewModel vm)
        {
            vm.Device.Disconnected -= new EventHandler(xapDevice_Disconnected);
            Devices.Remove(vm);
        }



        /// <summary>
        /// Starts one read per listed device, each with its own range from ResolveDataRange, and
        /// returns the started tasks; the reads run concurrently.
        /// </summary>
        private IEnumerable<Task> ReadManyAsync()
        {
            List<Task> readTasks = new List<Task>();
            foreach (var vm in Devices)
            {
                readTasks.Add(ReadLoggerAsync(vm, ResolveDataRange(vm.Device), AllDataDates));
            }

            return readTasks;
        }

        /// <summary>
        /// Static, so it works only from its arguments; the range and allDates flag are fixed by
        /// the caller when the read starts.
        /// </summary>
        private static Task ReadLoggerAsync(BatchDeviceViewModel vm, DateRange range, bool allDates)
        {
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    // Resets the cancel flag and progress so a retried read starts fresh.
                    vm.Cancelled = false;
                    vm.ProgressPercentage = 0;
                    vm.State = LoggerProcessState.Busy;

                    uint totalSize = 0;
                    var helper = new LocalReadBackHelper(vm.Device);
                    vm.IsIndeterminate = true;
                    // Fills totalSize with the size of the files in the range; the view shows an
                    // indeterminate bar while this runs.
                    helper.DiscoverDataFiles(range.Start, range.End, ref totalSize);
                    vm.IsIndeterminate = false;

                    var data = helper.ReadData((p) =>
                    {
                        // Copies the view model's cancel flag into each progress report so a
                        // cancel takes effect at the next report. Progress grows by FileSize over
                        // totalSize, e.g. a report of 250 against a total of 1000 adds 0.25.
                        p.Cancel = vm.Cancelled;
                        vm.ProgressPercentage += (double)p.FileSize / (double)totalSize;
                    });

                    helper.UpdateReadbackDate();
                    vm.Description = null;
                    if (data != null)
                    {
                        // With allDates the data object works out its own range; otherwise it is
                        // pinned to the requested start and end.
                        if (allDates)
                        {
                            data.ResolveDateRange = true;
                        }
                        else
                        {
                            data.ResolveDateRange = false;
                            data.DataStart = range.Start;
                            data.DataEnd = range.End;
                        }
                        data.CustomDateRange = range;
                        vm.CurrentDataView = data;
                        
                        vm.State = LoggerProcessState.Success;
                    }
                    else
                    {
                        // No data back leaves the entry Idle rather than Failed.
                        vm.State = LoggerProcessState.Idle;
                    }

                }
                catch (XapCommandException e)
                {
                    // Only command errors are caught and turned into Failed; any other exception
                    // ends the task faulted, with the state left at Busy.
                    vm.State = LoggerProcessState.Failed;
                    Log.Error(TAG, "Error reading data from " + vm.DisplayName, e);
                }
            });

        }

        /// <summary>
        /// Picks the range by priority: LastReadDates, then AllDataDates, then CustomDates; if none
        /// is set, start and end are both the current time.
        /// </summary>
        private DateRange ResolveDataRange(XapDevice device)
        {
            var start = DateTime.Now;
            var end = DateTime.Now;
            if (LastReadDates)
            {
               
                // Asks the device when it was last read and reads from then up to now.
                HostBlock lcmd = new HostBlock();
                device.QueryCommand(lcmd);

                start = lcmd.LastRead.Value;
                end = DateTime.Now;
                
            }
            else if (AllDataDates)
            {
                // Widest possible range, so every stored record is included.
                start = DateTime.MinValue;
                end = DateTime.MaxValue;
            }
            else if (CustomDates)
            {
                start = (Start);
                // Moves End to the last tick of its day, e.g. any time on the end day becomes
                // 23:59:59.9999999 of that day, so the whole end day is included.
                end = End.Date.AddDays(1).AddTicks(-1);
            }

            return new DateRange(start, end);
        }

        /// <summary>
        /// Builds a data view covering the given times with the site's logging functions, stamped
        /// with the current time.
        /// </summary>
        public static DView CreateDView(Site currentsite, DateTime starttime, DateTime endtime)
        {
            DView vm = new DView
            {
                DataStart = starttime,
                DataEnd = endtime,
                IncludedLoggingFunctions = currentsite.SiteLoggingFunctions,
                Timestamp = DateTime.Now
            };

            return vm;
        }

        public override void OnNavigateTo()
        {
            base.OnNavigateTo();
            // Feeds every currently connected device through ProcessNew; devices already tracked
            // with the same instance are skipped there.
            foreach (var device in Device.Manager.ConnectedDevices)
            {
                ProcessNew(device);
            }
        }
    }
}
