/*
 * Backs a page that runs network strength, signal strength, SMS and FTP tests on the device held
 * in _device. Each input, flag and result is a property that raises a change notification, and
 * each action is a RelayCommand built in the constructor. Commands hand their work to a new
 * thread, a thread-pool item or a System.Threading.Timer. These send command objects through
 * _device.SendCommand and then write the bound properties from those background threads. The
 * network test polls NetworkResults until a final status arrives and copies the rows into Results
 * through GetResults. The signal test only starts the run on the device and counts down, and its
 * results are fetched later through GetSigTestResults.
 */
using System;
using System.Linq;
using System.ComponentModel;
using Valmebex.Utilities;
using Valmebex.MVVM;
using Valmebex.MVVM.Messaging;
using Xap.Foundation;
using System.Threading;
using Xap.Foundation.Commands;
using System.Windows;

namespace Xap.Application.Pages
{
    class NetworkTestsPage: Page
    {

        /// <summary>
        /// Tag passed to Log.Error on every failure path in the page.
        /// </summary>
        private const string TAG = "Network and Signal Test Page";

        /// <summary>
        /// Set by GetResults from the StartTime of the same NetworkResults reply that supplied the
        /// rows, formatted through a resource string.
        /// </summary>
        string _networkTestDate;
        /// <summary>
        /// Date of network test which will appear at the top of results.
        /// </summary>
        public string NetworkTestDate
        {
            get
            {
                return _networkTestDate;
            }

            set
            {
                _networkTestDate = value;
                OnPropertyChanged(() => this.NetworkTestDate);
            }
        }

        /// <summary>
        /// Set true by DoAsyncTest and AsyncSignalTest before their threads start. Cleared by
        /// DoTest on a Finished or Aborted status or an exception, by DoSignalTest when the test
        /// send fails, by the signal countdown when time runs out, and by CancelSigTest.
        /// </summary>
        bool _isBusyTesting;
        /// <summary>
        /// True if a test is being performed.  Will show a load spinner.
        /// </summary>
        public bool IsBusyTesting
        {
            get
            {
                return _isBusyTesting;
            }

            set
            {
                _isBusyTesting = value;
                OnPropertyChanged(() => this.IsBusyTesting);
            }
        }

        /// <summary>
        /// Replaced by GetSignalTestResults with a SignalResults wrapped around the queried
        /// SignalStrengthResults.
        /// </summary>
        SignalResults _result;
        /// <summary>
        /// The results object for a signal strength test.
        /// </summary>
        public SignalResults TestResults
        {
            get
            {
                return _result;
            }

            set
            {
                _result = value;
                OnPropertyChanged(() => this.TestResults);
            }
        }

        /// <summary>
        /// Written from timer callbacks and worker threads: the network countdown, the busy text
        /// while polling, and the signal test's delay and progress text.
        /// </summary>
        string m_BusyTestComment;
        /// <summary>
        /// The message that will display underneath the testing spinny thing.
        /// </summary>
        public string BusyTestingComment
        {
            get
            {
                return m_BusyTestComment;
            }

            set
            {
                m_BusyTestComment = value;
                OnPropertyChanged(() => this.BusyTestingComment);
            }
        }

        RelayCommand _startNetTestCommand;
        /// <summary>
        /// Executes DoAsyncTest() and sends a command to the device.
        /// </summary>
        public RelayCommand StartNetTest
        {
            get
            {
                return _startNetTestCommand;
            }

            set
            {
                _startNetTestCommand = value;
                OnPropertyChanged(() => this.StartNetTest);
            }
        }

        /// <summary>
        /// Only sets HaveSigResults to false; nothing is sent to the device.
        /// </summary>
        RelayCommand _closeSigResults;
        public RelayCommand CloseSigResults
        {
            get
            {
                return _closeSigResults;
            }

            set
            {
                _closeSigResults = value;
                OnPropertyChanged(() => this.CloseSigResults);
            }
        }

        RelayCommand _closeNetResults;
        /// <summary>
        /// Sets the HaveResults of the network tests to false and hides
        /// the network results.
        /// </summary>
        public RelayCommand CloseNetResults
        {
            get
            {
                return _closeNetResults;
            }

            set
            {
                _closeNetResults = value;
                OnPropertyChanged(() => this.CloseNetResults);
            }
        }

