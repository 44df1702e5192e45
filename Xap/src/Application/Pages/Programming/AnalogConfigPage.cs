using System.Collections.Generic;
using Xap.Application.ViewModels;
using Xap.Foundation;
using Xap.Foundation.Commands.Fields;
using Xap.Properties;

namespace Xap.Application.Pages.Programming
{
    /// <summary>
    /// Configuration page of an analogue channel: on top of the channel settings, the electrical
    /// range of the sensor, the physical range it measures, the user offset and the logger's
    /// analogue boost time.
    /// </summary>
    public class AnalogConfigPage : ChannelConfigPage
    {
        private XapConfig m_Config;
        private double m_UserOffset;
        private Valmebex.Data.UnitsEnum? m_ViewUnits;

        public new AnalogueChannel Channel
        {
            get { return (AnalogueChannel)base.Channel; }
            set { base.Channel = value; }
        }

        public ElectricalRangeViewModel ElectricalRange { get; private set; }

        public PhysicalRangeViewModel PhysicalRange { get; private set; }

        public BoostTimeViewModel BoostTime { get; private set; }

        public double UserOffset
        {
            get { return m_UserOffset; }
            set { m_UserOffset = value; OnPropertyChanged(() => UserOffset); }
        }

        public AnalogConfigPage(AnalogueChannel channel, IEnumerable<TimeInterval> loggingIntervals, XapDevice device, XapConfig config)
            : base(channel, loggingIntervals, device)
        {
            DisplayName = Resources.sAnalogueConfigPage_Header;
            m_Config = config;
            ElectricalRange = new ElectricalRangeViewModel();
            PhysicalRange = new PhysicalRangeViewModel();
            BoostTime = new BoostTimeViewModel();
            UnitsSelector.SelectedUnitChanged += UnitsSelector_SelectedUnitChanged;
        }

        /// <summary>
        /// Sets the intervals that follow from the logging interval: sub-minute logging samples at
        /// the logging interval, anything longer every 5 minutes; SMS data goes at the logging
        /// interval, or is off without a modem.
        /// </summary>
        public static void SetIntervals(AnalogueChannel channel, TimeInterval loggingInterval, bool loggerHasModem)
        {
            channel.AnalogueCommand.LogInterval.Value = loggingInterval;

            if (loggingInterval.ToTimeSpan().TotalMinutes < 1)
            {
                channel.AnalogueCommand.MinMaxSampleInterval.Value =
                    channel.AnalogueCommand.SampleInterval.Value = loggingInterval;
            }
            else
            {
                channel.AnalogueCommand.MinMaxSampleInterval.Value =
                    channel.AnalogueCommand.SampleInterval.Value = TimeInterval.FIVE_MIN;
            }

            channel.AnalogueCommand.SMSDataInterval.Value = loggerHasModem ? loggingInterval : TimeInterval.OFF;
        }

        protected override void OnPopulate()
        {
            base.OnPopulate();

            var command = Channel.AnalogueCommand;
            // The sensor type is chosen before the limits are read, as choosing it may overwrite
            // them with the type's defaults.
            ElectricalRange.SelectSensorType(command.SensorType.Value);
            ElectricalRange.ElectricalRange0 = (decimal)command.ParameterE0.Value;
            ElectricalRange.ElectricalRange1 = (decimal)command.ParameterE1.Value;
            PhysicalRange.SelectSensorRating(command.SensorIndex.Value);
            PhysicalRange.PhysicalRange0 = (decimal)command.ParameterP0.Value;
            PhysicalRange.PhysicalRange1 = (decimal)command.ParameterP1.Value;
            UserOffset = command.UserOffset.Value;
            BoostTime.BoostTime = m_Config.AnalogueBoostTime.BoostTime.Value;
        }

        public override void ApplySettings()
        {
            base.ApplySettings();

            var command = Channel.AnalogueCommand;
            command.Enabled.Value = IsEnabled;
            if (ElectricalRange.SelectedSensorType != null)
                command.SensorType.Value = ElectricalRange.SelectedSensorType.SensorType;
            if (PhysicalRange.SelectedTransducerRange != null && PhysicalRange.ShowRating)
                command.SensorIndex.Value = PhysicalRange.SelectedTransducerRange.SensorIndex;
            SetFloat(command.ParameterE0, ElectricalRange.ElectricalRange0);
            SetFloat(command.ParameterE1, ElectricalRange.ElectricalRange1);
            SetFloat(command.ParameterP0, PhysicalRange.PhysicalRange0);
            SetFloat(command.ParameterP1, PhysicalRange.PhysicalRange1);
            // Read from the field as a double, so it goes back unchanged; an offset never set holds
            // float.MinValue, which no decimal can carry.
            command.UserOffset.Value = (float)UserOffset;
            m_Config.AnalogueBoostTime.BoostTime.Value = BoostTime.BoostTime;

            SetIntervals(Channel, SelectedLoggingInterval, Device.LoggerInformation.HasModem.Value.Value);
        }

        /// <summary>
        /// Writes the value only when it differs from what the field was read as, so an unchanged
        /// page does not pick up float rounding as a change.
        /// </summary>
        private static void SetFloat(FieldFloat field, decimal value)
        {
            if ((decimal)field.Value != value)
                field.Value = (float)value;
        }

        /// <summary>
        /// The range views follow the logging units; setting the same units again changes nothing.
        /// </summary>
        private void UnitsSelector_SelectedUnitChanged(object sender, System.EventArgs e)
        {
            var units = UnitsSelector.SelectedUnits;
            if (units == m_ViewUnits)
                return;
            m_ViewUnits = units;
            ElectricalRange.RefreshElectricalView(units);
            PhysicalRange.CurrentUnits = units;
            PhysicalRange.RefreshPhysicalView(Channel.AnalogueType.IsInternal, !Channel.AnalogueType.IsInternal);
        }
    }
}
