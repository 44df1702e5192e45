using System;
using System.Collections.Generic;
using System.Linq;
using Valmebex.MVVM;
using Valmebex.Data;
using Xap.Foundation;
using Xap.Application;

namespace Xap.Application.ViewModels
{
	/// <summary>
	/// Holds the sensor rating choice and the physical range it yields in the current units; the
	/// rating list is shared by every instance.
	/// </summary>
	public class PhysicalRangeViewModel : ViewModelBase
	{
		/// <summary>
		/// The range of transducers which are available for selection.
		/// </summary>
		private static IEnumerable<AnalogTransducerRange> _availableTransducerRanges;

		/// <summary>
		/// The range of transducers which are available for selection.
		/// </summary>
		public static IEnumerable<AnalogTransducerRange> AvailableTransducerRanges
		{
			// Filled once by the static constructor and replaced only when
			// RefreshAvailableTransducerRanges runs again.
			get { return _availableTransducerRanges; }
		}

		/// <summary>
		/// The backing field for the SelectedTransducerRange property.
		/// </summary>
		private AnalogTransducerRange _selectedTransducerRange;

		/// <summary>
		/// The transducer being used.
		/// </summary>
		public AnalogTransducerRange SelectedTransducerRange
		{
			get { return _selectedTransducerRange; }
			set
			{
				_selectedTransducerRange = value;
				OnPropertyChanged(() => SelectedTransducerRange);
				// Picking a new rating resets the start of the range to zero before the end is
				// recomputed from the rating.
				PhysicalRange0 = 0;
				// Reads CurrentUnits, so this setter needs CurrentUnits to be set first.
				CalculatePhysicalRange();
			}
		}

		/// <summary>
		/// The backing field for the PhysicalRange0 property.
		/// </summary>
		private decimal _physicalRange0;

		/// <summary>
		/// The beginning of the physical range.
		/// </summary>
		public decimal PhysicalRange0
		{
			get { return _physicalRange0; }
			set
			{
				_physicalRange0 = value;
				OnPropertyChanged(() => PhysicalRange0);
			}
		}

		/// <summary>
		/// The backing field for the PhysicalRange1 property.
		/// </summary>
		private decimal _physicalRange1;

		/// <summary>
		/// The ending of the physical range.
		/// </summary>
		public decimal PhysicalRange1
		{
			get { return _physicalRange1; }
			set
			{
				_physicalRange1 = value;
				OnPropertyChanged(() => PhysicalRange1);
			}
		}


		/// <summary>
		/// Backing field for the PhysicalRangeBounds property.
		/// </summary>
		private AnalogueSensorRangeBounds m_PhysicalRangeBounds;

		/// <summary>
		/// Bounds for the physical range.
		/// </summary>
		public AnalogueSensorRangeBounds PhysicalRangeBounds
		{
			get { return m_PhysicalRangeBounds; }
			set
			{
				m_PhysicalRangeBounds = value;
				OnPropertyChanged(() => PhysicalRangeBounds);
			}
		}

		/// <summary>
		/// Backing field for the CurrentUnits property.
		/// </summary>
		private Unit _currentUnits;

		/// <summary>
		/// Units used for the bar graph.
		/// </summary>
		public Unit CurrentUnits
		{
			get { return _currentUnits; }
			set
			{
				_currentUnits = value;
				OnPropertyChanged(() => CurrentUnits);
				OnPropertyChanged(() => UnitsDescription);
				// The range is recomputed from the rating only while the rating is shown;
				// otherwise PhysicalRange1 keeps the value already held.
				if (ShowRating)
				{
					// Dereferences the selected rating, so a rating must be selected before units
					// change while ShowRating is true.
					CalculatePhysicalRange();
				}
			}
		}

		/// <summary>
		/// The abbreviation for the currently-selected units.
		/// </summary>
		public string UnitsDescription
		{
			// Throws if CurrentUnits is still null, which it is until the first assignment.
			get { return CurrentUnits.Abbreviation; }
		}

		/// <summary>
		/// Backing field for the ShowRange property.
		/// </summary>
		private bool _showRange;

		/// <summary>
		/// Whether the physical range bounds are visible.
		/// </summary>
		public bool ShowRange
		{
			get { return _showRange; }
			set
			{
				_showRange = value;
				OnPropertyChanged(() => ShowRange);
			}
		}


		/// <summary>
		/// Backing field for the ShowRating property.
		/// </summary>
		private bool _showRating;

		/// <summary>
		/// Whether the sensor rating is visible.
		/// </summary>
		public bool ShowRating
		{
			get { return _showRating; }
			set
			{
				_showRating = value;
				OnPropertyChanged(() => ShowRating);
			}
		}

		/// <summary>
		/// Initializes static members of the PhysicalRangeViewModel class.
		/// </summary>
		static PhysicalRangeViewModel()
		{
			RefreshAvailableTransducerRanges();
		}

