/*
 * Turns a signal-strength command's results into a snapshot that views can bind to. The internal
 * constructor copies each field signal into the AllResults array and averages only the registered
 * ones. It then builds a sample timestamp from the command's start date and start time, and marks
 * the results empty when that timestamp is zero ticks and nothing was registered. Setters raise
 * PropertyChanged with the property's name so bound views refresh.
 */
namespace Xap.Application.Pages
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using Xap.Foundation.Commands;
    using Xap.Foundation.Commands.Fields;

    public class SignalResults : INotifyPropertyChanged
    {
        /// <summary>
        /// Overwritten in the constructor, so Now only holds for the moment before SampleDateTime
        /// is assigned.
        /// </summary>
        private DateTime m_SampleDateTime = DateTime.Now;
        private bool m_ResultsEmpty = false;
        private double m_AverageSignalStrength;

        public DateTime SampleDateTime
        {
            get
            {
                return this.m_SampleDateTime;
            }

            private set
            {
                this.m_SampleDateTime = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("SampleDateTime"));
                }
            }
        }

        public SignalResult[] AllResults { get; private set; }

        public bool ResultsEmpty
        {
            get
            {
                return this.m_ResultsEmpty;
            }

            set
            {
                this.m_ResultsEmpty = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ResultsEmpty"));
                }
            }
        }

        public double AverageSignalStrength 
        {
            get 
            {
                return this.m_AverageSignalStrength;
            }

            private set
            {
                this.m_AverageSignalStrength = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("AverageSignalStrength"));
                }
            }
        }

        internal SignalResults(SignalStrengthResults resultCommand)
        {
            int total = 0;
            int registeredCount = 0;
            List<SignalResult> signalResults = new List<SignalResult>();
            // Every signal goes into AllResults in input order, but only registered ones feed the
            // sum and count.
            foreach (FieldSignal fieldSignal in resultCommand.SignalResults)
            {
                if (fieldSignal.IsRegistered)
                {
                    total += fieldSignal.SignalValue;
                    ++registeredCount;
                }

                signalResults.Add(new SignalResult(fieldSignal.IsRegistered, fieldSignal.SignalValue));
            }

            this.AllResults = signalResults.ToArray();
            // Without this guard a count of zero would give 0.0/0.0, which is NaN, so the average
            // is forced to 0 instead.
            if (registeredCount > 0)
            {
                // Registered values 40 and 60 plus an unregistered 90 give a total of 100 over 2
                // signals, for an average of 50.
                this.AverageSignalStrength = (double)total / (double)registeredCount;
            }
            else
            {
                this.AverageSignalStrength = 0d;
            }

            {
                // Takes the date from StartDate and only the time of day from StartTime; any date
                // part of StartTime is dropped.
                this.SampleDateTime = resultCommand.StartDate.Value.Add(resultCommand.StartTime.Value.TimeOfDay);
                // Zero ticks together with no registered signals is the only case that sets
                // ResultsEmpty here.
                if (this.SampleDateTime.Ticks == 0)
                {
                    if (registeredCount == 0)
                    {
                        this.ResultsEmpty = true;
                    }
                }

                // Keeps NaN from ever reaching a bound view.
                if (double.IsNaN(this.AverageSignalStrength))
                {
                    this.AverageSignalStrength = 0;
                }
            }
        }

        // INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

    }
}
