using System;
using System.Collections.Generic;

namespace DalleRex.CommonData
{
	/// <summary>
	/// Units of one logging function that convert into each other through a base unit, e.g.
	/// litres per second, litres per minute, cubic metres per hour. The base unit is the first of
	/// Units.
	/// </summary>
	public class UnitGroup
	{
		public DataUnitsEnum BaseUnit { get; private set; }

		public LoggingFunctionEnum DataType { get; private set; }

		public Dictionary<DataUnitsEnum, UnitPair> Units { get; private set; }

		/// <summary>
		/// The base unit goes first with a factor of 1; a later pair for a unit already held is
		/// ignored.
		/// </summary>
		public UnitGroup(DataUnitsEnum baseUnit, LoggingFunctionEnum dataType, params UnitPair[] unitPairs)
		{
			BaseUnit = baseUnit;
			DataType = dataType;
			Units = new Dictionary<DataUnitsEnum, UnitPair>();
			Units.Add(baseUnit, new UnitPair(baseUnit, 1));
			foreach (UnitPair pair in unitPairs)
				if (!Units.ContainsKey(pair.Unit))
					Units.Add(pair.Unit, pair);
		}

		public bool IsConvertable(DataUnitsEnum unit)
		{
			return Units.ContainsKey(unit);
		}

		/// <summary>
		/// Converts into the base unit, then out of it into the new unit. Units outside the group
		/// throw KeyNotFoundException.
		/// </summary>
		public decimal ConvertUnits(decimal mReading, DataUnitsEnum eCurrentUnits, DataUnitsEnum eNewUnits)
		{
			return Units[eNewUnits].FromBase(Units[eCurrentUnits].ToBase(mReading));
		}
	}

	/// <summary>
	/// A unit of a group with its conversions from and to the group's base unit.
	/// </summary>
	public class UnitPair
	{
		private readonly UnitConversionDelegate m_FromBase;
		private readonly UnitConversionDelegate m_ToBase;

		public DataUnitsEnum Unit { get; private set; }

		/// <summary>
		/// factor is how many of this unit make one base unit.
		/// </summary>
		public UnitPair(DataUnitsEnum unit, decimal factor)
			: this(unit, v => v * factor, v => v / factor)
		{
		}

		internal UnitPair(DataUnitsEnum unit, UnitConversionDelegate fromBase, UnitConversionDelegate toBase)
		{
			Unit = unit;
			m_FromBase = fromBase;
			m_ToBase = toBase;
		}

		public decimal FromBase(decimal value)
		{
			return m_FromBase(value);
		}

		public decimal ToBase(decimal value)
		{
			return m_ToBase(value);
		}
	}
}
