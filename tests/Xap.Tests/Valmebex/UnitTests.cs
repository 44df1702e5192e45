/*
 * Pins the behaviour of the static Unit class: conversions with ConvertUnits and TryConvertUnits,
 * the unit list for a data type, Parse and TryParse, and description and abbreviation lookup.
 * Decimal calls are checked for exact results, and double calls within a stated number of decimal
 * places. Alias members such as litres and Litre are expected to behave alike.
 */
using System;
using System.Globalization;
using System.Linq;
using Valmebex.Data;
using Xunit;

namespace Xap.Tests.ValmebexLibrary
{
    /// <summary>
    /// Job 17 (Valmebex.Data): unit conversions, unit names and parsing.
    /// </summary>
    public class UnitTests
    {
        [Fact]
        public void FlowConvertsThroughTheBaseUnit()
        {
            // 120 L/min is 7200 L/h, which is 7.2 m³/h.
            Assert.Equal(7.2m, Unit.ConvertUnits(120m, UnitsEnum.LitresPerMinute, UnitsEnum.CubicMetresPerHour));
            // 7.2 m³/h is 7200 L over 3600 s, which is 2 L/s.
            Assert.Equal(2m, Unit.ConvertUnits(7.2m, UnitsEnum.m3_per_hour, UnitsEnum.L_per_second));
        }

        [Fact]
        public void TemperatureUsesOffsets()
        {
            // 100 × 9/5 + 32 = 212, so the offset is applied as well as the scale.
            Assert.Equal(212m, Unit.ConvertUnits(100m, UnitsEnum.DegreesCentigrade, UnitsEnum.DegreesFarenheit));
            Assert.Equal(273.15m, Unit.ConvertUnits(0m, UnitsEnum.DegreesCentigrade, UnitsEnum.DegreesKelvin));
            // The reverse direction subtracts the 273.15 offset, so 0 K gives −273.15 °C.
            Assert.Equal(-273.15m, Unit.ConvertUnits(0m, UnitsEnum.DegreesKelvin, UnitsEnum.DegreesCentigrade));
        }

        [Fact]
        public void PressureUnitsOfTheDeviceConvert()
        {
            // The transducer ranges are given in Pascal and shown in kPa.
            Assert.Equal(1.0, Unit.ConvertUnits(1000.0, UnitsEnum.Pascal, UnitsEnum.Kpa), 6);
            // With a precision given, the double overload rounds both values, so only three
            // decimal places must agree.
            Assert.Equal(10.198, Unit.ConvertUnits(1.0, UnitsEnum.Bar, UnitsEnum.Metres), 3);
        }

        [Fact]
        public void TotaliserUnitsConvertBetweenEachOther()
        {
            Assert.Equal(1500m, Unit.ConvertUnits(1.5m, UnitsEnum.CubicMetre, UnitsEnum.Litre));
            Assert.Equal(2m, Unit.ConvertUnits(2000m, UnitsEnum.litres, UnitsEnum.Kilolitre));
            Assert.Equal(264.172052, Unit.ConvertUnits(1.0, UnitsEnum.CubicMetre, UnitsEnum.GallonsPerMinute), 6);

            var totals = Unit.UnitsFromDataType(DataTypeEnum.Totals).Select(u => u.Enum).ToList();
            Assert.Contains(UnitsEnum.CubicMetres, totals);
            Assert.Contains(UnitsEnum.Litres, totals);
        }

        [Fact]
        public void ErrorMarkerAndForeignUnitsAreNotConverted()
        {
            // The value −9999.99 comes back unchanged instead of being scaled from metres to feet.
            Assert.Equal(-9999.99, Unit.ConvertUnits(-9999.99, UnitsEnum.Metres, UnitsEnum.Feet));
            Assert.Throws<UnitConversionException>(() => Unit.ConvertUnits(1m, UnitsEnum.Metres, UnitsEnum.Litres));

            decimal result;
            // On failure TryConvertUnits returns false and leaves the input value in result, while
            // volts to millivolts multiplies by 1000.
            Assert.False(Unit.TryConvertUnits(5m, UnitsEnum.Volts, UnitsEnum.Bar, out result));
            Assert.Equal(5m, result);
            Assert.True(Unit.TryConvertUnits(5m, UnitsEnum.Volts, UnitsEnum.MilliVolt, out result));
            Assert.Equal(5000m, result);
        }

        [Fact]
        public void ParseTakesAbbreviationOrDescription()
        {
            // A PrimeProbe reply names its pipe units by abbreviation, e.g. "0-300-2.000-in".
            Assert.Equal(UnitsEnum.Inches, Unit.Parse("in").Enum);
            Assert.Equal(UnitsEnum.CubicMetresPerHour, Unit.Parse("m³/h").Enum);
            Assert.Equal(UnitsEnum.LitresPerSecond, Unit.Parse("litres per second").Enum);

            Unit unit;
            // Unknown text makes TryParse return false with a null unit, while Parse throws
            // FormatException.
            Assert.False(Unit.TryParse("furlongs", out unit));
            Assert.Null(unit);
            Assert.Throws<FormatException>(() => Unit.Parse("furlongs"));
        }

        [Fact]
        public void AliasesShowTheSameUnit()
        {
            var culture = CultureInfo.InvariantCulture;
            Assert.Equal("litres", Unit.GetDescription(UnitsEnum.Litre, culture));
            Assert.Equal("metres", Unit.GetDescription(UnitsEnum.METRE, culture));
            Assert.Equal("mm", Unit.GetAbbreviation(UnitsEnum.Millimetre));
            // A member with no description is shown as its own name in angle brackets.
            Assert.Equal("<Milligray_Per_Hour>", Unit.GetDescription(UnitsEnum.Milligray_Per_Hour, culture));
        }
    }
}
