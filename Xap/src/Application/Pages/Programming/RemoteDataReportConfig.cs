/*
 * Backs the page that edits how a device reports data remotely, by SMS or by FTP, against the one
 * XapConfig passed in. The constructor sets up the two commands, the three offered transmission
 * intervals and the preset host list. Populate then fills the bound properties from the current
 * application settings and from the host number already in the config. The user edits the
 * properties and may run the FTP test, which connects on a separate thread and reports the result
 * as a toast. Apply writes the values into the config, posts TransmissionModeChanged with it and
 * navigates back.
 */
using Valmebex.Communications.FTP;
using Valmebex.MVVM;
using Valmebex.MVVM.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xap.Foundation;

namespace Xap.Application.Pages.Programming
{
    /// <summary>
    /// Setters raise change notifications, and several of them also write HostNumber, so the order
    /// in which Populate assigns properties decides the final host number.
    /// </summary>
    class RemoteDataReportConfig : BaseDevicePage
    {
        private const string TAG = "Remote Data Report Configuration Page";

        public TimeSpan DefaultRecieveTime1 = new TimeSpan(10, 0, 0);
        public TimeSpan DefaultRecieveTime2 = new TimeSpan(14, 0, 0);

        #region Local Variables
        /// <summary>
        /// Only ApplyConfig writes to it; Populate reads its first SMS host number.
        /// </summary>
        private Xap.Foundation.XapConfig m_Config;      //The configuration that is being editted.

        #region Commands
        private RelayCommand m_TestFTP;                 //Attempts an FTP connection to the server.
        #endregion
        #region SMS
        private XmsHost m_SelectedXmsHost;            //The currently selected host.
        private bool m_UseXmsHost;                      //Indicates whether or not the user is using a preset host.
        #endregion
        #region FTP
        private string m_FTPServerUrl;                  //The address of the FTP server.
        private string m_UserName;                      //The username to log into the FTP server.
        private string m_Password;                      //The password to log into the FTP server.
        #endregion
        #region Normal
        private string m_HostNumber;                    //The number that the data will be sent to.
        private string m_AlarmNumber;                   //The number that alarms will be sent to.
        private int m_Port;                             //The port to send data to.
        private string m_SyncScriptUrl;                 //The address that the logger should connect to.
        private bool m_IsSMS;                           //Indicates whether or not data is being sent by SMS.
        private Xap.Foundation.TimeInterval m_TransmissionFreq;     //Indicates the transmission frequency, eg 24 hours.
        #endregion
        #region Collections
        private List<XmsHost> m_XmsHosts;             //The collection of transmission hosts.
        #endregion
        private RelayCommand m_Apply;                   //Applies the configuration to the device.
        private List<Xap.Foundation.TimeIntervalType> m_IntervalList;

        public RelayCommand TestFTP { get { return m_TestFTP; } set { m_TestFTP = value; OnPropertyChanged(() => this.TestFTP); } }

        /// <summary>
        /// Assigning a non-null host also overwrites HostNumber with that host's phone number;
        /// assigning null leaves HostNumber as it was.
        /// </summary>
        public XmsHost SelectedXmsHost { get { return m_SelectedXmsHost; } set { m_SelectedXmsHost = value; if (value != null) HostNumber = value.PhoneNumber; OnPropertyChanged(() => this.SelectedXmsHost); } }
        /// <summary>
        /// While a host is selected, its number is copied into HostNumber whether the flag is set
        /// to true or to false.
        /// </summary>
        public bool UseXmsHost { get { return m_UseXmsHost; } set { m_UseXmsHost = value; if (SelectedXmsHost != null) HostNumber = SelectedXmsHost.PhoneNumber; OnPropertyChanged(() => this.UseXmsHost); } }

        public string FTPServerUrl { get { return m_FTPServerUrl; } set { m_FTPServerUrl = value; OnPropertyChanged(() => this.FTPServerUrl); } }
        public string UserName { get { return m_UserName; } set { m_UserName = value; OnPropertyChanged(() => this.UserName); } }
        public string Password { get { return m_Password; } set { m_Password = value; OnPropertyChanged(() => this.Password); } }

