/*
 * Programs one configuration into many connected loggers at once. Loggers arrive through the
 * LoggerConnected message or, on navigation to the page, from the manager's list of connected
 * devices; ProcessDevice skips the source logger and loggers of another type, then adds or
 * re-binds a BatchDeviceViewModel in Devices. A view model's own command, the ProgramAll command
 * or automatic mode runs BatchProgramAsync on a background task, which moves the entry through
 * Busy to Success or Failed. The disconnect handler decides whether an entry stays listed, to be
 * retried on reconnection, or is removed.
 */
using System;
using Xap.Foundation;
using System.Threading.Tasks;
using Xap.Application.ViewModels;
using Valmebex.MVVM;
using Xap.Properties;
using System.Collections.Generic;
using System.Linq;
using Valmebex.MVVM.Messaging;
using Valmebex.Utilities;
using Xap.Foundation.Commands;
using System.Threading;

namespace Xap.Application.Pages
{
    public class ProgramManyPage : Page
    {
        private const string TAG = "Program many page";

        /// <summary>
        /// Kept so that view models created later in ProcessDevice get the same context that the
        /// Devices collection was built with.
        /// </summary>
        private SynchronizationContext m_context;
        /// <summary>
        /// Info of the logger the configuration came from; ProcessDevice compares each new device's
        /// serial number and logger type against it.
        /// </summary>
        LoggerInformation m_SourceLoggerInfo;

        public LoggerInformation SourceLoggerInfo
        {
            get { return m_SourceLoggerInfo; }
            private set { m_SourceLoggerInfo = value; OnPropertyChanged(() => SourceLoggerInfo); }
        }

        XapConfig m_Config;
        public XapConfig Config
        {
            get { return m_Config; }
            private set { m_Config = value; OnPropertyChanged(() => Config); }
        }

        bool m_ReadAutomatically;
        /// <summary>
        /// When true, ProcessDevice starts programming each newly added logger at once instead of
        /// waiting for a command.
        /// </summary>
        public bool ProgramAutomatically
        {
            get
            {
                return m_ReadAutomatically;
            }
            set
            {
                m_ReadAutomatically = value;
                OnPropertyChanged(() => ProgramAutomatically);
            }
        }

        RelayCommand m_ProgramAll;
        public RelayCommand ProgramAll
        {
            get
            {
                return m_ProgramAll;
            }
            set
            {
                m_ProgramAll = value;
                OnPropertyChanged(() => ProgramAll);
            }
        }

        private ContextCollection<BatchDeviceViewModel> m_Devices;
        public ContextCollection<BatchDeviceViewModel> Devices
        {
            get { return m_Devices; }
            private set { m_Devices = value; OnPropertyChanged(() => Devices); }
        }

        public ProgramManyPage(XapConfig config, LoggerInformation sourceLoggerInfo, SynchronizationContext context)
        {
            DisplayName = Resources.sStartPage_BatchProgramButton;
            SourceLoggerInfo = sourceLoggerInfo;
            Config = config;
            m_Devices = new ContextCollection<BatchDeviceViewModel>(context);
            m_context = context;
            // ProgramAll can run only while Devices holds at least one entry, and it programs
            // whatever the list holds at the moment it runs.
            ProgramAll = new RelayCommand(
                 p => BatchProgramAllAsync(this.Devices, Config), 
                  p => Devices.Any());
        }

        /// <summary>
        /// Receives the LoggerConnected message; passing true means an incompatible logger raises a
        /// toast, unlike the silent re-scan in OnNavigateTo.
        /// </summary>
        [MediatorMessageSink(MessageKeys.LoggerConnected)]
        public void DeviceConnected(XapDevice.ConnectionArgs e)
        {
            ProcessDevice(e.Device, true);
        }

