/*
 * Holds one transducer range value in pascals together with its sensor slot and display unit, and
 * keeps a formatted label in step for data binding. Changing Value or DisplayUnits raises that
 * property's notification first and then rebuilds the label, which raises one for DisplayString.
 */
using System.ComponentModel;
using Valmebex.Data;
using System;

namespace Xap.Foundation
{
    /// <summary>
    /// Value is held in pascals, and only the label is converted into DisplayUnits.
    /// </summary>
    public class AnalogTransducerRange : INotifyPropertyChanged
    {
        // Sensor
        decimal m_Value;
        public decimal Value
        {
            get { return m_Value; }
            // The setter is private, so after construction only code inside this class can change
            // the value.
            private set
            {
                m_Value = value;
                NotifyPropertyChanged("Value");
                BuildDisplayString();                
            }
        }

        byte m_SensorIndex;
        public byte SensorIndex
        {
            get { return m_SensorIndex; }
        }
        
        // Units
        UnitsEnum m_Units = UnitsEnum.Undefined;
        public UnitsEnum DisplayUnits
        {
            get { return m_Units; }
            private set
            {
                m_Units = value;
                NotifyPropertyChanged("DisplayUnits");
                BuildDisplayString();
            }
        }

        // Range display string
        string m_DisplayString = string.Empty;
        public string DisplayString
        {
            get { return m_DisplayString; }
        }
        /// <summary>
        /// Defaults to 75 pascals on sensor slot 0.
        /// </summary>
        public AnalogTransducerRange()
            : this(75, 0, UnitsEnum.Pascal)
        {

        }
        /// <summary>
        /// Fields are assigned directly instead of through the setters, so no Value or DisplayUnits
        /// notification is raised, and the label is built last because it reads both.
        /// </summary>
        public AnalogTransducerRange(decimal a_Value, byte a_SensorIndex, UnitsEnum a_DisplayUnits)
        {
            // Sensor
            m_Value = a_Value;
            m_SensorIndex = a_SensorIndex;

            // Units
            m_Units = a_DisplayUnits;

            // Display String
            BuildDisplayString();
        }

        public override string ToString()
        {
            return m_DisplayString;
        }

        private void BuildDisplayString()
        {
            // Converts from pascals into DisplayUnits and prints up to ten decimal places with
            // trailing zeros dropped, so the default 75 Pa shown in pascals gives "75", a space,
            // then the unit abbreviation.
            m_DisplayString = String.Format("{0:0.##########} {1}",
                Unit.ConvertUnits(Value, UnitsEnum.Pascal, DisplayUnits), new Unit(DisplayUnits).Abbreviation);
            NotifyPropertyChanged("DisplayString");
        }

        // Property Changed Event Handler
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String changedPropertyName)
        {
            if (PropertyChanged != null)   // Only fire if there are subscribers
            {
                // Fire the PropertyChanged event
                PropertyChanged(this, new PropertyChangedEventArgs(changedPropertyName));
            }
        }
    }
}
