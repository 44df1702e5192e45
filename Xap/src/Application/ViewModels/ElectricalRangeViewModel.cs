/*
 * Holds the state behind an electrical range editor: a filtered list of sensor types, the selected
 * type, and a low/high range pair with bounds derived from it. RefreshElectricalView chooses which
 * panels show from the unit, rebuilds the list and reselects a type. While ShowSensorTypes is on,
 * selecting a type copies its two electrical values into the range. Every range setter recomputes
 * the inner bounds. Which types are offered is decided by subscribers of FilterSensorTypes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Xap.Foundation;
using Valmebex.Data;
using Valmebex.MVVM;

namespace Xap.Application.ViewModels
{
    public class ElectricalRangeViewModel:ViewModelBase
    {

        /// <summary>
        /// Raised once per candidate type by IsSensorTypeValid; handlers set Accepted on the args
        /// to keep or drop that type.
        /// </summary>
        public event EventHandler<FilterEventArgs<AnalogueSensorTypes>> FilterSensorTypes;

        IEnumerable<AnalogueSensorTypeClass> _availableSensorTypes;

        public IEnumerable<AnalogueSensorTypeClass> AvailableSensorTypes
        {
            get { return _availableSensorTypes; }
            private set
            {
                _availableSensorTypes = value;
                OnPropertyChanged(() => AvailableSensorTypes);

            }
        }

        AnalogueSensorTypeClass _selectedSensorType;

        public AnalogueSensorTypeClass SelectedSensorType
        {
            get { return _selectedSensorType; }
            set
            {
                // Null is ignored, so an empty filtered list (FirstOrDefault returning null)
                // leaves the previous selection in place.
                if (value == null)
                    return;

                _selectedSensorType = value;
                OnPropertyChanged(() => SelectedSensorType);

                // In sensor-type mode, choosing the (2.5, 5) entry sets ElectricalRange0 to 2.5
                // and ElectricalRange1 to 5, and each set also recomputes the inner bounds.
                if (ShowSensorTypes)
                {
                    ElectricalRange0 = _selectedSensorType.Electrical0;
                    ElectricalRange1 = _selectedSensorType.Electrical1;
                }
            }

        }

        decimal _electricalRange0 = 0;

        public decimal ElectricalRange0
        {
            get { return _electricalRange0; }
            set
            {
                _electricalRange0 = value;
                AdjustRangeBounds();
                OnPropertyChanged(() => ElectricalRange0);
            }
        }

        decimal _electricalRange1 = 0;

        public decimal ElectricalRange1
        {
            get { return _electricalRange1; }
            set
            {
                _electricalRange1 = value;
                AdjustRangeBounds();
                OnPropertyChanged(() => ElectricalRange1);
            }
        }

        AnalogueSensorRangeBounds m_ElectricalRangeBounds;

        public AnalogueSensorRangeBounds ElectricalRangeBounds
        {
            get { return m_ElectricalRangeBounds; }
            set
            {
                m_ElectricalRangeBounds = value;
                OnPropertyChanged(() => ElectricalRangeBounds);
            }
        }

        static ElectricalRangeViewModel()
        {

        }

        public ElectricalRangeViewModel()
        {
            // This runs before the bounds object exists, which works only because ShowSensorTypes
            // is still false here, so selecting a type does not reach the range setters.
            FillAnalogueChannelTypes();
            ElectricalRangeBounds = new AnalogueSensorRangeBounds();
            // Chained assignment starts both the outer and inner limits at -10000 and 10000.
            ElectricalRangeBounds.InnerMinimum = ElectricalRangeBounds.Minimum = -10000;
            ElectricalRangeBounds.InnerMaximum = ElectricalRangeBounds.Maximum = 10000;
        }

        /// <summary>
        /// Keeps a 0.01 gap between the ends: with range 1 to 5, InnerMinimum becomes 1.01 and
        /// InnerMaximum 4.99.
        /// </summary>
        private void AdjustRangeBounds()
        {
            ElectricalRangeBounds.InnerMinimum = ElectricalRange0 + 0.01M;
            ElectricalRangeBounds.InnerMaximum = ElectricalRange1 - 0.01M;
        }

        /// <summary>
        /// Clamps the low end to Minimum..InnerMaximum and the high end to InnerMinimum..Maximum;
        /// setting ElectricalRange0 first recomputes InnerMinimum, so the second clamp uses the new
        /// low end.
        /// </summary>
        private void ConstrainRangeBounds()
        {
            ElectricalRange0 = Math.Max(ElectricalRangeBounds.Minimum, Math.Min(ElectricalRangeBounds.InnerMaximum, ElectricalRange0));
            ElectricalRange1 = Math.Max(ElectricalRangeBounds.InnerMinimum, Math.Min(ElectricalRangeBounds.Maximum, ElectricalRange1));
        }

        internal void SelectSensorType(AnalogueSensorTypes analogueSensorTypes)
        {
            // Three entries share Voltage0To5, so this picks the (0, 5) one; an unmatched type
            // falls back to the first available entry.
            SelectedSensorType = AvailableSensorTypes.FirstOrDefault(i => i.SensorType == analogueSensorTypes) ?? AvailableSensorTypes.FirstOrDefault();
        }

        public void FillAnalogueChannelTypes()
        {
            List<AnalogueSensorTypeClass> list = new List<AnalogueSensorTypeClass>();

            // Arguments are the low electrical value, the high electrical value and the sensor
            // type.
            list.Add(new AnalogueSensorTypeClass(0, 0, AnalogueSensorTypes.NoSensor));
            list.Add(new AnalogueSensorTypeClass(0, 2, AnalogueSensorTypes.Voltage0To2));
            list.Add(new AnalogueSensorTypeClass(0, 5, AnalogueSensorTypes.Voltage0To5));
            list.Add(new AnalogueSensorTypeClass(1, 5, AnalogueSensorTypes.Voltage0To5));
            list.Add(new AnalogueSensorTypeClass(2.5M, 5, AnalogueSensorTypes.Voltage0To5));
            list.Add(new AnalogueSensorTypeClass(0, 10, AnalogueSensorTypes.Voltage0To10));

            list.Add(new AnalogueSensorTypeClass(0, 0, AnalogueSensorTypes.CurrentTransducer));

            list.Add(new AnalogueSensorTypeClass(0, 0, AnalogueSensorTypes.MilliVolts));

            // Where is deferred, so the filter and its FilterSensorTypes calls run again each time
            // AvailableSensorTypes is enumerated, including both lookups on the next line.
            AvailableSensorTypes = list.Where(i => IsSensorTypeValid(i.SensorType));

            // In sensor-type mode the current range picks the matching entry, e.g. range 1 to 5
            // selects (1, 5); otherwise, or with no match, the first available entry is used.
            SelectedSensorType = AvailableSensorTypes.FirstOrDefault(i => ShowSensorTypes && i.Electrical0 == ElectricalRange0 && i.Electrical1 == ElectricalRange1) ?? AvailableSensorTypes.FirstOrDefault();
        }

        protected virtual bool IsSensorTypeValid(AnalogueSensorTypes sensorType)
        {
            FilterEventArgs<AnalogueSensorTypes> e = new FilterEventArgs<AnalogueSensorTypes>(sensorType);

            if (FilterSensorTypes != null)
                FilterSensorTypes(this, e);

            // The result is whatever Accepted holds after every handler has run.
            return e.Accepted;
        }

        bool _showSensorTypes;

        public bool ShowSensorTypes
        {
            get { return _showSensorTypes; }
            set
             {
                _showSensorTypes = value;
                OnPropertyChanged(() => ShowSensorTypes);
            }
        }

        bool _showRange;

        public bool ShowRange
        {
            get { return _showRange; }
            set
            {
                _showRange = value;
                OnPropertyChanged(() => ShowRange);
            }
        }

        bool _showPCAL;

        public bool ShowPCAL
        {
            get { return _showPCAL; }
            set
            {
                _showPCAL = value;
                OnPropertyChanged(() => ShowPCAL);
            }
        }

        Unit _currentUnits;

        public Unit CurrentUnits
        {
            get { return _currentUnits; }
            set
            {
                _currentUnits = value;
                OnPropertyChanged(() => CurrentUnits);
                // UnitsDescription is derived from CurrentUnits, so it is announced too.
                OnPropertyChanged(() => UnitsDescription);
            }
        }

        public string UnitsDescription
        {
            get
            {
                return CurrentUnits.Abbreviation;
            }
        }

        internal void RefreshElectricalView(Unit item)
        {
            // The three checks make at most one panel flag true; any other unit clears all three.
            ShowPCAL = (item.Enum == UnitsEnum.PCAL);
            ShowSensorTypes = (item.Enum == UnitsEnum.Electrical);
            ShowRange = (item.Enum == UnitsEnum.ElectronicUnits);

            // Flags are set first so the rebuild matches and copies ranges under the new mode; the
            // unit is stored last.
            FillAnalogueChannelTypes();

            this.CurrentUnits = item;
        }

    }
}
