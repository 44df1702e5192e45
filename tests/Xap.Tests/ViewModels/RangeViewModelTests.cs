/*
 * Checks ElectricalRangeViewModel's range bounds and sensor-type selection, and
 * PhysicalRangeViewModel's transducer-rating selection. A sensor type changes the electrical
 * limits only after RefreshElectricalView has switched to the sensor-type view. A filtered-out or
 * unknown choice falls back to the first entry offered.
 */
using System.Linq;
using Valmebex.Data;
using Xap.Application.ViewModels;
using Xap.Foundation;
using Xunit;

namespace Xap.Tests.ViewModels
{
    public class RangeViewModelTests
    {
        [Fact]
        public void ElectricalLimitsKeepTheirBoundsApart()
        {
            var vm = new ElectricalRangeViewModel();

            vm.ElectricalRange0 = 1;
            vm.ElectricalRange1 = 5;

            // Each inner bound sits 0.01 inside its limit, so 1 + 0.01 = 1.01 and 5 − 0.01 = 4.99,
            // while the outer bounds stay at ±10000.
            Assert.Equal(1.01m, vm.ElectricalRangeBounds.InnerMinimum);
            Assert.Equal(4.99m, vm.ElectricalRangeBounds.InnerMaximum);
            Assert.Equal(-10000m, vm.ElectricalRangeBounds.Minimum);
            Assert.Equal(10000m, vm.ElectricalRangeBounds.Maximum);
        }

        [Fact]
        public void SensorTypeSetsTheLimitsOnlyInTheSensorTypeView()
        {
            var vm = new ElectricalRangeViewModel();
            vm.ElectricalRange0 = 3;
            vm.ElectricalRange1 = 4;

            // Before RefreshElectricalView the selection changes but the 3 to 4 range is kept.
            vm.SelectSensorType(AnalogueSensorTypes.Voltage0To10);
            Assert.Equal(AnalogueSensorTypes.Voltage0To10, vm.SelectedSensorType.SensorType);
            Assert.Equal(3m, vm.ElectricalRange0);

            vm.RefreshElectricalView(UnitsEnum.Electrical);
            Assert.True(vm.ShowSensorTypes);
            Assert.False(vm.ShowRange);
            vm.SelectSensorType(AnalogueSensorTypes.Voltage0To5);
            Assert.Equal(0m, vm.ElectricalRange0);
            Assert.Equal(5m, vm.ElectricalRange1);
        }

        [Fact]
        public void FilteredOutSensorTypeFallsBackToTheFirstOffered()
        {
            var vm = new ElectricalRangeViewModel();
            vm.FilterSensorTypes += (s, e) => e.Accepted = e.Item != AnalogueSensorTypes.NoSensor;
            // FillAnalogueChannelTypes builds the offered list, and the filter handler attached
            // above takes NoSensor out of it.
            vm.FillAnalogueChannelTypes();
            vm.SelectSensorType(AnalogueSensorTypes.Voltage0To10);

            vm.SelectSensorType(AnalogueSensorTypes.NoSensor);

            Assert.DoesNotContain(vm.AvailableSensorTypes, p => p.SensorType == AnalogueSensorTypes.NoSensor);
            // NoSensor is not offered, so the selection moves to Voltage0To2, the first entry
            // left.
            Assert.Equal(AnalogueSensorTypes.Voltage0To2, vm.SelectedSensorType.SensorType);
        }

        [Fact]
        public void SensorRatingGivesTheRangeInTheCurrentUnits()
        {
            var vm = new PhysicalRangeViewModel();
            vm.CurrentUnits = UnitsEnum.Kilopascals;
            vm.PhysicalRange0 = 7;

            // Rating index 4 is 1000, taken as pascals: 1 kPa.
            vm.SelectSensorRating(4);

            // PhysicalRange0 is reset from 7 to 0, and the 1 kPa upper limit is compared after
            // rounding to six places.
            Assert.Equal(0m, vm.PhysicalRange0);
            Assert.Equal(1m, decimal.Round(vm.PhysicalRange1, 6));

            // An unknown index falls back to the first (smallest) rating.
            vm.SelectSensorRating(99);
            Assert.Same(PhysicalRangeViewModel.AvailableTransducerRanges.First(), vm.SelectedTransducerRange);
        }
    }
}
