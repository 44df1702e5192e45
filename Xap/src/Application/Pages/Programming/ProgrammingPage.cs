using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Valmebex.MVVM;
using Valmebex.MVVM.Messaging;
using Xap.Application.ViewModels;
using Xap.Foundation;
using Xap.Properties;

namespace Xap.Application.Pages.Programming
{
    /// <summary>
    /// Start page of the programming wizard of a connected logger. It reads the logger's
    /// configuration, lists its channels (enable switch and a configure button that shows the
    /// channel's configuration and alarm pages), opens the remote data settings, programs the
    /// edited configuration into the logger, or hands it to the batch programming page.
    /// </summary>
    public class ProgrammingPage : BaseDevicePage
    {
        private readonly SynchronizationContext m_Context;
        private ChannelDetailViewModel m_SelectedChannel;
        private bool m_Kept;

        private XapConfig Config { get; set; }

        public ContextCollection<EnableChannelViewModel> Channels { get; private set; }

        private ContextCollection<ChannelDetailViewModel> ChannelDetails { get; set; }

        /// <summary>
        /// The channel whose configure button was pressed last.
        /// </summary>
        public ChannelDetailViewModel SelectedChannel
        {
            get { return m_SelectedChannel; }
            set { m_SelectedChannel = value; OnPropertyChanged(() => SelectedChannel); }
        }

        private RemoteDataReportConfig RemoteDataReport { get; set; }

        public RelayCommand ProgramCommand { get; private set; }

        public RelayCommand RemoteDataConfigCommand { get; private set; }

        public RelayCommand BatchProgramCommand { get; private set; }

        /// <summary>
        /// Reads the whole configuration from the logger, so it is built off the UI thread.
        /// </summary>
        public ProgrammingPage(XapDevice device, SynchronizationContext context)
            : base(device)
        {
            DisplayName = Resources.sProgramPage_ProgramOptions;
            m_Context = context;

            Config = new XapConfig();
            Config.SetupChannels(device);
            Config.From(device);

            Channels = new ContextCollection<EnableChannelViewModel>(context);
            ChannelDetails = new ContextCollection<ChannelDetailViewModel>(context);
            bool hasModem = Config.LoggerInformation.HasModem.Value == true;
            var intervals = ChannelConfigPage.GetAllLogIntervals();

            foreach (var channel in Config.Channels.Where(p => !p.IsShadowChannel))
            {
                var detail = new ChannelDetailViewModel() { DisplayName = channel.Index.DisplayName };
                if (channel is DigitalChannel)
                {
                    var digital = (DigitalChannel)channel;
                    detail.ChannelConfigPage = new DigitalConfigPage(digital, intervals, device, context, false, Config.SensorIndex.SensorIndexA.Value);
                    detail.AlarmPage = new AlarmSettingsPage(digital, digital.Alarm, Config, device);
                    if (digital.SubAlarm != null)
                        detail.SubAlarmPage = new AlarmSettingsPage(digital, digital.SubAlarm, Config, device);
                }
                else if (channel is AnalogueChannel)
                {
                    var analogue = (AnalogueChannel)channel;
                    detail.ChannelConfigPage = new AnalogConfigPage(analogue, intervals, device, Config);
                    detail.AlarmPage = new AlarmSettingsPage(analogue, analogue.Alarm, Config, device);
                }
                detail.Populate();
                ChannelDetails.Add(detail);

                Channels.Add(new EnableChannelViewModel(channel, hasModem)
                {
                    Description = channel.ToString(),
                    ConfigCommand = new RelayCommand(p => SelectedChannel = detail)
                });
            }
            SelectedChannel = ChannelDetails.FirstOrDefault();

            RemoteDataReport = new RemoteDataReportConfig(device, Config, context);
            RemoteDataReport.Populate();

            ProgramCommand = new RelayCommand(p => ProgramAsync());
            RemoteDataConfigCommand = new RelayCommand(p =>
            {
                // This page is kept once, so Apply or Back on the remote data page returns here.
                if (!m_Kept)
                    Nav.Service.NavigateTo(this, m_Kept = true);
                Nav.Service.NavigateTo(RemoteDataReport, true);
            });
            BatchProgramCommand = new RelayCommand(p =>
            {
                ApplySettings();
                Nav.Service.NavigateTo(new ProgramManyPage(Config, Device.LoggerInformation, m_Context), true);
            });
        }

        /// <summary>
        /// Writes every channel's pages into the configuration.
        /// </summary>
        private void ApplySettings()
        {
            foreach (var detail in ChannelDetails)
                detail.ApplySettings();
        }

        /// <summary>
        /// Programs the changed settings into the logger on a worker thread.
        /// </summary>
        private Task ProgramAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                IsBusy = true;
                try
                {
                    ApplySettings();
                    Config.ProgramTo(Device, changesOnly: true);
                    Mediator.PostMessage(MessageKeys.ShowToast, new Toast(Toast.SHORT) { DisplayName = Resources.sLoggerUpdated });
                }
                finally
                {
                    IsBusy = false;
                }
            });
        }
    }
}
