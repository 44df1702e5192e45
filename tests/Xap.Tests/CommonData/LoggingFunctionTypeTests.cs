/*
 * Checks that LoggingFunctionType turns functions into text and back, matches function names
 * inside longer text, and picks default units.
 */
using System;
using DalleRex.CommonData;
using Xunit;

namespace Xap.Tests.CommonData
{
    public class LoggingFunctionTypeTests
    {
        [Fact]
        public void EveryFunctionParsesBackFromItsName()
        {
            // Covers each value from None up to LASTENUM, with LASTENUM itself excluded. Both text
            // forms must parse back to the same value.
            for (LoggingFunctionEnum f = LoggingFunctionEnum.None; f < LoggingFunctionEnum.LASTENUM; f++)
            {
                Assert.Equal(f, LoggingFunctionType.Parse(new LoggingFunctionType(f).ToString()));
                Assert.Equal(f, LoggingFunctionType.Parse(new LoggingFunctionType(f).ToString(true)));
            }
        }

        [Fact]
        public void ParseFindsTheFunctionInsideLongerText()
        {
            // A match inside longer text and regardless of case is accepted. Text with no match
            // gives Unknown rather than throwing.
            Assert.Equal(LoggingFunctionEnum.DissolvedOxygen, LoggingFunctionType.ParseNoException("Ch2 D.Oxygen"));
            Assert.Equal(LoggingFunctionEnum.ChangeOfState, LoggingFunctionType.ParseNoException("changeofstate input"));
            Assert.Equal(LoggingFunctionEnum.Unknown, LoggingFunctionType.ParseNoException("battery"));
        }

        [Fact]
        public void ParseOfUnknownTextThrowsNamingIt()
        {
            LoggedDataException e = Assert.Throws<LoggedDataException>(() => LoggingFunctionType.Parse("battery"));
            Assert.Contains("(battery)", e.Message);
        }

        [Fact]
        public void DefaultUnitsPreferTheUnitGroup()
        {
            Assert.Equal(DataUnitsEnum.MilliMetresPerHour, LoggingFunctionType.GetDefaultUnits(LoggingFunctionEnum.Rainfall));
            Assert.Equal(DataUnitsEnum.Metres, LoggingFunctionType.GetDefaultUnits(LoggingFunctionEnum.Height));
            Assert.Equal(DataUnitsEnum.OnOff, LoggingFunctionType.GetDefaultUnits(LoggingFunctionEnum.ChangeOfState));
            // Assert.Throws needs the exact type, so Unknown must throw a plain Exception and not
            // a subclass.
            Assert.Throws<Exception>(() => LoggingFunctionType.GetDefaultUnits(LoggingFunctionEnum.Unknown));
        }
    }
}
