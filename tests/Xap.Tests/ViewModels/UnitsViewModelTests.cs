/*
 * Checks how UnitsViewModel's unit list and selected unit follow SelectedDataType. A unit that is
 * still valid for the new type is kept; otherwise the type's default is taken. The FilterUnits and
 * FilterDataTypes handlers narrow what is offered, and the order of events on a type change is
 * also checked.
 */
using System.Collections.Generic;
using System.Linq;
using Valmebex.Data;
using Xap.Application.ViewModels;
using Xunit;

namespace Xap.Tests.ViewModels
{
    public class UnitsViewModelTests
    {
        [Fact]
        public void DataTypeChangeKeepsAValidUnitElseTakesTheDefault()
        {
            var vm = new UnitsViewModel();

            vm.SelectedDataType = DataTypeEnum.Pressure;
            Assert.Equal(UnitsEnum.Bar, vm.SelectedUnits);

            // Feet is a depth unit too, so it stays.
            vm.SelectedUnits = UnitsEnum.Feet;
            vm.SelectedDataType = DataTypeEnum.Depth;
            Assert.Equal(UnitsEnum.Feet, vm.SelectedUnits);

            vm.SelectedDataType = DataTypeEnum.Temperature;
            // Feet is not a temperature unit, so the default FDegrees is taken and Units is
            // rebuilt for temperature.
            Assert.Equal(UnitsEnum.FDegrees, vm.SelectedUnits);
            Assert.Contains(UnitsEnum.DegreesCentigrade, vm.Units);
            Assert.DoesNotContain(UnitsEnum.Feet, vm.Units);
        }

        [Fact]
        public void FilteredUnitsLeaveTheFirstRemainingOne()
        {
            var vm = new UnitsViewModel();
            vm.FilterUnits += (s, e) => e.Accepted = e.Item == UnitsEnum.MetresPerSecond || e.Item == UnitsEnum.FeetPerSecond;

            vm.SelectedDataType = DataTypeEnum.Velocity;

            // Only the two accepted velocity units remain, with feet per second listed first, and
            // it becomes the selection.
            Assert.Equal(new[] { UnitsEnum.FeetPerSecond, UnitsEnum.MetresPerSecond }, vm.Units.ToArray());
            Assert.Equal(UnitsEnum.FeetPerSecond, vm.SelectedUnits);
        }

        [Fact]
        public void DataTypeChangeRaisesOneUnitChangeAfterTheTypeChange()
        {
            var vm = new UnitsViewModel();
            var events = new List<string>();
            vm.SelectedDataTypeChanged += (s, e) => events.Add("type");
            vm.SelectedUnitChanged += (s, e) => events.Add("unit " + vm.SelectedUnits);

            vm.SelectedDataType = DataTypeEnum.Pressure;

            // Exactly one unit event follows the type event, and its handler already reads the new
            // unit, Bar.
            Assert.Equal(new[] { "type", "unit Bar" }, events);
        }

        [Fact]
        public void FilteredDataTypesOnlyAreOffered()
        {
            var vm = new UnitsViewModel();
            vm.FilterDataTypes += (s, e) => e.Accepted = e.Item == DataTypeEnum.Pulse || e.Item == DataTypeEnum.Event;

            vm.RefreshDataTypes();

            Assert.Equal(2, new List<DataTypeEnum>(vm.DataTypes).Count);
            // RefreshDataTypes offers only the two accepted types and keeps the selection among
            // them.
            Assert.Contains(vm.SelectedDataType, vm.DataTypes);
        }
    }
}