		/// <summary>
		/// Initializes a new instance of the PhysicalRangeViewModel class.
		/// </summary>
		public PhysicalRangeViewModel()
		{
			PhysicalRangeBounds = new AnalogueSensorRangeBounds();
			// Outer limits are fixed at -10000..10000; the inner limits start equal to them until
			// AdjustRangeBounds moves the inner pair.
			PhysicalRangeBounds.InnerMinimum = PhysicalRangeBounds.Minimum = -10000;
			PhysicalRangeBounds.InnerMaximum = PhysicalRangeBounds.Maximum = 10000;
		}

		/// <summary>
		/// Sets the list of available transducer ranges.
		/// </summary>
		public static void RefreshAvailableTransducerRanges()
		{
			// NOTE: Make sure that the index numbers remain the same.
			_availableTransducerRanges = new List<AnalogTransducerRange>()
			{
				new AnalogTransducerRange(75, 0, UnitsEnum.Pascal),
				new AnalogTransducerRange(150, 1, UnitsEnum.Pascal),
				new AnalogTransducerRange(350, 2, UnitsEnum.Pascal),
				new AnalogTransducerRange(700, 3, UnitsEnum.Pascal),
				new AnalogTransducerRange(1000, 4, UnitsEnum.Kpa),
				new AnalogTransducerRange(1500, 5, UnitsEnum.Kpa),
				new AnalogTransducerRange(2000, 6, UnitsEnum.Kpa),
				new AnalogTransducerRange(3000, 7, UnitsEnum.Kpa),
				new AnalogTransducerRange(3500, 8, UnitsEnum.Kpa),
				new AnalogTransducerRange(5000, 9, UnitsEnum.Kpa),
				new AnalogTransducerRange(7000, 10, UnitsEnum.Kpa),
				new AnalogTransducerRange(10000, 11, UnitsEnum.Kpa),
				new AnalogTransducerRange(15000, 12, UnitsEnum.Kpa),
				new AnalogTransducerRange(16000, 13, UnitsEnum.Kpa),
				new AnalogTransducerRange(20000, 14, UnitsEnum.Kpa),
				new AnalogTransducerRange(25000, 15, UnitsEnum.Kpa),
				new AnalogTransducerRange(30000, 16, UnitsEnum.Kpa),
				new AnalogTransducerRange(35000, 17, UnitsEnum.Kpa),
				new AnalogTransducerRange(60000, 18, UnitsEnum.Kpa)
			};
		}

		/// <summary>
		/// Converts the selected transducer unit into the current unit and passes it to the text view.
		/// </summary>
		private void CalculatePhysicalRange()
		{
			decimal upperBound = _selectedTransducerRange.Value;
			// The rating is always taken as pascals here, whatever unit the entry was built with.
			// If the conversion fails, upperBound is the out value TryConvertUnits leaves, not the
			// value set on the line above.
			Unit.TryConvertUnits(_selectedTransducerRange.Value, UnitsEnum.Pascal, (UnitsEnum)CurrentUnits, out upperBound);
			PhysicalRange1 = upperBound;
		}

		/// <summary>
		/// Adjusts the selected range boundary controls when the text boxes are changed.
		/// </summary>
		private void AdjustRangeBounds()
		{
			// Don't allow the boundaries to overlap.
			PhysicalRangeBounds.InnerMinimum = PhysicalRange0 + 0.01M;
			// With a 0.01 gap on each side, a range of 0 to 100 gives an inner minimum of 0.01 and
			// an inner maximum of 99.99, so the start stays below the end.
			PhysicalRangeBounds.InnerMaximum = PhysicalRange1 - 0.01M;
		}

		/// <summary>
		/// Constrains the selected range to fit the boundaries.
		/// </summary>
		private void ConstrainRangeBounds()
		{
			// Clamps the start into [Minimum, InnerMaximum] and the end into [InnerMinimum,
			// Maximum]; the end is read after the start has been written.
			PhysicalRange0 = Math.Max(PhysicalRangeBounds.Minimum, Math.Min(PhysicalRangeBounds.InnerMaximum, PhysicalRange0));
			PhysicalRange1 = Math.Max(PhysicalRangeBounds.InnerMinimum, Math.Min(PhysicalRangeBounds.Maximum, PhysicalRange1));
		}

		/// <summary>
		/// ShowRating is set before the rating is reselected, so the units handler and this method
		/// agree on whether the range is recomputed.
		/// </summary>
		internal void RefreshPhysicalView(bool showRating, bool showRange)
		{
			ShowRange = showRange;
			ShowRating = showRating;
			if (showRating)
			{
				// Matches the stored upper value against the raw rating values; if none matches,
				// the first rating is used. Either way PhysicalRange0 is reset to zero.
				SelectedTransducerRange = AvailableTransducerRanges.FirstOrDefault(i => i.Value == PhysicalRange1)
					?? AvailableTransducerRanges.FirstOrDefault();
			}
		}

		/// <summary>
		/// Attempt to search the sensor rating by the given index.
		/// </summary>
		/// <param name="sensorIndex">The sensor index to search for.</param>
		internal void SelectSensorRating(byte sensorIndex)
		{
			// Falls back to the first rating when no entry has this index, so an unknown index
			// quietly selects the smallest rating.
			SelectedTransducerRange = AvailableTransducerRanges.FirstOrDefault(i => i.SensorIndex == sensorIndex) 
				?? AvailableTransducerRanges.FirstOrDefault();
		}

	}
}