        /// <summary>
        /// Backs CancelTest. sendAbort only raises Abrt, so it has an effect only while DoTest's
        /// loop is running and checking that flag.
        /// </summary>
        RelayCommand _close;
        /// <summary>
        /// Executes the sendAbort() method
        /// </summary>
        public RelayCommand CancelTest
        {
            get
            {
                return _close;
            }

            set
            {
                _close = value;
                OnPropertyChanged(() => this.CancelTest);
            }
        }

        RelayCommand _cancelSigTest;
        /// <summary>
        /// Sends an abort command to the device and stops the signal test countdown.
        /// </summary>
        public RelayCommand CancelSigTest
        {
            get
            {
                return _cancelSigTest;
            }

            set
            {
                _cancelSigTest = value;
                OnPropertyChanged(() => this.CancelSigTest);
            }
        }

        RelayCommand _startSignalTest;
        /// <summary>
        /// Executes AsyncSignalTest(), which sets up and sends a command to start the signal test.
        /// </summary>
        public RelayCommand StartSignalTest
        {
            get
            {
                return _startSignalTest;
            }

            set
            {
                _startSignalTest = value;
                OnPropertyChanged(() => this.StartSignalTest);
            }
        }

        RelayCommand _getNetTestResults;
        /// <summary>
        /// Executes GetAsyncResults, which gets the results of a network strength test
        /// from the pump.
        /// </summary>
        public RelayCommand GetNetTestResults
        {
            get
            {
                return _getNetTestResults;
            }

            set
            {
                _getNetTestResults = value;
                OnPropertyChanged(() => this.GetNetTestResults);
            }
        }

        RelayCommand _getSigTestResults;
        /// <summary>
        /// Executes GetAsyncSignalTestResults
        /// </summary>
        public RelayCommand GetSigTestResults
        {
            get
            {
                return _getSigTestResults;
            }

            set
            {
                _getSigTestResults = value;
                OnPropertyChanged(() => this.GetSigTestResults);
            }
        }

        /// <summary>
        /// Created once in the constructor with the context passed in. GetResults clears and
        /// refills this instance rather than replacing it, so bindings keep pointing at the same
        /// collection.
        /// </summary>
        ContextCollection<NetworkResult> _results;
        /// <summary>
        /// A collection of NetworkResults.  Shows the results of a completed network
        /// strength test, which will populate the results table.
        /// </summary>
        public ContextCollection<NetworkResult> Results
        {
            get
            {
                return _results;
            }

            set
            {
                _results = value;
                OnPropertyChanged(() => this.Results);
            }
        }

        /// <summary>
        /// Set true only by GetResults after rows were copied; DoAsyncTest and CloseNetResults set
        /// it false.
        /// </summary>
        bool _haveResults;
        /// <summary>
        /// True if the results of a network strength test have been retrieved.
        /// </summary>
        public bool HaveResults
        {
            get
            {
                return _haveResults;
            }

            set
            {
                _haveResults = value;
                OnPropertyChanged(() => this.HaveResults);
            }
        }

        bool _isSignalTest;
        /// <summary>
        /// True if a signal strength test is currently in progress.  Certain parts of the GUI will
        /// change depending on whether a signal strength test is in progress.
        /// </summary>
        public bool IsSignalTest
        {
            get
            {
                return _isSignalTest;
            }

            set
            {
                _isSignalTest = value;
                OnPropertyChanged(() => this.IsSignalTest);
            }
        }

        bool _isNetworkTest;
        /// <summary>
        /// True if a network strength test is currently in progress.  Certain parts of the GUI will
        /// change depending on whether a network strength test is in progress.
        /// </summary>
        public bool IsNetTest
        {
            get
            {
                return _isNetworkTest;
            }

            set
            {
                _isNetworkTest = value;
                OnPropertyChanged(() => this.IsNetTest);
            }
        }

        /// <summary>
        /// Filled from the Name of a HomeNetwork command sent after the signal results query.
        /// </summary>
        string _networkName;
        public string NetworkName
        {
            get
            {
                return _networkName;
            }

            set
            {
                _networkName = value;
                OnPropertyChanged(() => this.NetworkName);
            }
        }

