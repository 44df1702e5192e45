/*
 * Device detail page that binds commands for reading the device configuration, opening the
 * programming wizard, showing the device log, reading back data and running network tests. The
 * SynchronizationContext passed to the constructor is handed on to the child pages and to the
 * config summary view model. Navigation drives the summary's life cycle. Arriving clears it and
 * starts an asynchronous refresh, and a polling timer is started once the refresh ends, but only
 * if this page is still current. Leaving stops the timer. Long-running work runs on a dedicated
 * thread or thread-pool tasks, with IsBusy set around it.
 */
namespace Xap.Application.Pages {
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using table = System.Collections.Generic.Dictionary<string, string>;

    using Valmebex.MVVM;
    using Valmebex.MVVM.Messaging;
    using Valmebex.Utilities;
    using Xap.Application.EventArgs;
    using Xap.Application.Pages.Programming;
    using Xap.Application.ViewModels;
    using Xap.Foundation;

    public class ViewDevicePage : BaseDevicePage
    {
        private const string TAG = "View device Page";

        /// <summary>
        /// Kept so that pages and view models created later from background threads get the same
        /// context that was given at construction.
        /// </summary>
        private SynchronizationContext m_Context;

        // BEGIN Commands
        private RelayCommand m_NetworkTestCommand;
        /// <summary>
        /// Each command property raises PropertyChanged on assignment, so bindings pick up a
        /// command replaced after construction.
        /// </summary>
        public RelayCommand NetworkTestCommand
        {
            get { return m_NetworkTestCommand; }
            set { m_NetworkTestCommand = value; OnPropertyChanged(() => NetworkTestCommand); }
        }

        private RelayCommand m_ReadConfigCommand;
        public RelayCommand ReadConfigCommand
        {
            get { return m_ReadConfigCommand; }
            set { m_ReadConfigCommand = value; OnPropertyChanged(() => ReadConfigCommand); }
        }

        private RelayCommand m_ProgramWizardCommand;
        public RelayCommand ProgramWizardCommand
        {
            get { return m_ProgramWizardCommand; }
            set { m_ProgramWizardCommand = value; OnPropertyChanged(() => ProgramWizardCommand); }
        }

        private RelayCommand m_ShowDeviceLog;
        public RelayCommand ShowDeviceLog
        {
            get { return m_ShowDeviceLog; }
            set { m_ShowDeviceLog = value; OnPropertyChanged(() => ShowDeviceLog); }
        }

        private RelayCommand m_ReadDataCommand;
        public RelayCommand ReadDataCommand
        {
            get { return m_ReadDataCommand; }
            set { m_ReadDataCommand = value; OnPropertyChanged(() => ReadDataCommand); }
        }
        // END Commands

        // BEGIN Models
        private XapConfig m_Config = new XapConfig();

        /// <summary>
        /// Cleared and refreshed on every OnNavigateTo; its timer must be stopped in
        /// OnNavigateAway.
        /// </summary>
        private ConfigSummaryViewModel m_ConfigSummary;
        public ConfigSummaryViewModel ConfigSummary
        {
            get { return m_ConfigSummary; }
            set { m_ConfigSummary = value; OnPropertyChanged(() => ConfigSummary); }
        }

        private bool m_ShowNetworkTestBtn;
        public bool ShowNetworkTestBtn
        {
            get { return m_ShowNetworkTestBtn; }
            set { m_ShowNetworkTestBtn = value; OnPropertyChanged(() => ShowNetworkTestBtn); }
        }
        // END Models

