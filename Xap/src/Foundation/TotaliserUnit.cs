using System.Collections.Generic;
using Valmebex.Data;

namespace Xap.Foundation
{
    /// <summary>
    /// Represents the units used with logging totals
    /// </summary>
    public class TotaliserUnit
    {
        /// <summary>
        /// The only totaliser units; index is the key for lookup and equality.
        /// </summary>
        private static List<TotaliserUnit> totaliserUnits =
            new List<TotaliserUnit>()
            {
                 new TotaliserUnit(0, new Unit(UnitsEnum.CubicMetre),           new[] { new DataType(DataTypeEnum.Totals),    new DataType(DataTypeEnum.FlowMeter) }),
                 new TotaliserUnit(1, new Unit(UnitsEnum.Litre),                new[] { new DataType(DataTypeEnum.Totals),    new DataType(DataTypeEnum.FlowMeter) }),
                 new TotaliserUnit(2, new Unit(UnitsEnum.GallonsPerMinute),     new[] { new DataType(DataTypeEnum.Totals),    new DataType(DataTypeEnum.FlowMeter) })
            };

        /// <summary>
        /// Gets or sets the totaliser index associated with the unit
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// Gets or sets the underlying data unit being represented by this type
        /// </summary>
        public Unit Unit { get; private set; }

        public IEnumerable<DataType> DataTypes { get; private set; }

        /// <summary>
        /// Constructs a new TotaliserUnit with the specificed index and data unit
        /// </summary>
        /// <param name="index">The index of the TotaliserUnit</param>
        /// <param name="dataunit">A data unit value that represents the data type that the TotaliserUnit is associated with</param>
        internal TotaliserUnit(int index, Unit dataunit, IEnumerable<DataType> dataTypes)
        {
            this.DataTypes = dataTypes;
            this.Index = index;
            this.Unit = dataunit;
        }

        /// <summary>
        /// Prints the human readable form of the totaliser unit type
        /// </summary>
        /// <returns>A string representing a human readable form of this totaliser unit type</returns>
        public override string ToString()
        {
            return Unit.ToString();
        }

        /// <summary>
        /// Equality and hash use only the index, so two units with the same index are equal
        /// whatever their unit or data types.
        /// </summary>
        public override bool Equals(object obj)
        {
            return 
                obj is TotaliserUnit && 
                (obj as TotaliserUnit).Index == this.Index;
        }

        public override int GetHashCode()
        {
            return Index.GetHashCode();
        }

        #region Static Methods

        public static List<TotaliserUnit> GetUnits()
        {
            // Returns the shared list itself, so a caller that changes it changes every later
            // lookup.
            return totaliserUnits;
        }

        public static TotaliserUnit GetUnitFromIndex(int index)
        {
            // Returns null when no unit has the index.
            return totaliserUnits.Find((TotaliserUnit unit) => { return unit.Index == index; });
        }

        public static TotaliserUnit GetUnitFromDataUnit(UnitsEnum dataUnit)
        {
            // Returns the first unit whose underlying unit matches, or null.
            return totaliserUnits.Find((TotaliserUnit unit) => { return unit.Unit.Enum == dataUnit; });
        }

        #endregion
    }
}
