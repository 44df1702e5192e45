using System;
using System.Collections.Generic;
using System.Linq;
using Valmebex.Data;
using Valmebex.MVVM;

namespace Xap.Application.ViewModels
{
	/// <summary>
	/// Offers the data types and units that pass the filter events, and keeps a valid selection as
	/// the filters or the data type change.
	/// </summary>
	public class UnitsViewModel : ViewModelBase
	{
		public event EventHandler SelectedUnitChanged;
		public event EventHandler SelectedDataTypeChanged;

		public event EventHandler<FilterEventArgs<UnitsEnum>> FilterUnits;
		public event EventHandler<FilterEventArgs<DataTypeEnum>> FilterDataTypes;

		/// <summary>
		/// Set while the units are refreshed for a new data type, so SelectedUnitChanged fires
		/// once, after SelectedDataTypeChanged.
		/// </summary>
		private Boolean m_DeferUpdateEvents = false;

		public IEnumerable<DataTypeEnum> DataTypes
		{
			get
			{
				return m_DataTypes;
			}
			set
			{
				m_DataTypes = value;
				OnPropertyChanged(() => DataTypes);
			}
		}
		private IEnumerable<DataTypeEnum> m_DataTypes;

		public IEnumerable<UnitsEnum> Units
		{
			get
			{
				return m_Units;
			}
			set
			{
				m_Units = value;
				OnPropertyChanged(() => Units);
			}
		}
		private IEnumerable<UnitsEnum> m_Units;

		public DataTypeEnum SelectedDataType
		{
			get
			{
				return m_SelectedDataType;
			}
			set
			{
				m_SelectedDataType = value;
				// Refreshes the units before property change is raised, so listeners see a unit
				// list that fits the new type.
				OnSelectedDataTypeChangedInternal();
				OnPropertyChanged(() => SelectedDataType);
			}
		}
		private DataTypeEnum m_SelectedDataType;

		public UnitsEnum SelectedUnits
		{
			get
			{
				return m_SelectedUnits;
			}
			set
			{
				m_SelectedUnits = value;
				if (SelectedUnitChanged != null && !m_DeferUpdateEvents)
				{
					SelectedUnitChanged(this, System.EventArgs.Empty);
				}
				OnPropertyChanged(() => SelectedUnits);
			}
		}
		private UnitsEnum m_SelectedUnits;

		public UnitsViewModel()
		{
			// Data types come first: setting the selected type already refreshes the units, and
			// the refresh below runs against the chosen type.
			RefreshDataTypes();
			RefreshUnits();
		}

		/// <summary>
		/// Revalidates the available units after the filter changes.
		/// </summary>
		public void RefreshUnits()
		{
			// Save the current units, so that we can keep them after the collection is updated.
			UnitsEnum currentUnits = SelectedUnits;

			// Set the available unit collection.
			Units = Unit.UnitsFromDataType(SelectedDataType)
				.Where(unit => IsDataUnitValid(unit)).OrderBy(unit => unit.Description).Select(unit => unit.Enum);

			// Find the proper units from the new collection.
			DataType dataType = new DataType(SelectedDataType);
			UnitsEnum firstUnits = Units.FirstOrDefault();
			// Temperature and pressure get a fixed default unit when the filter keeps it;
			// other types default to the first listed unit.
			switch (dataType.Value)
			{
				case DataTypeEnum.Temperature:
					firstUnits = Units.Contains(UnitsEnum.FDegrees) ? UnitsEnum.FDegrees : firstUnits;
					break;
				case DataTypeEnum.Pressure:
					firstUnits = Units.Contains(UnitsEnum.Bar) ? UnitsEnum.Bar : firstUnits;
					break;
				default:
					firstUnits = Units.FirstOrDefault();
					break;
			}

			// Assign the new selected units.
			// NOTE: Always set this last, so that other values are set before the save state fires.
			SelectedUnits = Units.Contains(currentUnits) ? currentUnits : firstUnits;
		}

		/// <summary>
		/// Update the data types against the new filter.
		/// </summary>
		public void RefreshDataTypes()
		{
			DataTypeEnum currentType = SelectedDataType;

			DataTypes = Enum.GetValues(typeof(DataTypeEnum)).OfType<DataTypeEnum>()
				.Where(type => IsDataTypeValid(type)).OrderBy(type => new DataType(type).Description);

			// With every type filtered out, this falls back to the enum's default value.
			SelectedDataType = DataTypes.Contains(currentType) ? currentType : DataTypes.FirstOrDefault();
		}

		/// <summary>
		/// Fires when the data type changes.
		/// </summary>
		private void OnSelectedDataTypeChangedInternal()
		{
			// No try/finally: if RefreshUnits throws, the flag stays set and later unit changes
			// raise no event.
			m_DeferUpdateEvents = true;
			RefreshUnits();
			m_DeferUpdateEvents = false;

			// Notify subscribers of the change in units.
			if (SelectedDataTypeChanged != null)
			{
				SelectedDataTypeChanged(this, System.EventArgs.Empty);
			}
			if (SelectedUnitChanged != null)
			{
				SelectedUnitChanged(this, System.EventArgs.Empty);
			}
		}

		/// <summary>
		/// Determines if the data type should be displayed.
		/// </summary>
		/// <param name="dataType">The data type to be checked.</param>
		/// <returns>True if the data type should be shown in the available types.</returns>
		protected virtual Boolean IsDataTypeValid(DataTypeEnum dataType)
		{
			FilterEventArgs<DataTypeEnum> args = new FilterEventArgs<DataTypeEnum>(dataType);
			if (FilterDataTypes != null)
			{
				FilterDataTypes(this, args);
			}
			// With no subscribers every item is accepted; with several, the last handler to set
			// Accepted decides.
			return args.Accepted;
		}

		/// <summary>
		/// Determines if the data unit should be displayed.
		/// </summary>
		/// <param name="dataUnit">The data unit to be checked.</param>
		/// <returns>True if the data unit should be shown in the available units.</returns>
		protected virtual Boolean IsDataUnitValid(UnitsEnum dataUnit)
		{
			FilterEventArgs<UnitsEnum> args = new FilterEventArgs<UnitsEnum>(dataUnit);
			if (FilterUnits != null)
			{
				FilterUnits(this, args);
			}
			return args.Accepted;
		}

	}

	public class FilterEventArgs<T> : System.EventArgs
	{
		public Boolean Accepted { get; set; }

		public T Item { get { return m_Item; } }
		private T m_Item = default(T);

		public FilterEventArgs(T item)
		{
			this.Accepted = true;
			this.m_Item = item;
		}
	}
}