        public ViewDevicePage(SynchronizationContext context, XapDevice device)
            : base(device)
        {
            // The page title is the device's logger type value.
            DisplayName = device.LoggerInformation.LoggerType.Value;
            m_Context = context;

            // BEGIN Command setup.
            ReadConfigCommand = new RelayCommand((p) =>
            {
                ReadConfig();
            });

            ProgramWizardCommand = new RelayCommand((p) =>
            {
                // The returned task is not awaited, so the command returns as soon as the task has
                // been queued.
                ShowStartPageAsync();
            });

            ShowDeviceLog = new RelayCommand((p) =>
            {
                // The device itself travels in the message, so whoever handles DisplayLog decides
                // which output to show.
                Mediator.PostMessage(MessageKeys.DisplayLog, new DisplayLogEventArgs("Device USB output", device));
            });

            ReadDataCommand = new RelayCommand(p =>
            {
                // Navigates synchronously on the calling thread rather than going through
                // NavToReadBackAsync.
                NavToReadBack();
            });

            NetworkTestCommand = new RelayCommand((p) =>
            {
                // A new NetworkTestsPage is built for each invocation.
                Nav.Service.NavigateTo(new NetworkTestsPage(context, device));
            });
            // END command setup.

            // BEGIN Models
            ConfigSummary = new ConfigSummaryViewModel(device, context);
            // END models
            bool IsPrimeLog = this.Device.LoggerInformation.LoggerType.ToString().Contains("PrimeLog");
            // The check is a substring match on the logger type's ToString(), so any type whose
            // text contains "PrimeLog" hides the button.
            this.ShowNetworkTestBtn = !IsPrimeLog;
        }

        /// <summary>
        /// Begins retrieving all the Device configuration values.
        /// </summary>
        private void ReadConfig()
        {
            // A dedicated thread keeps the device read off the UI thread. IsBusy stays true until
            // m_Config.From returns or throws.
            Thread thread = new Thread(() =>
            {
                Log.Message(TAG, "Started reading device config");
                IsBusy = true;
                try
                {
                    // Fills the page's m_Config from the device. On failure only the exception
                    // message is logged, and the exception does not leave the thread.
                    m_Config.From(this.Device);
                    Log.Message(TAG, "Finished reading device config");
                }
                catch (Exception ex)
                {
                    Log.Message(TAG, "Reading device config failed: " + ex.Message);
                }
                finally
                {
                    IsBusy = false;
                }
            });
            // The name shows up in debuggers and thread dumps.
            thread.Name = "Read device config";
            thread.Start();
        }

        private Task ShowStartPageAsync()
        {
            // A cold Task followed by Start() runs the body on the thread pool. The
            // ProgrammingPage is therefore constructed off the UI thread, using the captured
            // context.
            Task thread = new Task(() =>
            {
                IsBusy = true;
                ProgrammingPage p = new ProgrammingPage(Device, m_Context);
                Nav.Service.NavigateTo(p);
                IsBusy = false;
            });
            thread.Start();
            return thread;
        }

        private Task NavToReadBackAsync()
        {
            // Same pattern as ShowStartPageAsync, wrapping the synchronous NavToReadBack with
            // IsBusy.
            Task thread = new Task(() =>
            {
                IsBusy = true;
                NavToReadBack();
                IsBusy = false;
            });
            thread.Start();
            return thread;
        }

        private void NavToReadBack()
        {
            // The page comes from ReadManyPage.GetPage rather than a constructor, and only the
            // captured context is passed in.
            Nav.Service.NavigateTo(ReadManyPage.GetPage(m_Context));
        }

        public override void OnNavigateTo()
        {
            // Clearing first removes values left over from the previous visit while the refresh
            // runs.
            ConfigSummary.Clear();

            var task = ConfigSummary.UpdateValuesAsync();
            // The continuation is attached before Start(), which requires UpdateValuesAsync to
            // return an unstarted task. It runs whether the refresh succeeds or fails.
            task.ContinueWith(p =>
            {
                // If the user navigated away during the refresh, the timer is not started, so
                // OnNavigateAway's StopTimer is not needed to undo it.
                if (this.Equals(Nav.Service.CurrentItem))
                {
                    ConfigSummary.StartTimer();
                }
            });
            task.Start();

            base.OnNavigateTo();
        }

        public override void OnNavigateAway()
        {
            ConfigSummary.StopTimer();
            base.OnNavigateAway();
        }
    }
}