        /// <summary>
        /// Set true by GetSignalTestResults once both the results query and the HomeNetwork query
        /// succeed; cleared by AsyncSignalTest and CloseSigResults.
        /// </summary>
        bool _haveSigResults;
        public bool HaveSigResults
        {
            get
            {
                return _haveSigResults;
            }

            set
            {
                _haveSigResults = value;
                OnPropertyChanged(() => this.HaveSigResults);
            }
        }

        /// <summary>
        /// Text from SignalStrengthResults.GetSignalStrengthMessage, assigned just after
        /// HaveSigResults turns true.
        /// </summary>
        string m_SigStrengthMessage;
        public string SigStrengthMessage
        {
            get
            {
                return m_SigStrengthMessage;
            }

            set
            {
                m_SigStrengthMessage = value;
                OnPropertyChanged(() => this.SigStrengthMessage);
            }
        }

        /// <summary>
        /// Appended to "SMS:" to form the message command in DoSMSTest; a null value yields just
        /// the prefix.
        /// </summary>
        string _smsNumber;
        public string SMSPhoneNumber
        {
            get
            {
                return _smsNumber;
            }

            set
            {
                _smsNumber = value;
                OnPropertyChanged(() => this.SMSPhoneNumber);
            }
        }

        /// <summary>
        /// Copied, together with ServerAddress and Password, into the FTPConfigure command by
        /// DoGPRSTest.
        /// </summary>
        string m_FTPUserName;
        public string FTPUserName
        {
            get
            {
                return m_FTPUserName;
            }

            set
            {
                m_FTPUserName = value;
                OnPropertyChanged(() => this.FTPUserName);
            }
        }

        string m_ServerAddress;
        public string ServerAddress
        {
            get
            {
                return m_ServerAddress;
            }

            set
            {
                m_ServerAddress = value;
                OnPropertyChanged(() => this.ServerAddress);
            }
        }

        string m_Password;
        public string Password
        {
            get
            {
                return m_Password;
            }

            set
            {
                m_Password = value;
                OnPropertyChanged(() => this.Password);
            }
        }

        RelayCommand _startSMSTest;
        public RelayCommand StartSMSTest
        {
            get
            {
                return _startSMSTest;
            }

            set
            {
                _startSMSTest = value;
                OnPropertyChanged(() => this.StartSMSTest);
            }
        }

        RelayCommand _startGPRSTest;
        public RelayCommand StartGPRSTest
        {
            get
            {
                return _startGPRSTest;
            }

            set
            {
                _startGPRSTest = value;
                OnPropertyChanged(() => this.StartGPRSTest);
            }
        }

        /// <summary>
        /// Held true for three seconds by ShowSMSTestMsg, which runs on its own thread after the
        /// SMS command was sent.
        /// </summary>
        bool _showSMSTestMessage;
        public bool ShowSMSTestMessage
        {
            set
            {
                _showSMSTestMessage = value;
                OnPropertyChanged(() => this.ShowSMSTestMessage);
            }
            get
            {
                return _showSMSTestMessage;
            }
        }

        /// <summary>
        /// Held true for three seconds by ShowGPRSTestMsg after the FTP message command was sent.
        /// </summary>
        bool _showGPRSTestMessage;
        public bool ShowGPRSTestMessage
        {
            set
            {
                _showGPRSTestMessage = value;
                OnPropertyChanged(() => this.ShowGPRSTestMessage);
            }
            get
            {
                return _showGPRSTestMessage;
            }
        }

        bool _enableDifferentFTPCredentials;
        public bool EnableDifferentFTPCredentials
        {
            set
            {
                _enableDifferentFTPCredentials = value;
                OnPropertyChanged(() => this.EnableDifferentFTPCredentials);
            }
            get
            {
                return _enableDifferentFTPCredentials;
            }
        }

        /// <summary>
        /// Seconds between samples. DoSignalTest multiplies it by SampleCount for the countdown and
        /// sends it through Convert.ToByte, which throws OverflowException outside 0 to 255.
        /// </summary>
        int _intervalBtwSamples = 10;
        /// <summary>
        /// Time _intervalBtwSamples between samples.
        /// </summary>
        public int IntervalBtwSamples
        {
            get
            {
                return _intervalBtwSamples;
            }

            set
            {
                _intervalBtwSamples = value;
                OnPropertyChanged(() => this.IntervalBtwSamples);
            }
        }