        public string HostNumber { get { return m_HostNumber; } set { m_HostNumber = value; OnPropertyChanged(() => this.HostNumber); } }
        public string AlarmNumber { get { return m_AlarmNumber; } set { m_AlarmNumber = value; OnPropertyChanged(() => this.AlarmNumber); } }
        public int Port { get { return m_Port; } set { m_Port = value; OnPropertyChanged(() => this.Port); } }
        private string m_RealSyncScriptURL = string.Empty;
        public string URL { get { return m_SyncScriptUrl; } 
            set { 
                m_SyncScriptUrl = value;

                if (m_SyncScriptUrl != "")
                {
                    if (!m_SyncScriptUrl.StartsWith("http://"))
                        m_RealSyncScriptURL = "http://" + m_SyncScriptUrl;
                    else
                        m_RealSyncScriptURL = m_SyncScriptUrl;
                }
                OnPropertyChanged(() => this.URL); } }
        

        /// <summary>
        /// IsFTP is derived from this flag, so its change is announced here as well, which keeps
        /// bindings on both in step.
        /// </summary>
        public bool IsSMS { get { return m_IsSMS; } set { m_IsSMS = value; OnPropertyChanged(() => this.IsSMS); OnPropertyChanged(() => this.IsFTP); } }
        public bool IsFTP { get { return !this.IsSMS; } }

        public TimeInterval TransmissionInterval { get { return m_TransmissionFreq; } 
            set { 
                // Only the 24, 12 and 8 hour intervals offered in IntervalList are kept; any other
                // value is replaced by 24 hours instead of being rejected.
                if(value == TimeInterval.TWENTYFOUR_HOUR || value == TimeInterval.EIGHT_HOUR || value == TimeInterval.TWELVE_HOUR)
                    m_TransmissionFreq = value; 
                else
                    m_TransmissionFreq = TimeInterval.TWENTYFOUR_HOUR;
                OnPropertyChanged(() => this.TransmissionInterval); } }
        private TimeSpan m_Start = new TimeSpan();
        public TimeSpan Start { get { return m_Start; } set { m_Start = value; OnPropertyChanged(() => this.Start); } }
        private TimeSpan m_End = new TimeSpan();
        public TimeSpan End { get { return m_End; } set { m_End = value; OnPropertyChanged(() => this.End); } }


        public List<XmsHost> XmsHosts { get { return m_XmsHosts; } set { m_XmsHosts = value; OnPropertyChanged(() => this.XmsHosts); } }

        public List<TimeIntervalType> IntervalList { get { return this.m_IntervalList; } set { m_IntervalList = value; OnPropertyChanged(() => this.IntervalList); } }

        public RelayCommand Apply { get { return m_Apply; } set { m_Apply = value; OnPropertyChanged(() => this.Apply); } }
        #endregion





        /// <summary>
        /// Fills the fixed lists and commands but not the editable values; Populate loads those.
        /// </summary>
        public RemoteDataReportConfig(Xap.Foundation.XapDevice device, Xap.Foundation.XapConfig config, SynchronizationContext context) : base(device)
        {
            this.DisplayName = Properties.Resources.sRemoteDataSettingPage_Header;
            this.m_Config = config;
            this.Apply = new RelayCommand(p => this.ApplyConfig());
            this.TestFTP = new RelayCommand(p => this.DoTest());

            IntervalList = new List<TimeIntervalType> { new TimeIntervalType(TimeInterval.TWENTYFOUR_HOUR), new TimeIntervalType(TimeInterval.TWELVE_HOUR), new TimeIntervalType(TimeInterval.EIGHT_HOUR) };

            #region Set the available hosts


            this.XmsHosts = new List<XmsHost>();
            this.XmsHosts.Add(new XmsHost("O2", "00447717989012"));
            this.XmsHosts.Add(new XmsHost("Orange", "+447800000110"));
            this.XmsHosts.Add(new XmsHost("Vodafone", "23533420141500"));
            this.XmsHosts.Add(new XmsHost("T Mobile", "+447717989012"));
            this.XmsHosts.Add(new XmsHost("French Global Node", "+33660334152"));
            
            // Writes the field directly, so HostNumber is not filled from this first host and no
            // change notification is raised.
            this.m_SelectedXmsHost = this.XmsHosts.FirstOrDefault();
            #endregion
        }

        /// <summary>
        /// Runs the test on a new thread so the connection attempt does not block the caller; the
        /// command returns at once.
        /// </summary>
        private void DoTest()
        {
            Thread myThread = new Thread(TestFTPConnect);
            myThread.Start();
        }

