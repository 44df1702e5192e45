/*
 * Offers the calibration units that fit one data type and converts values through the chosen unit.
 * Refresh filters the full list given to SetAvaliableUnits by DataType. It keeps the current unit
 * if it still fits and otherwise falls back to the first fitting one. Every assignment of the
 * selected unit raises UnitChanged. Convert and Inverse pass a value through the selected unit's
 * calibration and a unit-to-unit conversion, in opposite orders.
 */
using Valmebex.Data;
using Valmebex.MVVM;
using System.Collections.Generic;
using System.Linq;
using Xap.Foundation;
using System;

namespace Xap.Application.ViewModels
{
    //For each instance we want to display a list of calibration units we create a new instance.
    public class CalibrationUnitsViewModel : ViewModelBase
    {
        /// <summary>
        /// Raised on every assignment of SelectedCalibrationUnit, including when Refresh assigns
        /// the same unit again.
        /// </summary>
        public event EventHandler UnitChanged;

        private CalibrationUnit m_SelectedCalibrationUnit;
        private IEnumerable<CalibrationUnit> m_OriginalSelection;
        private IEnumerable<CalibrationUnit> m_Selection;
        private DataTypeEnum m_DataType;

        public DataTypeEnum DataType { get { return m_DataType; } set { m_DataType = value; Refresh(); OnPropertyChanged(() => this.DataType); } }

        public IEnumerable<CalibrationUnit> Selection
        {
            get { return m_Selection; }
            private set { m_Selection = value; Refresh(); OnPropertyChanged(() => this.Selection); }
        }

        public CalibrationUnit SelectedCalibrationUnit
        {
            get { return m_SelectedCalibrationUnit; }
            set
            {
                m_SelectedCalibrationUnit = value;
                if (this.UnitChanged != null)
                    this.UnitChanged(this, System.EventArgs.Empty);
                OnPropertyChanged(() => this.SelectedCalibrationUnit);
            }
        }

        public CalibrationUnitsViewModel()
        {
            // Loads the built-in unit list; with DataType still at its default value, only units
            // of that default type are offered.
            this.SetAvaliableUnits(CalibrationUnit.AvaliableUnits);
            this.Refresh();
        }

        public bool TrySetUnit(UnitsEnum unit)
        {
            // Searches only the units of the current DataType; when none of them has this unit, it
            // returns false and leaves the selection unchanged.
            var tempUnit = this.m_Selection.FirstOrDefault(p => p.DataUnit == unit);
            if (tempUnit != null)
                this.SelectedCalibrationUnit = tempUnit;
            return (tempUnit != null);
        }

        public void Refresh()
        {
            var currentUnit = this.SelectedCalibrationUnit;
            // Where is deferred, so the selection is evaluated again over the original list each
            // time it is enumerated. If the current unit still has the new data type it stays
            // selected; if not, the first matching unit is chosen, or null when none match.
            this.m_Selection = m_OriginalSelection.Where(p => p.DataType == DataType);
            this.SelectedCalibrationUnit = (this.Selection.Contains(currentUnit)) ? currentUnit : this.Selection.FirstOrDefault();
            OnPropertyChanged(() => this.Selection);
        }

        public void SetAvaliableUnits(IEnumerable<CalibrationUnit> units)
        {
            this.m_OriginalSelection = units;
            Refresh();
        }

        public decimal Convert(decimal calibration, UnitsEnum loggingunit)
        {
            // Applies the selected unit's calibration first, which gives a value in that unit's
            // data unit, then converts that value to the logging unit. A unit must be selected,
            // and Refresh leaves the selection null when no unit matches DataType.
            decimal consolidated = this.SelectedCalibrationUnit.Convert(calibration);
            consolidated = Unit.ConvertUnits(consolidated, this.SelectedCalibrationUnit.DataUnit, loggingunit);
            return consolidated;
        }

        public decimal Inverse(decimal transformedValue, UnitsEnum displayUnit)
        {
            // Undoes Convert in reverse order: first from the display unit back to the selected
            // unit's data unit, then through that unit's inverse calibration.
            decimal convertedToDataUnit = Unit.ConvertUnits(transformedValue, displayUnit, this.SelectedCalibrationUnit.DataUnit);
            convertedToDataUnit = this.SelectedCalibrationUnit.Inverse(System.Convert.ToDecimal(convertedToDataUnit));

            return convertedToDataUnit;
        }
    }
}
