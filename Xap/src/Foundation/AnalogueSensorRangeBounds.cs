/*
 * Holds the outer and inner minimum and maximum of an analogue sensor range as decimals, raising a
 * change notification that names each property when it is assigned.
 */
using System.ComponentModel;

namespace Xap.Foundation
{
    public class AnalogueSensorRangeBounds : INotifyPropertyChanged
    {
        decimal m_Minimum;
        public decimal Minimum
        {
            get { return m_Minimum; }
            // Any value is stored without comparing it to the other bounds, and the notification
            // fires even when the value is unchanged; the other three setters behave the same way.
            set
            {
                m_Minimum = value;
                NotifyPropertyChanged("Minimum");
            }
        }

        decimal m_Maximum;
        public decimal Maximum
        {
            get { return m_Maximum; }
            set
            {
                m_Maximum = value;
                NotifyPropertyChanged("Maximum");
            }
        }

        decimal m_InnerMinimum;
        public decimal InnerMinimum
        {
            get { return m_InnerMinimum; }
            set
            {
                m_InnerMinimum = value;
                NotifyPropertyChanged("InnerMinimum");
            }
        }

        decimal m_InnerMaximum;
        public decimal InnerMaximum
        {
            get { return m_InnerMaximum; }
            set
            {
                m_InnerMaximum = value;
                NotifyPropertyChanged("InnerMaximum");
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached, with this object as sender.
        /// </summary>
        void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
