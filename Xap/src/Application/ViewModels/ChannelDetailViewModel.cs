/*
 * Groups one channel's configuration page with its main and secondary alarm pages and forwards
 * work to whichever of them are set. Populate and ApplySettings call the matching method on each
 * non-null page, in the order config, alarm, sub-alarm. Setting AlarmPage also sets HasAlarm to
 * whether a page was given. The config page's enable notification decides whether a digital page
 * shows its B alarm.
 */
using Xap.Application.Pages.Programming;
using Xap.Foundation;
using Valmebex.MVVM;

namespace Xap.Application.ViewModels
{
    public class ChannelDetailViewModel : ViewModel
    {
        private bool m_HasAlarm;

        public bool HasAlarm
        {
            get { return m_HasAlarm; }
            set { m_HasAlarm = value; OnPropertyChanged(() => HasAlarm); }
        }

        private AlarmSettingsPage m_AlarmPage;

        public AlarmSettingsPage AlarmPage
        {
            get { return m_AlarmPage; }
            set
            {
                m_AlarmPage = value;
                HasAlarm = (value != null);
                OnPropertyChanged(() => AlarmPage);
            }
        }

        private AlarmSettingsPage m_SubAlarmPage;

        public AlarmSettingsPage SubAlarmPage
        {
            get { return m_SubAlarmPage; }
            set { m_SubAlarmPage = value; OnPropertyChanged(() => SubAlarmPage); }
        }

        private ChannelConfigPage m_ChannelConfig;

        public ChannelConfigPage ChannelConfigPage
        {
            get { return m_ChannelConfig; }
            set { m_ChannelConfig = value; OnPropertyChanged(() => ChannelConfigPage); }
        }

        internal void Populate()
        {
            if (ChannelConfigPage != null)
            {
                ChannelConfigPage.Populate();
                // Each call subscribes the handler again, so calling Populate twice makes it run
                // twice per notification.
                ChannelConfigPage.NotifyPageEnabled += new ChannelConfigPage.PageEnabled(ChannelConfigPage_NotifyPageEnabled);
            }
            if (AlarmPage != null)
                AlarmPage.Populate();
            if (SubAlarmPage != null)
                SubAlarmPage.Populate();
        }

        internal void ApplySettings()
        {
            if (ChannelConfigPage != null)
                ChannelConfigPage.ApplySettings();
            if (AlarmPage != null)
            {
                AlarmPage.ApplySettings();
            }
            if (SubAlarmPage != null)
                SubAlarmPage.ApplySettings();
        }

        private void ChannelConfigPage_NotifyPageEnabled(object sender)
        {
           
            // Only digital config pages are affected: HasAlarmB is true just when the page is type
            // B with a ForwardA sensor profile, and false otherwise.
            if (sender is DigitalConfigPage)
            {
                DigitalConfigPage page = (DigitalConfigPage)sender;
                
                    if (page.IsTypeB && page.SelectedSensorProfile.SensorType == DigitalSensorType.ForwardA)
                    {
                        page.HasAlarmB = true;
                    }
                    else
                        page.HasAlarmB = false;
            }
        }

    }
}