        /// <summary>
        /// Also sent as a byte, so it must fit 0 to 255. With the defaults, 30 samples times 10
        /// seconds give 300 seconds of sampling.
        /// </summary>
        int _sampleCount = 30;
        /// <summary>
        /// Number of _sampleCount to be taken during the signal test.
        /// </summary>
        public int SampleCount
        {
            get
            {
                return _sampleCount;
            }

            set
            {
                _sampleCount = value;
                OnPropertyChanged(() => this.SampleCount);
            }
        }

        /// <summary>
        /// Seconds the device waits before sampling. It also drives the start-delay countdown; at
        /// 0, DoSignalTest starts no timer, so nothing in that method clears the busy flags.
        /// </summary>
        ushort _sigTestDelay = 60;
        public ushort SigTestDelay
        {
            get
            {
                return _sigTestDelay;
            }

            set
            {
                _sigTestDelay = value;
                OnPropertyChanged(() => this.SigTestDelay);
            }
        }

        /// <summary>
        /// Seconds of countdown before DoTest begins polling. DoTest writes it into the NetworkTest
        /// Delay through Convert.ToInt16.
        /// </summary>
        int _netTestDelay = 10;
        public int NetTestdelay
        {
            get
            {
                return _netTestDelay;
            }

            set
            {
                _netTestDelay = value;
                OnPropertyChanged(() => this.NetTestdelay);
            }
        }
        
        /// <summary>
        /// Device that every command on this page is sent to, from the UI thread, worker threads
        /// and the thread pool alike.
        /// </summary>
        XapDevice _device;

        /// <summary>
        /// Contains all of the data for a network test.
        /// </summary>
        NetworkTest _netTest;

        /// <summary>
        /// Written by the countdown timer's thread and read by DoTest's loop. volatile makes each
        /// pass of the loop read the current value instead of a cached one.
        /// </summary>
        volatile bool inCountDown;

        /// <summary>
        /// Raised by sendAbort and reset by DoTest after the test command is sent. While it is
        /// true, every pass of DoTest's loop sends an Abort.
        /// </summary>
        bool Abrt;

        /// <summary>
        /// Signal test countdown, kept in a field so CancelSigTest can stop it. Each signal test
        /// started with a nonzero delay replaces it.
        /// </summary>
        Timer testTimer;

        
        /// <summary>
        /// Creates a new network tests page.  Context must be the current synchronization context
        /// from the parent window.
        /// </summary>
        /// <param name="context"></param>
        public NetworkTestsPage(SynchronizationContext context, XapDevice device)
		{
            this.DisplayName = Properties.Resources.sNetworktestPage_Header;
            _device = device;

            // One NetworkTest is reused for every run; DoAsyncTest passes it to DoTest, which
            // overwrites its Delay each time.
            _netTest = new NetworkTest();

            NetworkResults NWRS = new NetworkResults();
            
            //This is the will be the reults that the pump will report, set to #initially
            //but will be changed based on the return.

            this.StartNetTest = new RelayCommand(p => this.DoAsyncTest());

            this.StartSignalTest = new RelayCommand(p => this.AsyncSignalTest());

            this.GetNetTestResults = new RelayCommand(p => this.GetAsyncResults());

            this.Results = new ContextCollection<NetworkResult>(context);

            this.CancelTest = new RelayCommand(p => this.sendAbort());
            this.GetSigTestResults = new RelayCommand(p => this.GetAsyncSignalTestResults());
            this.StartSMSTest = new RelayCommand(p => this.DoSMSTest());
            this.StartGPRSTest = new RelayCommand(p => this.DoGPRSTest());
            this.CloseSigResults = new RelayCommand(p => this.HaveSigResults = false);
            this.CloseNetResults = new RelayCommand(p => this.HaveResults = false);
            // Unlike CancelTest, this acts at once on the calling thread. It sends Abort, clears
            // the busy flags and stops the countdown so its callback stops rewriting
            // BusyTestingComment and clearing flags.
            this.CancelSigTest = new RelayCommand(p =>
                {
                    Abort cancel = new Abort();
                    _device.SendCommand(cancel, CommandFormat.Normal, true);
                    this.IsBusyTesting = false;
                    this.IsSignalTest = false;
                    if (testTimer != null) {
                        // An infinite due time and period stop the timer without
                        // disposing it, so the same instance can be stopped again safely.
                        testTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    }
                });
		}
        private void sendAbort() {
            Abrt = true;
        }

