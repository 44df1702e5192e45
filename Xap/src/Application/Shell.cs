using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Windows;
using Xap.Properties;
using Xap.Application.Pages;
using Xap.Application.EventArgs;
using Xap.Foundation;
using Xap.Foundation.Communications;
using Valmebex.Utilities;
using Valmebex.Data;
using Valmebex.MVVM;
using Valmebex.MVVM.Messaging;

namespace Xap.Application
{
    /// <summary>
    /// Main UI Shell
    /// </summary>
    public class Shell : ViewModel
    {
        #region build configs
        private TestPage m_TestPage = new TestPage();
        #endregion
        /// <summary>
        /// all hotlinks that are shown in the main menu list, by context type
        /// </summary>
        Dictionary<XapDevice, Hotlink> m_LoggerHotlinks = new Dictionary<XapDevice, Hotlink>();

        public XapDevice device;

        private const int DATA_VIEW_TARGET = 5;

        private const string TAG = "App Shell";

        Page m_CurrentPage;
        /// <summary>
        /// Current page being displayed
        /// </summary>
        public Page CurrentPage
        {
            get { return m_CurrentPage; }
            set { m_CurrentPage = value; OnPropertyChanged(() => CurrentPage); }
        }
        Page m_PreviousPage;
        /// <summary>
        /// Last page that was displayed 
        /// </summary>
        public Page PreviousPage
        {
            get { return m_PreviousPage; }
            set { m_PreviousPage = value; OnPropertyChanged(() => PreviousPage); }
        }
        bool m_IsGettingDataViews;
        /// <summary>
        /// True when getting data views from database
        /// </summary>
        public bool IsGettingDataViews
        {
            get { return m_IsGettingDataViews; }
            set { m_IsGettingDataViews = value; OnPropertyChanged(() => IsGettingDataViews); }
        }
        ViewModelCollection<Toast> m_Toasts;
        /// <summary>
        /// Collection of toasts that aer being shown in the queue
        /// </summary>
        public ViewModelCollection<Toast> Toasts
        {
            get => m_Toasts;
            set { m_Toasts = value; OnPropertyChanged(() => Toasts); }
        }

        ViewModelCollection<Hotlink> m_Hotlinks;
        /// <summary>
        /// Collection of hotlins for applciation functions.
        /// </summary>
        public ViewModelCollection<Hotlink> DeveloperHotlinks
        {
            get => m_Hotlinks;
            set { m_Hotlinks = value; OnPropertyChanged(() => DeveloperHotlinks); }
        }
        ViewModelCollection<DataViewHotlink> m_DataViewHotlinks;
        /// <summary>
        /// Collection of hotlinks that show recent data views.
        /// </summary>
        public ViewModelCollection<DataViewHotlink> DataViewHotlinks
        {
            get => m_DataViewHotlinks;
            set { m_DataViewHotlinks = value; OnPropertyChanged(() => DataViewHotlinks); }
        }
        ViewModelCollection<DeviceHotlink> m_DeviceHotlinks;
        /// <summary>
        /// Collection of hotlinks that navigate to PrimeProbe devices
        /// </summary>
        public ViewModelCollection<DeviceHotlink> DeviceHotlinks
        {
            get => m_DeviceHotlinks;
            set { m_DeviceHotlinks = value; OnPropertyChanged(() => DeviceHotlinks); }
        }