        /// <summary>
        /// Marks the page busy for one connection attempt made with the current URL and
        /// credentials, then posts a toast that says whether Connect reported success.
        /// </summary>
        private void TestFTPConnect()
        {
            IsBusy = true;
            var client = new FtpClient(new FtpClientSettings(this.FTPServerUrl, new System.Net.NetworkCredential(this.UserName, this.Password)));
            Toast t = new Toast();
            if (client.Connect(0))
            {
                t.DisplayName = Properties.Resources.sFTPTest_Success;
                Mediator.PostMessage(MessageKeys.ShowToast, t);
            }
            else
            {
                t.DisplayName = Properties.Resources.sFTPTest_Fail;
                Mediator.PostMessage(MessageKeys.ShowToast, t);
            }
            IsBusy = false;
        }






        public void Populate()
        {


            // FTP values come only from the first stored FTP connection; with none stored, the FTP
            // fields keep their current values.
            var p0 = Settings.Current;
            #region Set FTP Values
            if (p0.FTPConnections.Count > 0)
            {
                var p1 = p0.FTPConnections.First();
                this.FTPServerUrl = p1.Address;
                this.UserName = p1.Username;
                this.Password = p1.Password;
            }
            #endregion

            #region Set XMS Host number
            // A preset host is selected only when the config's first SMS host number matches a
            // preset number exactly; otherwise UseXmsHost and SelectedXmsHost are left as they
            // were.
            var ourCurrentSelectedHost = this.XmsHosts.FirstOrDefault(p => p.PhoneNumber == m_Config.SMSConfiguration.HostNumber1.Value);
            if (ourCurrentSelectedHost != null)
            {
                this.UseXmsHost = true;
                this.SelectedXmsHost = ourCurrentSelectedHost;
            }
            #endregion
            this.IsSMS = p0.UseSMS;
            this.TransmissionInterval = p0.DefaultTransmissionInterval;
            // This runs after the preset selection above, so the default host number from settings
            // replaces the number that selecting the host wrote.
            this.HostNumber = p0.DefaultHostNumber;
            this.URL = p0.SMS.Host;
            this.Port = p0.SMS.Port;
            // A start string such as "08:30" parses to eight hours thirty minutes; text that does
            // not parse sets the start to midnight.
            TimeSpan testTime = new TimeSpan();
            if (TimeSpan.TryParse(p0.Start, out testTime))
                Start = testTime;
            else
                Start = new TimeSpan(0, 0, 0);
            this.AlarmNumber = p0.AlarmNumber;
        }

        /// <summary>
        /// FTP is enabled on the device exactly when SMS is not chosen, because IsFTP is the
        /// negation of IsSMS.
        /// </summary>
        private void ApplyConfig()
        {
            m_Config.SMSConfiguration.HostNumber1.Value = HostNumber;
            m_Config.SMSConfiguration.AlarmNumber1.Value = AlarmNumber;
            m_Config.FTPConfiguration.FTPServerUrl.Value = FTPServerUrl;
            m_Config.FTPConfiguration.Username.Value = UserName;
            m_Config.FTPConfiguration.Password.Value = Password;
            m_Config.ModemPowerSchedule.IsFTPEnabled.Value = IsFTP;
            m_Config.ModemPowerSchedule.TransmitInterval.Value = TransmissionInterval;
            // Window times are stored as the default DateTime, midnight on the first of January in
            // year 1, plus the chosen time of day. A Start of 10:00 becomes 10:00 on that date,
            // and an End left at zero becomes midnight.
            m_Config.ModemPowerSchedule.TransmitWindowStart.Value = new DateTime().Add(Start);
            m_Config.ModemPowerSchedule.TransmitWindowEnd.Value = new DateTime().Add(End);
            // Listeners receive the edited config itself, after every field is written and before
            // the page navigates back.
            Mediator.PostMessage(ProgrammingMessageKeys.TransmissionModeChanged, m_Config);
            Nav.Service.NavigateBack();
        }


        
    }

    /// <summary>
    /// Pairs a display name with the number that data is sent to. PhoneNumber raises no change
    /// notification, so bindings are not told when it changes later.
    /// </summary>
    public class XmsHost : ViewModel
    {
        private string m_PhoneNumber;
        public string PhoneNumber { get { return this.m_PhoneNumber; } set { this.m_PhoneNumber = value; } }

        public XmsHost(string name, string number)
        {
            this.DisplayName = name;
            this.PhoneNumber = number;
        }
    }
}