        /// <summary>
        /// Adds a compatible logger seen for the first time to Devices, or re-binds an existing
        /// entry to a new XapDevice object after reconnection; isNewConnection only controls
        /// whether an incompatible logger is reported.
        /// </summary>
        private void ProcessDevice(XapDevice xapDevice, bool isNewConnection)
        {
            // Don't allow programming the logger from which the config came
            if (xapDevice.LoggerInformation.SerialNumber.Value == m_SourceLoggerInfo.SerialNumber.Value)
            {
                return;
            }

            if (!IsDeviceCompatible(xapDevice))
            {
                if(isNewConnection)
                {
                    ShowIncompatibleToast();
                }
                return;
            }

            // The lookup uses Equals, so an entry created for an earlier connection of the same
            // logger can be found even when xapDevice is a different object; the reference check
            // below tells the two cases apart.
            BatchDeviceViewModel newDevice = Devices.FirstOrDefault(p => p.Device.Equals(xapDevice));

            if (newDevice == null)
            {
                // The command's lambda captures the newDevice variable, which already holds the
                // created view model by the time the command can run.
                newDevice = new BatchDeviceViewModel(xapDevice, new CommandViewModel()
                {
                    DisplayName = Resources.sStartPage_ProgramButton,
                    Command = new RelayCommand(p => BatchProgramAsync(newDevice, m_Config))
                },
                m_context);

                // Cancellable while idle; BatchProgramAsync clears this flag once programming
                // starts.
                newDevice.IsCancellable = true;

                // Removing first keeps this page subscribed at most once, because removing a
                // handler that is not attached does nothing.
                xapDevice.Disconnected -= xapDevice_Disconnected;
                xapDevice.Disconnected += xapDevice_Disconnected;
                Devices.Add(newDevice);

                if (this.ProgramAutomatically)
                {
                    BatchProgramAsync(newDevice, m_Config);
                }
            }
            else
            {
                //Same object, don't need to do anything
                if (newDevice.Device == xapDevice)
                {
                    return;
                }

                // Moves the disconnect subscription from the old device object to the new one, so
                // the old object no longer calls into this page.
                newDevice.Device.Disconnected -= xapDevice_Disconnected;
                newDevice.Device = xapDevice;
                xapDevice.Disconnected += xapDevice_Disconnected;

                // An entry left Failed, for example one unplugged while Busy, is reprogrammed
                // straight away on reconnection; any other state is reset to Idle.
                if (newDevice.State == LoggerProcessState.Failed)
                {
                    BatchProgramAsync(newDevice, m_Config);
                }
                else
                {
                    newDevice.State = LoggerProcessState.Idle;
                }
                
            }
        }

        private void ShowIncompatibleToast()
        {
            Toast toast = new Toast(Toast.LONG);
            toast.DisplayName = Resources.sBatchProgram_DeviceIncompatible;
            Mediator.PostMessage<Toast>(MessageKeys.ShowToast, toast);
        }

        /// <summary>
        /// Compatible means the device's logger type value equals the source logger's; serial
        /// numbers play no part here.
        /// </summary>
        private bool IsDeviceCompatible(XapDevice xapDevice)
        {
            return this.SourceLoggerInfo.LoggerType.Value == xapDevice.LoggerInformation.LoggerType.Value;
        }

        /// <summary>
        /// Unsubscribes before removing so the removed entry's device no longer calls into this
        /// page.
        /// </summary>
        private void Remove(BatchDeviceViewModel vm)
        {
            vm.Device.Disconnected -= xapDevice_Disconnected;
            Devices.Remove(vm);
        }

