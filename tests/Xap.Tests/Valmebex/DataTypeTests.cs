/*
 * Checks the texts, parsing and ordering of DataType and ReadingsType, the text and data list of
 * LoggingFunction, and the spans of DynamicRangeEnum values. Texts are read with the invariant
 * culture, so the results do not depend on the machine's language.
 */
using System;
using System.Globalization;
using Valmebex.Data;
using Xunit;

namespace Xap.Tests.ValmebexLibrary
{
    /// <summary>
    /// Job 17 (Valmebex.Data): data types, readings types and their texts.
    /// </summary>
    public class DataTypeTests
    {
        [Fact]
        public void DataTypeTextsComeFromTheResources()
        {
            var culture = CultureInfo.InvariantCulture;
            Assert.Equal("Dissolved Oxygen", new DataType(DataTypeEnum.DissolvedOxygen).ToString(culture));
            // A text need not match its enum name: FlowRate reads "Flow".
            Assert.Equal("Flow", new DataType(DataTypeEnum.FlowRate).ToString(culture));
            Assert.Equal("<ANAOUTPUT>", new DataType(DataTypeEnum.AnaOutput).ToString(culture));
        }

        [Fact]
        public void DataTypeParsesItsText()
        {
            Assert.Equal(DataTypeEnum.UVEnergy, DataType.Parse("UV Energy").Value);
            DataType result;
            // Parsing is exact: a trailing space fails and leaves result null. Parse throws
            // FormatException on null as well.
            Assert.False(DataType.TryParse("Colour ", out result));
            Assert.Null(result);
            Assert.Throws<FormatException>(() => DataType.Parse(null));
        }

        [Fact]
        public void ReadingsTypeTextsAndParse()
        {
            var culture = CultureInfo.InvariantCulture;
            Assert.Equal("Comparison", new ReadingsType(ReadingsTypeEnum.Comparision).ToString(culture));
            // Comparision reads "Comparison" and DailyTotal reads "Period Total".
            Assert.Equal("Period Total", new ReadingsType(ReadingsTypeEnum.DailyTotal).ToString(culture));
            Assert.Equal(ReadingsTypeEnum.CumulativeTotal, ReadingsType.Parse("Cumulative Total").ReadingsTypeEnum);
            Assert.Equal(ReadingsTypeEnum.Unknown, ReadingsType.Parse("Unknown").ReadingsTypeEnum);
            // Unknown has a text of its own and parses; an unmatched text throws FormatException.
            Assert.Throws<FormatException>(() => ReadingsType.Parse("Median"));
        }

        [Fact]
        public void ReadingsTypeOrdersByValue()
        {
            Assert.True(new ReadingsType(ReadingsTypeEnum.Min).CompareTo(ReadingsTypeEnum.Max) < 0);
            // CompareTo takes an enum value; a string is not parsed but throws ArgumentException.
            Assert.Throws<ArgumentException>(() => new ReadingsType().CompareTo("Max"));
        }

        [Fact]
        public void LoggingFunctionDescribesItself()
        {
            var function = new LoggingFunction(DataTypeEnum.Pressure, UnitsEnum.Metres, "1", ReadingsTypeEnum.Max);
            // The text joins the readings type, the data type and the given name, here "Max
            // Pressure 1"; the units do not appear.
            Assert.Equal("Max Pressure 1", function.ToString(CultureInfo.InvariantCulture));

            // Values and timestamps pair up by position, and a null value is kept as a point with
            // no value.
            function.AddData(new double?[] { 1.5, null }, new[] { new DateTime(2020, 1, 1), new DateTime(2020, 1, 2) });
            Assert.Equal(2, function.DataList.Count);
            Assert.Null(function.DataList[1].Value);
            Assert.Equal(new DateTime(2020, 1, 2), function.DataList[1].Timestamp);
        }

        [Fact]
        public void DynamicRangesGiveTheirSpan()
        {
            Assert.Equal(TimeSpan.FromDays(3), DynamicRangeEnum.Last3Days.ToTimespan());
            // LastMonth is a fixed 30 days, not a calendar month.
            Assert.Equal(TimeSpan.FromDays(30), DynamicRangeEnum.LastMonth.ToTimespan());
            // UseCustomDateRange has no fixed span, so it throws.
            Assert.Throws<InvalidOperationException>(() => DynamicRangeEnum.UseCustomDateRange.ToTimespan());
        }
    }
}