        private void GetAsyncResults()
        {
            // Runs on a thread-pool thread. A failed query is only logged and GetResults still
            // runs on whatever Res holds, which shows the toast if there are no rows.
            ThreadPool.QueueUserWorkItem(p =>
            {
                NetworkResults Res = new NetworkResults();

                try
                {
                    _device.SendCommand(Res, CommandFormat.Query, true);
                }
                catch(Exception ex)
                {
                    Log.Error(TAG, ex);
                }

                GetResults(Res);
            });
            
        }

        private void DoAsyncTest() {

            #region Sets up a new thread to do the test
            Thread testThread = new Thread(new ParameterizedThreadStart(DoTest));
            // Flags are set before Start so the spinner and network-test view appear at once;
            // HaveResults is cleared to hide any earlier table.
            IsBusyTesting = true;
            IsNetTest = true;
            BusyTestingComment = "";
            IsSignalTest = false;
            HaveResults = false;
            // _netTest is handed over as the thread parameter and DoTest casts it back.
            testThread.Start(_netTest);
            #endregion
        }

        /// <summary>
        /// Tests the network strength of the pump.
        /// </summary>
        /// <param name="networkTST">a reference to the network test.</param>
        public void DoTest(object networkTST) {
            BusyTestingComment = "";
            // The parameter must be a NetworkTest; any other object makes the as cast return null.
            NetworkTest netwTest = networkTST as NetworkTest;
            netwTest.Delay.Value = Convert.ToInt16(NetTestdelay);

            #region Main loop for the test
            try {
                // Abrt is reset only after the test command has been sent, so each run begins with
                // no abort pending.
                _device.SendCommand(netwTest, Xap.Foundation.Commands.CommandFormat.Normal, true);
                Abrt = false;
                Timer countdownTimer = null;
                inCountDown = true;
                if (NetTestdelay > 0) {
                    int secondsLeft = NetTestdelay;
                    // Fires every second starting one second in. With NetTestdelay 10 it shows 9,
                    // 8 … 0; at 0 it parks itself and clears inCountDown, which lets the loop
                    // begin polling.
                    countdownTimer = new Timer(delegate(object p) {
                        secondsLeft--;
                        String busyCommentTest = string.Format(Properties.Resources.sBusyTestDisplay_NetworkTestCountDown, secondsLeft);
                        BusyTestingComment = busyCommentTest;
                        if (secondsLeft == 0) {
                            countdownTimer.Change(Timeout.Infinite, Timeout.Infinite);
                            inCountDown = false;
                        }
                    }, null, 1000, 1000);
                }

                bool testing = true;

                NetworkResults NWRS = new NetworkResults();
                // The loop runs with no pause. During the countdown it sends nothing; afterwards
                // each pass sends a ForceAll NetworkResults request and acts on TestStatus.
                while (testing) {
                    // Abrt is not cleared here, so Abort is sent again on every pass until the
                    // device reports a final status.
                    if (Abrt) {
                        Abort cancel = new Abort();
                        _device.SendCommand(cancel, Xap.Foundation.Commands.CommandFormat.Normal, true);
                        countdownTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        inCountDown = false;
                    }
                    if (!inCountDown) {
                        BusyTestingComment = Xap.Properties.Resources.sBusyTestDisplay_NetworkTestBusy;
                        _device.SendCommand(NWRS, Xap.Foundation.Commands.CommandFormat.ForceAll, true);
                        switch (NWRS.TestStatus.Value) {
                            // GetResults copies the rows and clears IsNetTest, then the busy
                            // spinner is cleared here.
                            case Xap.Foundation.Commands.SignalStatus.Finished:
                                #region Display message and end test

                                GetResults(NWRS);
                                testing = false;
                                IsBusyTesting = false;
                                break;
                            #endregion
                            // IsNetTest is cleared but nothing is shown; HaveResults stays false
                            // as DoAsyncTest left it.
                            case Xap.Foundation.Commands.SignalStatus.Aborted:
                                #region Abort and close window

                                testing = false;
                                IsBusyTesting = false;
                                IsNetTest = false;
                                break;
                            #endregion
                            // The test command is re-sent with the same Delay. Any exception from
                            // that resend is swallowed so polling continues on the next pass.
                            case Xap.Foundation.Commands.SignalStatus.Error:
                                #region Communications Error
                                /*An error, likely communications.  Resend
                                 the delay and try the command again. */
                                try {
                                    _device.SendCommand(netwTest, CommandFormat.Normal, true);
                                } catch (Exception) {
                                    //Work Around.  When error, sometimes there will 
                                }
                                break;
                            #endregion
                            // Handled exactly like Error: the test command is re-sent and failures
                            // are ignored.
                            case Xap.Foundation.Commands.SignalStatus.NoService:
                                #region Communications Error
                                /*An error, likely communications.  Resend
                                 the delay and try the command again. */
                                try {
                                    _device.SendCommand(netwTest, Xap.Foundation.Commands.CommandFormat.Normal, true);
                                } catch (Exception) {
                                    //Work Around.  When error, sometimes there will 
                                }
                                break;
                            #endregion
                            // Neither this case nor the default changes any state, so polling goes
                            // on until Finished or Aborted arrives.
                            case Xap.Foundation.Commands.SignalStatus.ModemFailedToRegister:
                                break;
                            default:
                                /*There will likely be times when the pump doesn't send the aborted command in time
                                 * or will sleep while waiting.  Presently, keep trying to send commands until
                                 the pump gives a completion, aborted or error.  Then the proper window will
                                 be displayed.*/
                                break;


                        }

                    }


                }

            } catch (Exception e) {
                // Any exception thrown inside the try, including one from a poll, ends the test
                // and clears both flags.
                Log.Error(TAG, "Error occured during network test");
                Log.Error(TAG, e);
                IsBusyTesting = false;
                IsNetTest = false;
            }
            #endregion

        }
        private void GetResults(NetworkResults NWRS) {
            // A missing or empty list only shows a toast and leaves Results, HaveResults and
            // IsNetTest unchanged. A Finished reply without rows therefore keeps the network-test
            // view up, with only the spinner cleared by the caller.
            if (NWRS.Results == null || NWRS.Results.Count == 0) {
                Toast toast = new Toast();
                ((ViewModelBase)toast).DisplayName = Properties.Resources.sNetworkResults_ToastMessage;
                Mediator.PostMessage(MessageKeys.ShowToast, toast);
                return;
            }

            this.Results.Clear();

            foreach (NetworkResult r in NWRS.Results) {
                this.Results.Add(r);
            }

            // StartTime is taken from the same reply as the rows, so the date shown matches the
            // table.
            this.NetworkTestDate = String.Format(Properties.Resources.sNetworkTestPage_TestTime,
                                                                                    NWRS.StartTime.Value);
            this.HaveResults = true;
            this.IsNetTest = false;
        }

