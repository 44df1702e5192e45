/*
 * Tests DataUnitsType on conversion within a unit group, including temperature offsets and a
 * missing reading. Units without a shared group fail in three different ways, one per entry point.
 * The tests also check equality in hash sets, listing the convertible units of a group, and
 * parsing descriptions and aliases back into DataUnitsEnum values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalleRex.CommonData;
using Xunit;

namespace Xap.Tests.CommonData
{
    public class DataUnitsTypeTests
    {
        [Fact]
        public void ConvertsThroughTheBaseUnitOfTheGroup()
        {
            // 120 L/min is 7200 L/h, and 7200 / 1000 gives 7.2 m³/h. 100 °C is 100 × 9/5 + 32 =
            // 212 °F, and 32 °F gives (32 − 32) × 5/9 = 0 °C.
            Assert.Equal(7.2m, DataUnitsType.ConvertUnits(120m, DataUnitsEnum.LitresPerMinute, DataUnitsEnum.CubicMetresPerHour));
            Assert.Equal(1000m, DataUnitsType.ConvertUnits(1m, DataUnitsEnum.Metres, DataUnitsEnum.MilliMetres));
            Assert.Equal(212m, DataUnitsType.ConvertUnits(100m, DataUnitsEnum.DegreesCentigrade, DataUnitsEnum.DegreesFarenheit));
            Assert.Equal(0m, DataUnitsType.ConvertUnits(32m, DataUnitsEnum.DegreesFarenheit, DataUnitsEnum.DegreesCentigrade));
        }

        [Fact]
        public void KelvinIsCentigradePlus273_15()
        {
            // Kelvin is a pure offset of 273.15 from Centigrade, in both directions.
            Assert.Equal(273.15m, DataUnitsType.ConvertUnits(0m, DataUnitsEnum.DegreesCentigrade, DataUnitsEnum.DegreesKelvin));
            Assert.Equal(-273.15m, DataUnitsType.ConvertUnits(0m, DataUnitsEnum.DegreesKelvin, DataUnitsEnum.DegreesCentigrade));
        }

        [Fact]
        public void UnitsWithNoCommonGroupFailEachInItsOwnWay()
        {
            // The decimal overload throws, the double overload returns NO_VALUE, and
            // TryConvertUnits returns false with the input value 5 left in result.
            Assert.Throws<LoggedDataException>(() => DataUnitsType.ConvertUnits(1m, DataUnitsEnum.LitresPerSecond, DataUnitsEnum.Metres));
            Assert.Equal(LoggingFunction.NO_VALUE, DataUnitsType.ConvertUnits(1.0, DataUnitsEnum.LitresPerSecond, DataUnitsEnum.Metres));

            decimal result;
            Assert.False(DataUnitsType.TryConvertUnits(5m, DataUnitsEnum.LitresPerSecond, DataUnitsEnum.Metres, out result));
            Assert.Equal(5m, result);
        }

        [Fact]
        public void EqualUnitsFindEachOtherInAHashSet()
        {
            // The enum converts implicitly inside the set initializer, and lookup works through
            // value equality and hashing.
            Assert.Contains(new DataUnitsType(DataUnitsEnum.Litres), new HashSet<DataUnitsType> { DataUnitsEnum.Litres });
            Assert.Contains(new LoggingFunctionType(LoggingFunctionEnum.Flow), new HashSet<LoggingFunctionType> { LoggingFunctionEnum.Flow });
        }

        [Fact]
        public void AUnitConvertsToTheOtherUnitsOfItsGroup()
        {
            // Flow units list other flow units, and volume units list other volume units.
            var flow = new DataUnitsType(DataUnitsEnum.CubicMetresPerHour).GetConvertableUnits().Select(u => u.DataUnitsEnum);
            Assert.Contains(DataUnitsEnum.LitresPerSecond, flow);
            Assert.Contains(DataUnitsEnum.UnitsUSGallonsPerMinute, flow);
            var volume = new DataUnitsType(DataUnitsEnum.Litres).GetConvertableUnits().Select(u => u.DataUnitsEnum);
            Assert.Contains(DataUnitsEnum.CubicMetres, volume);
            Assert.Contains(DataUnitsEnum.UnitsUSGallons, volume);
        }

        [Fact]
        public void MissingReadingIsNeverScaled()
        {
            // NO_VALUE passes through unchanged instead of being multiplied by 1000.
            Assert.Equal(LoggingFunction.NO_VALUE, DataUnitsType.ConvertUnits(LoggingFunction.NO_VALUE, DataUnitsEnum.Metres, DataUnitsEnum.MilliMetres));
        }

        [Fact]
        public void EveryUnitParsesBackFromItsShortAndLongDescription()
        {
            // Unknown has no description to round-trip, so it is left out.
            foreach (DataUnitsEnum unit in Enum.GetValues(typeof(DataUnitsEnum)).Cast<DataUnitsEnum>().Where(u => u != DataUnitsEnum.Unknown))
            {
                // Both forms of every description must parse back to the same unit.
                Assert.Equal(unit, DataUnitsType.Parse(DataUnitsType.GetDescription(unit, true)));
                Assert.Equal(unit, DataUnitsType.Parse(DataUnitsType.GetDescription(unit, false)));
            }
        }

        [Fact]
        public void ParseTakesEnglishAliasesAndRejectsTheRest()
        {
            // Matching ignores case, and "ml/d" is read as megalitres per day.
            Assert.Equal(DataUnitsEnum.CubicMetresPerHour, DataUnitsType.Parse("M³/H"));
            Assert.Equal(DataUnitsEnum.UnitsMegaLitresPerDay, DataUnitsType.Parse("ml/d"));
            // The true flag lets empty text mean Unitless; without it, empty text throws.
            Assert.Equal(DataUnitsEnum.Unitless, DataUnitsType.Parse("", true));
            Assert.Throws<LoggedDataException>(() => DataUnitsType.Parse(""));
            LoggedDataException e = Assert.Throws<LoggedDataException>(() => DataUnitsType.Parse("furlongs"));
            // The exception message names the text that failed to parse.
            Assert.Contains("furlongs", e.Message);
        }
    }
}