        CommandViewModel m_CreateDataViewCommand;
        /// <summary>
        /// Command to create a data view
        /// </summary>
        public CommandViewModel CreateDataViewCommand
        {
            get => m_CreateDataViewCommand;
            set { m_CreateDataViewCommand = value; OnPropertyChanged(() => CreateDataViewCommand); }
        }
        CommandViewModel m_SettingsCommand;
        /// <summary>
        /// Command that opens settings page
        /// </summary>
        public CommandViewModel SettingsCommand
        {
            get => m_SettingsCommand;
            set { m_SettingsCommand = value; OnPropertyChanged(() => SettingsCommand); }
        }
        CommandViewModel m_AboutCommand;
        /// <summary>
        /// Command that opens about page
        /// </summary>
        public CommandViewModel AboutCommand
        {
            get => m_AboutCommand;
            set { m_AboutCommand = value; OnPropertyChanged(() => AboutCommand); }
        }
        RelayCommand m_About;
        /// <summary>
        /// Command that opens the about page
        /// </summary>
        public RelayCommand About
        {
            get => m_About;
            set { m_About = value; OnPropertyChanged(() => About); }
        }
        RelayCommand m_NavigateBackCommand;
        /// <summary>
        /// Command that navigates the app back one level
        /// </summary>
        public RelayCommand NavigateBackCommand
        {
            get => m_NavigateBackCommand;
            set { m_NavigateBackCommand = value; OnPropertyChanged(() => NavigateBackCommand); }
        }
        CommandViewModel m_ReadBackAllCommand;
        /// <summary>
        /// Int read back mode read all command
        /// </summary>
        public CommandViewModel ReadBackAllCommand
        {
            get => m_ReadBackAllCommand;
            set { m_ReadBackAllCommand = value; OnPropertyChanged(() => ReadBackAllCommand); }
        }
        IShellView m_ShellView;
        /// <summary>
        /// visual layer
        /// </summary>
        public IShellView ShellView
        {
            get => m_ShellView;
            set { m_ShellView = value; OnPropertyChanged(() => ShellView); }
        }
        /// <summary>
        /// Initialises a new instance of the <see cref="Shell" /> class.
        /// </summary>
        /// <param name="shellview">The shellview, visual layer</param>
        /// <exception cref="System.ArgumentNullException">shellview</exception>
        public Shell(IShellView shellview)
        {
            // Every child collection and command below needs ShellView.Context, so a null view is
            // rejected before anything is built.
            if (shellview == null)
                throw new ArgumentNullException(this.GetMemberNameFromExpression(() => shellview));

            // set commands
            ShellView = shellview;
            About = new RelayCommand(p => Nav.Service.NavigateTo(new AboutPage(ShellView.Context), true));

            // child view models
            Toasts = new ViewModelCollection<Toast>(shellview.Context);
            DeveloperHotlinks = new ViewModelCollection<Hotlink>(ShellView.Context);
            DataViewHotlinks = new ViewModelCollection<DataViewHotlink>(ShellView.Context);
            DeviceHotlinks = new ViewModelCollection<DeviceHotlink>(ShellView.Context);
            // Runs after the collections are created, because it clears and fills
            // DeveloperHotlinks and starts loading DataViewHotlinks.
            SetupHotlinks();

            // navigation commands
            NavigateBackCommand = new RelayCommand(p => { Nav.Service.NavigateBack(); }, p => Nav.Service.HasHistory);
        }
        /// <summary>
        /// Sets up all application hotlinks.
        /// </summary>
        private void SetupHotlinks()
        {
            #region developer stuff
            // set up hotlinks depending on current mode
            DeveloperHotlinks.Clear();

            if (CommandLine.IsDeveloperMode)
            {
                DeveloperHotlinks.Add(new Hotlink()
                {
                    DisplayName = "Show log",
                    Description = "Displays the application log",
                    Command = new RelayCommand(p =>
                    {
                        // Stays null when the output provider cannot give history, so the log
                        // display gets no earlier content.
                        IEnumerable<string> history = null;
                        if (Log.OutputProvider.CanProvideHistory)
                        {
                            // Only the last 200 log entries are passed to the display.
                            history = Log.OutputProvider.GetLogHistory(200);
                        }
                        Mediator.PostMessage(MessageKeys.DisplayLog, new DisplayLogEventArgs("Application Log", Log.OutputProvider) { Content = history });
                    })
                });
            }
            #endregion

            #region create data view

            CreateDataViewCommand = new CommandViewModel()
            {
                DisplayName = Resources.sCreateView,
                Description = Resources.sCreateViewTip,
                Command = new RelayCommand(p => { HotlinkNavigate(new CreateDataViewPage(ShellView.Context)); })
            };

            #endregion

            #region settings

            SettingsCommand = new CommandViewModel() { DisplayName = Resources.sSettings, Description = Resources.sSettingsTip, Command = new RelayCommand(
                        p => Nav.Service.NavigateTo(new SettingsPage(ShellView.Context), true)) };

            #endregion

            #region read back all

            ReadBackAllCommand = new CommandViewModel() { DisplayName = Resources.sLocalReadBackPage_ReadBackAll, Command = new RelayCommand(p => Nav.Service.NavigateTo(ReadManyPage.GetPage(ShellView.Context), true)) };
            #endregion

            // The change handler is attached only once the first load has finished, so the initial
            // fill does not start a second load.
            GetDataViewsAsync(true).ContinueWith(t =>
            {
                DataViewHotlinks.CollectionChanged += DataViewHotlinks_CollectionChanged;
            });
        }

