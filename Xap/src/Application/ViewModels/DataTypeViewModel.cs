/*
 * Pairs a DataType with the units that belong to it, for display. Setting DataType also copies its
 * description into DisplayName, so it must not be set to null. The constructor that takes a data
 * type fills Units once as an array, so the list is not recomputed on each enumeration. The
 * parameterless constructor leaves all three properties unset.
 */
using Valmebex.Data;
using System.Collections.Generic;
using System.Linq;
using Valmebex.MVVM;

namespace Xap.Application.ViewModels
{
    public class DataTypeViewModel : ViewModel
    {
        private DataType m_DataType;

        public DataType DataType
        {
            get { return m_DataType; }
            set { m_DataType = value; this.DisplayName = m_DataType.Description; OnPropertyChanged(() => DataType); }
        }


        private IEnumerable<Unit> m_Units;

        public IEnumerable<Unit> Units
        {
            get { return m_Units; }
            set { m_Units = value; OnPropertyChanged(() => Units); }
        }

        private System.Collections.Generic.IEnumerable<Xap.Foundation.TotaliserUnit> m_TotaliserUnits;

        public System.Collections.Generic.IEnumerable<Xap.Foundation.TotaliserUnit> TotaliserUnits
        {
            get { return m_TotaliserUnits; }
            set { m_TotaliserUnits = value; OnPropertyChanged(() => TotaliserUnits); }
        }

        /// <summary>
        /// Sets the datatype and updates the unit collection
        /// </summary>
        public DataTypeViewModel(DataType dataType)
        {
            DataType = dataType;
            Units = Unit.UnitsFromDataType((DataTypeEnum)dataType).ToArray();
        }

        public DataTypeViewModel()
        { }


    }
}
