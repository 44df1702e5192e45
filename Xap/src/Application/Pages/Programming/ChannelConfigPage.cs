using System;
using System.Collections.Generic;
using System.Linq;
using Valmebex.Data;
using Valmebex.MVVM.Messaging;
using Xap.Application.ViewModels;
using Xap.Foundation;

namespace Xap.Application.Pages.Programming
{
    /// <summary>
    /// Base of the channel configuration pages: the channel's enable flag, logging data type and
    /// units, and logging interval. Populate reads them from the channel's configuration command,
    /// ApplySettings writes them back. A change of logging units is posted as
    /// ProgrammingMessageKeys.LoggingUnitsChanged, so the channel's alarm pages follow it.
    /// </summary>
    public class ChannelConfigPage : BaseDevicePage
    {
        public delegate void PageEnabled(object sender);

        /// <summary>
        /// Raised when the user enables or disables the channel.
        /// </summary>
        public event PageEnabled NotifyPageEnabled;

        private Channel m_Channel;
        private UnitsViewModel m_UnitsSelector;
        private List<TimeIntervalType> m_LoggingIntervals;
        private TimeInterval m_SelectedLoggingInterval;
        private bool m_IsEnabled;
        private bool m_HasAlarm;
        private bool m_HasAlarmB;

        public Channel Channel
        {
            get { return m_Channel; }
            set { m_Channel = value; OnPropertyChanged(() => Channel); }
        }

        /// <summary>
        /// The logging data type and units.
        /// </summary>
        public UnitsViewModel UnitsSelector
        {
            get { return m_UnitsSelector; }
            private set { m_UnitsSelector = value; OnPropertyChanged(() => UnitsSelector); }
        }

        /// <summary>
        /// The logging intervals offered.
        /// </summary>
        public List<TimeIntervalType> LoggingIntervals
        {
            get { return m_LoggingIntervals; }
            private set { m_LoggingIntervals = value; OnPropertyChanged(() => LoggingIntervals); }
        }

        public TimeInterval SelectedLoggingInterval
        {
            get { return m_SelectedLoggingInterval; }
            set
            {
                m_SelectedLoggingInterval = value;
                OnPropertyChanged(() => SelectedLoggingInterval);
                if (!IsPopulating)
                    NotifyTypeBOfChanges();
            }
        }

        /// <summary>
        /// True while Populate runs; user-driven reactions are skipped meanwhile.
        /// </summary>
        public bool IsPopulating { get; private set; }

        public bool IsEnabled
        {
            get { return m_IsEnabled; }
            set
            {
                m_IsEnabled = value;
                OnPropertyChanged(() => IsEnabled);
                if (!IsPopulating)
                {
                    NotifyA();
                    if (NotifyPageEnabled != null)
                        NotifyPageEnabled(this);
                }
            }
        }

        public bool HasAlarm
        {
            get { return m_HasAlarm; }
            set { m_HasAlarm = value; OnPropertyChanged(() => HasAlarm); }
        }

        public bool HasAlarmB
        {
            get { return m_HasAlarmB; }
            set { m_HasAlarmB = value; OnPropertyChanged(() => HasAlarmB); }
        }

        public ChannelConfigPage(Channel channel, IEnumerable<TimeInterval> loggingIntervals, XapDevice device)
            : base(device)
        {
            Channel = channel;
            LoggingIntervals = loggingIntervals.Select(p => new TimeIntervalType(p)).ToList();
            UnitsSelector = new UnitsViewModel();
            UnitsSelector.SelectedUnitChanged += UnitsSelector_SelectedUnitChanged;
        }

        /// <summary>
        /// The intervals a channel can log at: every interval of one second or longer, shortest
        /// first.
        /// </summary>
        public static TimeInterval[] GetAllLogIntervals()
        {
            return Enum.GetValues(typeof(TimeInterval)).OfType<TimeInterval>()
                .Where(p => p.ToTimeSpan() >= TimeSpan.FromSeconds(1))
                .OrderBy(p => p.ToTimeSpan())
                .ToArray();
        }

        /// <summary>
        /// Reads the page from the channel's configuration command.
        /// </summary>
        public void Populate()
        {
            IsPopulating = true;
            try
            {
                OnPopulate();
                OnPostPopulate();
            }
            finally
            {
                IsPopulating = false;
            }
        }

        /// <summary>
        /// Writes the page into the channel's configuration command.
        /// </summary>
        public virtual void ApplySettings()
        {
            var command = Channel.Configuration;
            command.DataTypeEnum.Value = UnitsSelector.SelectedDataType;
            command.Units.Value = UnitsSelector.SelectedUnits;
            command.LogInterval.Value = SelectedLoggingInterval;
        }

        protected virtual void OnPopulate()
        {
            var command = Channel.Configuration;
            IsEnabled = command.Enabled.Value.Value;
            UnitsSelector.SelectedDataType = command.DataTypeEnum.Value;
            UnitsSelector.SelectedUnits = command.Units.Value;
            SelectedLoggingInterval = command.LogInterval.Value;
        }

        protected virtual void OnPostPopulate()
        {
        }

        /// <summary>
        /// Lets a secondary-input page follow this page's changes.
        /// </summary>
        protected virtual void NotifyTypeBOfChanges()
        {
        }

        /// <summary>
        /// Lets the primary-input page follow this page's enable flag.
        /// </summary>
        protected virtual void NotifyA()
        {
        }

        /// <summary>
        /// Recalculates calibration factors for the logging units.
        /// </summary>
        protected virtual void CalculateFCALS()
        {
        }

        private void UnitsSelector_SelectedUnitChanged(object sender, System.EventArgs e)
        {
            CalculateFCALS();
            Mediator.PostMessage(ProgrammingMessageKeys.LoggingUnitsChanged, new UnitsChangedEventArgs()
            {
                DeviceSerial = Device.LoggerInformation.SerialNumber.Value,
                Channel = Channel.Index,
                UnitType = UnitsChangedEventArgs.ConfigUnitType.Logging,
                NewUnit = UnitsSelector.SelectedUnits
            });
        }
    }
}