        private void DataViewHotlinks_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The handler unhooks itself before the refill, because GetDataViews adds to
            // DataViewHotlinks and would otherwise raise this event again for its own additions
            // and loop.
            DataViewHotlinks.CollectionChanged -= DataViewHotlinks_CollectionChanged;

            // The refill runs without the busy flag, so the busy indicator is only shown for the
            // first load at startup.
            GetDataViewsAsync(false).ContinueWith(t =>
            {
                // Re-attached only after the refill task finishes, so changes made while it runs
                // do not start another refill.
                DataViewHotlinks.CollectionChanged += DataViewHotlinks_CollectionChanged;
            });
        }

        /// <summary>
        /// set up the data view hotlinks asynchronously
        /// </summary>
        private System.Threading.Tasks.Task GetDataViewsAsync(bool indicateBusy)
        {
            // Runs on a pool thread, so the database read does not block the UI. The hotlink
            // collection and IsGettingDataViews are changed from that thread.
            return System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    GetDataViews(indicateBusy);
                });
        }

        private void GetDataViews(bool indicateBusy)
        {
            // When indicateBusy is true, IsGettingDataViews stays true for the whole load. The
            // finally block clears it even if the database call throws.
            if (indicateBusy)
                IsGettingDataViews = true;

            // get all existing data views from the database and add hotlinks
            try
            {
                // get the top 5 new views;
                using (var adapter = Database.GetNewAdapter())
                {
                    List<DView> views = adapter.GetDataViews();
                    // Newest views come first because ID is sorted descending; views with a null
                    // or empty IncludedLoggingFunctions list are never offered as hotlinks.
                    IEnumerable<DView> orderedViews = views.OrderByDescending(v => v.ID).Where(v => v.IncludedLoggingFunctions != null && v.IncludedLoggingFunctions.Any());

                    if (orderedViews != null)
                    {
                        // Takes only the slots still free below DATA_VIEW_TARGET, skipping as many
                        // views as are already listed. Example: with 2 hotlinks shown,
                        // Skip(2).Take(3) adds the 3rd to 5th newest views. If the list already
                        // holds 5 or more, Take gets zero or a negative count and nothing is
                        // added.
                        var topDViews = orderedViews.Skip(DataViewHotlinks.Count).Take(DATA_VIEW_TARGET - DataViewHotlinks.Count);
                        IEnumerable<DataViewHotlink> topViews = topDViews.Select((p) => new DataViewHotlink(p, ShellView.Context));
                        if (topViews != null)
                            DataViewHotlinks.AddRange(topViews);
                        else
                            Log.Error(TAG, "Failed to get the top recent views");
                    }
                    else
                        Log.Error(TAG, "no views found to load");
                }


            }
            catch (Exception e)
            {
                // Any failure is logged and swallowed, so startup goes on with whatever hotlinks
                // were already added.
                Log.Error(TAG, "Failed to get data views.", e);
            }
            finally
            {
                if (indicateBusy)
                    IsGettingDataViews = false;
            }

        }

        /// <summary>
        /// Clears navigation history and navigates to a destination.
        /// </summary>
        /// <param name="destination">The destination.</param>
        private void HotlinkNavigate(Page destination)
        {
            // History is cleared first, so a hotlink always starts a new navigation root and
            // NavigateBackCommand has nothing to go back to.
            Nav.Service.ClearHistory();
            Nav.Service.NavigateTo(destination, true);
        }
        public void Test()
        {

        }
        /// <summary>
        /// Called once by <see cref="App"/> when startup completed
        /// </summary>
        public void Start()
        {
            Mediator.Register(MessageKeys.AppStarted, Test);
            Mediator.Register(MessageKeys.AppStarted, Test);
            // The home page is shown before the services start, so the UI is up even if a service
            // below fails.
            Nav.Service.NavigateTo(new HomePage(), true);

            Log.Message(TAG, "Application initialising.");
            #region app services
            // settings
            try
            {
                // Settings load before the USB, SMS and FTP services start.
                Settings.Load();
            }
            catch (Exception e)
            {
                Log.Error(TAG, "Failed to load settings.");
                Log.Error(TAG, e);
            }
            // start loggers opening on USB ports.
            try
            {
                Device.Manager.Start();
            }
            catch (Exception e)
            {
                Log.Error(TAG, "Failed to start USB devices.");
                Log.Error(TAG, e);
            }
            // start sms server
            try
            {
                SMS.Start();
            }
            catch (Exception e)
            {
                Log.Error(TAG, "Failed to start SMS.");
                Log.Error(TAG, e);
            }
            // start ftp server
            try
            {
                FTP.Start();
            }
            catch (Exception e)
            {
                Log.Error(TAG, "Failed to start FTP.");
                Log.Error(TAG, e);
            }
            #endregion
            Log.Message(TAG, "Application initialised.");

        }
        /// <summary>
        /// Called once by <see cref="App"/> before application destroyed.
        /// </summary>
        public void Stop()
        {
            Log.Message(TAG, "Application stopping.");
            // Services stop in the same order they were started.
            Device.Manager.Stop(true);
            SMS.Stop();
            FTP.Stop();
            Log.Message(TAG, "Application stopped.");

        }

        #region message sinks

        /// <summary>
        /// Navigate events to transition between pages
        /// </summary>
        [MediatorMessageSink(MessageKeys.Navigate)]
        public void OnNavigate(NavigationArgs<Page> args)
        {
            Log.Message(GetType().ToString(), string.Format("Navigating from {0} to {1}.", CurrentPage, args.Destination));

            // cleanup the outgoing page.
            if (CurrentPage is DataViewPage)
            {
                DataViewPage p = (DataViewPage)CurrentPage;
                p.ChartViewModel.PlotModel = null;
            }

            // setup the destination page.
            if (args.Destination is DataViewPage)
            {
                DataViewPage p = (DataViewPage)args.Destination;
                // A null PlotModel marks a page that is new or was cleared on leaving, so its
                // chart is rebuilt and its data loaded again. A page that still has a model is
                // shown as it is.
                if (p.ChartViewModel.PlotModel == null)
                {
                    p.ChartViewModel.PlotModel = new OxyPlot.PlotModel();
                    p.ChartViewModel.SetupModel();
                    p.InitAsync();
                }
            }


            // navigate ui
            PreviousPage = CurrentPage;
            CurrentPage = args.Destination;
        }
        /// <summary>
        /// Sink for device connected event
        /// </summary>
        /// <param name="e">The connection arguments holding the device.</param>
        [MediatorMessageSink(MessageKeys.LoggerConnected)]
        public void DeviceConnected(XapDevice.ConnectionArgs e)
        {
            // add the device to the main menu
            DeviceHotlink deviceHotlink = new DeviceHotlink(ShellView.Context, e.Device);
            DeviceHotlinks.Add(deviceHotlink);

            // display the device connected page
            var devicePage = new ViewDevicePage(ShellView.Context, e.Device as XapDevice);
            Nav.Service.NavigateTo(devicePage, true);
        }

        /// <summary>
        /// Sink for PrimeProbe device connected event.
        /// </summary>
        /// <param name="e">The <see cref="PrimeProbeConnectionEventArgs"/> instance containing the event data.</param>
        [MediatorMessageSink(MessageKeys.PrimeProbeConnected)]
        public void PrimeProbeDeviceConnected(PrimeProbeConnectionEventArgs e)
        {
            DeviceHotlink hlink = new DeviceHotlink(ShellView.Context, e.Device);
            // add only if valid
            if (hlink.Command != null) DeviceHotlinks.Add(hlink);
        }

        /// <summary>
        /// Sink for PrimeProbe device disconnected event.
        /// </summary>
        /// <param name="e">The <see cref="PrimeProbeConnectionEventArgs"/> instance containing the event data.</param>
        [MediatorMessageSink(MessageKeys.PrimeProbeDisconnected)]
        public void PrimeProbeDisconnected(PrimeProbeConnectionEventArgs e)
        {
            // Matches on serial number, so only the first hotlink with that serial is closed.
            // Logger hotlinks have no PrimeProbeDevice and never match.
            DeviceHotlink hlink = DeviceHotlinks.FirstOrDefault(p => p.PrimeProbeDevice?.SerialNumber == e.Device.SerialNumber);
            if (hlink != null)
                hlink.Close();
        }

        /// <summary>
        /// Sink for new data view event
        /// </summary>
        /// <param name="view">The view.</param>
        [MediatorMessageSink(MessageKeys.NewDataView)]
        public void OnNewDataView(DView view)
        {
            // add to the main menu as most recent
            DataViewHotlinks.Insert(0, new DataViewHotlink(view, ShellView.Context));
        }

        /// <summary>
        /// Sink for toast messages
        /// </summary>
        /// <param name="toast">The toast.</param>
        [MediatorMessageSink(MessageKeys.ShowToast)]
        public void OnShowToast(Toast toast)
        {
            Toasts.Add(toast);
            // Started only after being added, so the toast is already in the visible queue when
            // its timer begins.
            toast.Start();
        }
        #endregion
    }
}
