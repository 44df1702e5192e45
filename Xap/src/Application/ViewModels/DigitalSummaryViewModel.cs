/*
 * Holds the display state for a digital channel summary with two readings, a and b. The base page
 * receives the channel, intervals, device, context and sensor index. This constructor then fills
 * the reading labels, marks each reading as cumulative or event based, and uses the sensor index
 * and isBenabled to decide whether both readings are shown. Derived flags such as IsEvent_A and
 * HasDescription have no field of their own, so the setter they depend on raises their change
 * notice too.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;
using Valmebex.MVVM;
using Xap.Application.Pages.Programming;
using Xap.Foundation;
using Xap.Foundation.Commands;

namespace Xap.Application.ViewModels
{
    public class DigitalSummaryViewModel : DigitalConfigPage
    {
        #region Consts etc
        private readonly ReaderWriterLockSlim locker = new ReaderWriterLockSlim();
        private const String TAG = "ChannelValue ViewModel";
        #endregion

        #region Props
        private bool m_AllowValueAUnitEdit;

        public bool AllowValueAUnitEdit
        {
            get { return m_AllowValueAUnitEdit; }
            set { m_AllowValueAUnitEdit = value; OnPropertyChanged(() => AllowValueAUnitEdit); }
        }

        private bool m_AllowValueBUnitEdit;

        public bool AllowValueBUnitEdit
        {
            get { return m_AllowValueBUnitEdit; }
            set { m_AllowValueBUnitEdit = value; OnPropertyChanged(() => AllowValueBUnitEdit); }
        }

        private bool m_HasValueA;
        public bool HasValueA
        {
            get { return m_HasValueA; }
            set { m_HasValueA = value; OnPropertyChanged(() => HasValueA); }
        }

        private bool m_HasValueB;
        public bool HasValueB
        {
            get { return m_HasValueB; }
            set { m_HasValueB = value; OnPropertyChanged(() => HasValueB); }
        }

        private double m_ValueA;

        public double ValueA
        {
            get { return m_ValueA; }
            set { m_ValueA = value; OnPropertyChanged(() => ValueA); }
        }

        private double m_ValueB;

        public double ValueB
        {
            get { return m_ValueB; }
            set { m_ValueB = value; OnPropertyChanged(() => ValueB); }
        }

        private bool m_IsSingleChannel;
        public bool IsDualChannel
        {
            get { return m_IsSingleChannel; }
            set { m_IsSingleChannel = value; OnPropertyChanged(() => IsDualChannel); }
        }

        /// <summary>
        /// True when Description is neither null nor empty. Description's setter notifies this
        /// property, so bindings refresh with it.
        /// </summary>
        public bool HasDescription
        {
            get { return !String.IsNullOrEmpty(this.Description); }
        }

        private String m_Description;
        public String Description
        {
            get { return m_Description; }
            set
            {
                m_Description = value; 
                OnPropertyChanged(() => Description);
                OnPropertyChanged(() => HasDescription);
            }
        }

        private String m_DisplayNameA;
        public String DisplayNameA
        {
            get { return m_DisplayNameA; }
            set { m_DisplayNameA = value; OnPropertyChanged(() => DisplayNameA); }
        }

        private String m_DisplayNameB;
        public String DisplayNameB
        {
            get { return m_DisplayNameB; }
            set { m_DisplayNameB = value; OnPropertyChanged(() => DisplayNameB); }
        }

        private bool m_IsNotEvent_B;
        public bool IsNotEvent_B
        {
            get { return m_IsNotEvent_B; }
            set { m_IsNotEvent_B = value; OnPropertyChanged(() => IsNotEvent_B); OnPropertyChanged(() => IsEvent_B); }
        }

        /// <summary>
        /// Each event flag is the inverse of the matching IsNotEvent flag, whose setter raises both
        /// notices.
        /// </summary>
        public bool IsEvent_A { get { return !this.IsNotEvent_A; } }
        public bool IsEvent_B { get { return !this.IsNotEvent_B; } }

        private bool m_IsNotEvent_A;
        public bool IsNotEvent_A
        {
            get { return m_IsNotEvent_A; }
            set { m_IsNotEvent_A = value; OnPropertyChanged(() => IsNotEvent_A); OnPropertyChanged(() => IsEvent_A); }
        }

        private bool m_ShowTwoDigitalReadings;

        public bool ShowTwoDigitalReadings
        {
            get { return m_ShowTwoDigitalReadings; }
            set { m_ShowTwoDigitalReadings = value; OnPropertyChanged(() => ShowTwoDigitalReadings); }
        }

        #endregion

        #region Constructors
        public DigitalSummaryViewModel(DigitalChannel channel, SynchronizationContext context, XapDevice device, IEnumerable<TimeInterval> intervals, int sensor_index, bool isBenabled)
            : base(channel, intervals, device, context, false, sensor_index)
        {
            // Both labels use the same resource format, filled with the channel number and the
            // letter that tells the readings apart.
            this.DisplayNameA = string.Format(Properties.Resources.sImmedDigitalvalues_DisplayName, channel.Index.ChannelNumber, "a");
            this.DisplayNameB = string.Format(Properties.Resources.sImmedDigitalvalues_DisplayName, channel.Index.ChannelNumber, "b");

            // A cumulative sensor setting makes the reading a non-event value; any other setting
            // makes it an event.
            if (channel.DigitalCommand.SensorType.DigitalEventsA == DigitalEvents.Cumulative)
            {
                this.IsNotEvent_A = true;
            }
            else
            {
                this.IsNotEvent_A = false;
            }

            // B has no else branch, so a non-cumulative B keeps the field's default false and ends
            // up an event, the same outcome as A.
            if (channel.DigitalCommand.SensorType.DigitalEventsB == DigitalEvents.Cumulative)
            {
                this.IsNotEvent_B = true;
            }

            // The listed indices show a single reading, whatever isBenabled says.
            switch(sensor_index)
            {
                case 1:     //CLV
                case 9:     //CLVT
                case 12:    //NH4
                case 10:    //DLGT
                case 2:     //DL
                case 4:     //DOV
                case 3:     //DOX
                    ShowTwoDigitalReadings = false;
                    break;

                // Any other index shows both readings only when isBenabled is true. For example,
                // index 5 with isBenabled true shows two readings, and with false shows one.
                default:
                    if (isBenabled)
                        ShowTwoDigitalReadings = true;
                    else
                        ShowTwoDigitalReadings = false;
                    break;
            }
        }


        #endregion

        #region Private Funcs etc

        private void m_Values_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Works out the channel mode from the channel's command rather than from IsDualChannel,
        /// and does not set that property.
        /// </summary>
        public bool CalcDualChannel()
        {
            if (this.Channel.DigitalCommand.SensorType.DigitalSensorType == DigitalSensorType.ForwardA)
            {
                return false;
            }

            // A ForwardA sensor type returns false above. Otherwise, combined pulse counts give a
            // single channel, so a true setting returns false and a false setting returns true.
            return !this.Channel.DigitalCommand.CombinePulseCounts.Value.Value;
        }

        #endregion
    }
}