        private void AsyncSignalTest() {

            #region Sets up a new thread to do the test
            Thread testThread = new Thread(new ThreadStart(DoSignalTest));
            // Both flags are set and earlier signal results are hidden before the worker starts.
            this.IsSignalTest = true;
            this.IsBusyTesting = true;
            this.HaveSigResults = false;

            this.BusyTestingComment = "";

            testThread.Start();
            #endregion
        }

        /// <summary>
        /// Runs on its own thread. It sends the signal strength test and then returns. The
        /// countdown timer ends the busy state, and results have to be fetched separately
        /// through GetSigTestResults.
        /// </summary>
        private void DoSignalTest() {
            #region Sets up the countdown for displaying the testing time to the user.
            // With the defaults (SigTestDelay 60, SampleCount 30, IntervalBtwSamples 10),
            // delayTime is 60 s, totalTime 300 s and totalDelay 360 s, and remainingTime starts at
            // 360 s.
            TimeSpan delayTime = TimeSpan.FromSeconds(SigTestDelay);
            TimeSpan totalTime = TimeSpan.FromSeconds(SampleCount * IntervalBtwSamples);
            TimeSpan totalDelay = delayTime.Add(totalTime);
            TimeSpan remainingTime = TimeSpan.FromSeconds(totalDelay.TotalSeconds);
            #endregion

            // Built with the default send and receive prefixes, as are the results and
            // home-network commands in GetSignalTestResults.
            SignalStrengthTest test = new SignalStrengthTest(XapCommand.DefaultSendPrefix, XapCommand.DefaultReceivePrefix);
            CommissioningMode commInSig = new CommissioningMode();
            #region Takes the pump out of commissioning mode.
            try {                
                // Commissioning mode is switched off with ForceAll before the test is configured.
                // If that send fails, the method logs and returns before any test command goes
                // out.
                commInSig.CommisioningModeFlag.Value = false;
                _device.SendCommand(commInSig, CommandFormat.ForceAll, true);
            } catch (Exception e) {
                Log.Error(TAG, "Error occured sending commissioning mode command");
                Log.Error(TAG, e);
                return;
            }
            #endregion
            
            #region Sets up the command with the appropriate values

            // Values are narrowed to the field sizes of the command: a ushort delay, a byte
            // interval and a byte sample count.
            test.Delay.Value = Convert.ToUInt16(SigTestDelay);
            test.Interval.Value = Convert.ToByte(IntervalBtwSamples);
            test.NumberOfSamples.Value = Convert.ToByte(SampleCount);
            #endregion

            #region Send the command, unable to use byte values.

            try {
                // On a failed send both flags are cleared so the page returns to idle; no timer
                // has been started at this point.
                _device.SendCommand(test, CommandFormat.Normal, true);
            }
            catch (Exception e) {
                Log.Error(TAG, "Error occured sending signal strength test command");
                Log.Error(TAG, e);
                this.IsSignalTest = false;
                this.IsBusyTesting = false;
                return;
            }
            #endregion

            #region Begins the countdown for displaying the time to the user.
            if (SigTestDelay > 0) {
                int delaySpan = SigTestDelay;
                DateTime startTime = DateTime.Now;
                // Fires every second. Elapsed time t is measured from startTime, so remainingTime
                // follows the wall clock, while delaySpan simply drops by one per tick for the
                // start-delay text.
                testTimer = new Timer(delegate(object p) {
                    /*  The idea for this countdown is at the beginning, it will count off the number
                     *  of seconds that the delay holds.  After the delay has been over, the test timer
                     *  will be disposed of upon completion of the entire test plus the delay .*/
                    TimeSpan t = DateTime.Now.Subtract(startTime);
                    remainingTime = totalDelay.Subtract(t);
                    delaySpan--;
                    String busyCommentTest = String.Format(Properties.Resources.sBusyTestDisplay_StartTime, delaySpan);
                    BusyTestingComment = busyCommentTest;
                    // Once t passes the delay, progress text replaces the delay text. With the
                    // defaults at t = 100 s, remainingTime is 260 s: Hours is 0 and Minutes is 4,
                    // so the minutes branch shows 4 and "20".
                    if (t > delayTime) {
                        // Hours is above 0 only when more than an hour remains, for example 255
                        // samples at 20 seconds each give 5100 s.
                        if (remainingTime.Hours > 0) {
                            String testProgress = String.Format(Properties.Resources.sBusyTestDisplay_TestProgress, remainingTime.Hours, remainingTime.Minutes.ToString("D2"),
                                                                                        remainingTime.Seconds.ToString("D2"));
                            BusyTestingComment = testProgress;
                        }
                        else if (remainingTime.Minutes > 0) {
                            String testProgressMin = String.Format(Properties.Resources.sBusyTestDisplay_TestProgressMin, remainingTime.Minutes,
                                                                                        remainingTime.Seconds.ToString("D2"));
                            BusyTestingComment = testProgressMin;
                        } else {
                            String testProgressSec = Properties.Resources.sBusyTestDisplay_TestProgressSec + remainingTime.Seconds.ToString("D2");
                            BusyTestingComment = testProgressSec;
                        }
                    }
                    // Because t carries sub-second ticks, an exact zero is rare. The stop normally
                    // comes on the first tick after remainingTime drops below minus one second;
                    // the timer is then parked and the flags cleared, but no results are fetched
                    // here.
                    if (remainingTime == new TimeSpan(0, 0, 0) || remainingTime < new TimeSpan(0, 0, -1)) {
                        testTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        this.IsSignalTest = false;
                        this.IsBusyTesting = false;
                    }
                }, null, 1000, 1000);
            }
            #endregion

        }
        /// <summary>
        /// Display the results of a signal strength test.
        /// </summary>
        private void GetSignalTestResults() {
            // The stored results are queried first. If that query throws, the HomeNetwork query is
            // skipped and HaveSigResults keeps its previous value.
            SignalStrengthResults SigTestResults = new SignalStrengthResults(XapCommand.DefaultSendPrefix, XapCommand.DefaultReceivePrefix);

            try {
                _device.SendCommand(SigTestResults, CommandFormat.Query, true);

                TestResults = new SignalResults(SigTestResults);

                HomeNetwork HomeNet = new HomeNetwork(XapCommand.DefaultSendPrefix, XapCommand.DefaultReceivePrefix);

                // The network name comes from a separate HomeNetwork command sent after the
                // results query.
                _device.SendCommand(HomeNet, CommandFormat.Normal, true);

                NetworkName = HomeNet.Name.Value;


                this.HaveSigResults = true;

                SigStrengthMessage = SigTestResults.GetSignalStrengthMessage();
            }
            catch (Exception e) {
                Log.Error(TAG, "Error recieving sigal strength results");
                Log.Error(TAG, e);
                // Only an exception whose message contains TEST_IN_PROGRESS shows the toast; any
                // other failure is only logged.
                if(e.Message.Contains("TEST_IN_PROGRESS")){
                    Toast toast = new Toast();
                    ((ViewModelBase)toast).DisplayName = Properties.Resources.sSigTestResults_ToastMessage;
                    Mediator.PostMessage(MessageKeys.ShowToast, toast);
                }
            }
        }