        /// <summary>
        /// Runs on a new task: checks its arguments, marks the entry busy and not cancellable,
        /// writes the full config with unique fields preserved, then sends a name, the current date
        /// and time and a logging window. Only XapCommandException is caught and turns the state to
        /// Failed; the argument checks throw inside the task, so they reach the returned Task
        /// rather than the caller.
        /// </summary>
        private static Task BatchProgramAsync(BatchDeviceViewModel vm, XapConfig config)
        {
            return Task.Factory.StartNew(() =>
            {
                if (config == null)
                {
                    throw new ArgumentNullException("No config to program");
                }

                if (vm == null)
                { 
                    throw new ArgumentNullException("No logger found");
                }
                
                vm.IsIndeterminate = true;
                vm.IsCancellable = false;
                vm.State = LoggerProcessState.Busy;
                
                try
                {
                    LoggingControl logControl = new LoggingControl();
                    DateAndTime dateTime = new DateAndTime();
                    Name name = new Name();

                    // Date and time both take the same DateTime.Now reading.
                    dateTime.LoggerDate.Value = dateTime.LoggerTime.Value = DateTime.Now;

                    DateTime start = DateTime.Now;
                    DateTime end = LoggingControl.MaxDate;

                    // Start and end go both into the command sent below and into the config's own
                    // LoggingControl, before ProgramTo runs, so the config passed to later loggers
                    // carries the latest window.
                    logControl.LoggingStartDate = config.LoggingControl.LoggingStartTime = start;
                    logControl.LoggingEndDate = config.LoggingControl.LoggingEndTime = end;

                    // Each logger's site name becomes the text of its own serial number.
                    name.SiteName.Value = vm.Device.LoggerInformation.SerialNumber.Value.ToString();
                    
                    // Program Logger
                    config.ProgramTo(vm.Device, changesOnly: false, preserveUniqueFields: true);

                    // These three commands follow ProgramTo, so their values are written after the
                    // bulk configuration.
                    vm.Device.SendCommand(name, CommandFormat.Normal, true);
                    vm.Device.SendCommand(dateTime, CommandFormat.Normal, true);
                    vm.Device.SendCommand(logControl, CommandFormat.Normal, true);

                    vm.State = LoggerProcessState.Success;
                }
                catch (XapCommandException e)
                {
                    Log.Error(TAG, "Error encountered performing batch read program", e);
                    vm.State = LoggerProcessState.Failed;
                }
            }, TaskCreationOptions.AttachedToParent);
        }

        /// <summary>
        /// Starts one programming task per device from inside an outer task; because
        /// BatchProgramAsync uses AttachedToParent, the returned task completes only after every
        /// child task has finished.
        /// </summary>
        private static Task BatchProgramAllAsync(IEnumerable<BatchDeviceViewModel> devices, XapConfig config)
        {
            return Task.Factory.StartNew(() =>
               {
                   //Need to copy array because another task
                   //may cancel iteration by modifying original enumerable
                   foreach (var device in devices.ToArray())
                   {
                       BatchProgramAsync(device, config);
                   }
               });
        }

        /// <summary>
        /// Decides by state: a Busy entry becomes Failed and stays listed so reconnection retries
        /// it, a Failed entry stays as it is, and an entry in any other state is removed; the
        /// lookup here compares device objects by reference.
        /// </summary>
        private void xapDevice_Disconnected(object sender, System.EventArgs e)
        {
            XapDevice device = sender as XapDevice;
            BatchDeviceViewModel vm = this.Devices.FirstOrDefault(p => p.Device == device);

            if (vm != null)
            {
                if (vm.State != LoggerProcessState.Failed)
                {
                    if (vm.State == LoggerProcessState.Busy)
                    {
                        vm.State = LoggerProcessState.Failed;
                    }
                    else
                    {
                        this.Remove(vm);
                    }
                }
            }
        }

        /// <summary>
        /// Re-scans with isNewConnection false, so incompatible loggers already plugged in are
        /// skipped without a toast, and entries whose device object is unchanged return early.
        /// </summary>
        public override void OnNavigateTo()
        {
            base.OnNavigateTo();

            //Called when this page is navigated to, make sure we've
            //processed any devices that are already connected
            foreach (var device in Device.Manager.ConnectedDevices)
            {
                this.ProcessDevice(device, false);
            }
        }
    }
}
