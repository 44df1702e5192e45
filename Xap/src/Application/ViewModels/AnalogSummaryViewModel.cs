/*
 * Extends the analog configuration page for one analogue channel with a current value and a
 * description. It also adds an auto-calibration offset and command that are visible only inside
 * the assembly. Every setter raises a change notification. The constructor hands all of its
 * arguments to the base page before naming the view model.
 */
using Xap.Foundation;
using System.Collections.Generic;
using System;

namespace Xap.Application.ViewModels
{
    /// <summary>
    /// This class is extended and does not have any views directly associated with it.
    /// </summary>
    public class AnalogSummaryViewModel : Pages.Programming.AnalogConfigPage
    {
        private double m_Value;
        private string m_Description;

        private double m_AutoCalOffset;                             //Stores the value of the auto calibration adjustment.
        private Valmebex.MVVM.RelayCommand m_AutoCalCommand;        //Stores the auto calibration command.

        #region Public Properties
        public double Value { get { return m_Value; } set { m_Value = value; OnPropertyChanged(() => this.Value); } }
        public string Description { get { return m_Description; } set { m_Description = value; OnPropertyChanged(() => this.Description); } }
        internal double AutoCalOffset { get { return this.m_AutoCalOffset; } set { this.m_AutoCalOffset = value; OnPropertyChanged(() => this.AutoCalOffset); } }
        internal Valmebex.MVVM.RelayCommand AutoCalCommand { get { return this.m_AutoCalCommand; } set { this.m_AutoCalCommand = value; OnPropertyChanged(() => this.AutoCalCommand); } }
        #endregion

        public AnalogSummaryViewModel(AnalogueChannel channel, IEnumerable<TimeInterval> loggingIntervals, XapDevice device, XapConfig config) : base(channel, loggingIntervals, device, config)
        {
            // The display name comes from a resource format string filled with the channel's
            // number, which keeps each channel's summary distinct.
            this.DisplayName = string.Format(Xap.Properties.Resources.sImmedAnalogvalues_DisplayName, channel.Index.ChannelNumber);
        }
    }
}