        private void GetAsyncSignalTestResults() {
            // IsBusy is cleared as soon as Start returns, not when GetSignalTestResults finishes.
            Thread sigResultsThread = new Thread(new ThreadStart(this.GetSignalTestResults));
            IsBusy = true;

            sigResultsThread.Start();
            IsBusy = false;
        }

        private void DoSMSTest() {
            // The notice thread starts only after the send succeeds. Any exception is swallowed
            // and the method returns with nothing shown.
            MSGCommand MSG = new MSGCommand("SMS:" + SMSPhoneNumber);
            
            try 
            {
                    _device.SendCommand(MSG, CommandFormat.Normal, true);
                    Thread SMSThread = new Thread(new ThreadStart(this.ShowSMSTestMsg));
                    SMSThread.Start();
            
            } catch 
            {
                return;
            }
        }

        public void ShowSMSTestMsg()
        {
            ShowSMSTestMessage = true;
            // Sleeps its own worker thread for 3000 ms so the flag stays visible, then shows a
            // blocking MessageBox from that same thread.
            System.Threading.Thread.Sleep(3000);
            ShowSMSTestMessage = false;
            MessageBox.Show(Properties.Resources.srFTPCheck, Properties.Resources.sTestComplete, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.None);
        }

        public void ShowGPRSTestMsg()
        {
            ShowGPRSTestMessage = true;
            // Same three-second pattern as ShowSMSTestMsg, applied to the GPRS flag.
            System.Threading.Thread.Sleep(3000);
            ShowGPRSTestMessage = false;
            MessageBox.Show(Properties.Resources.sTestComplete, Properties.Resources.srPhoneNumberCheck, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.None);
        }

        private void DoGPRSTest()
        {
            // Server, user name and password are sent together in one FTPConfigure command, taken
            // as entered.
            FTPConfigure FTP = new FTPConfigure();

            FTP.FTPServerUrl.Value = ServerAddress;

            FTP.Username.Value = FTPUserName;

            FTP.Password.Value = Password;

            try
            {
                    _device.SendCommand(FTP, CommandFormat.Normal, true);
            
            } 
            catch
            {
                // If configuration fails, nothing further is sent and no message appears.
                return;
            }

            // This message command is sent only after configuration succeeded; if it succeeds, the
            // three-second GPRS notice starts.
            MSGCommand MSG = new MSGCommand("ftp:msg1.txt");

            try
            {
                _device.SendCommand(MSG, CommandFormat.Normal, true);
                Thread FTPThread = new Thread(new ThreadStart(this.ShowGPRSTestMsg));
                FTPThread.Start();
            }
            catch
            {
                return;
            }
        }
    }
}
