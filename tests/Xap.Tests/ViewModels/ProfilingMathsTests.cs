/*
 * Checks that ProfilingMaths, built for a 100 mm pipe and one insertion point, gives the expected
 * insertion factor from GetFi and profile factor from GetFp.
 */
using Xap.Application.ViewModels;
using Xunit;

namespace Xap.Tests.ViewModels
{
    public class ProfilingMathsTests
    {
        // Prime Probe 2 programming (job 10): the insertion and profile factors for a 100 mm pipe.
        [Theory]
        [InlineData(InsertionPoint.InsertionEnum.CenterLine, 1.1376, 0.8439)]
        [InlineData(InsertionPoint.InsertionEnum.OneEigth, 1.2513, 1.0)]
        [InlineData(InsertionPoint.InsertionEnum.SevenEights, 0.9905, 1.0)]
        public void FactorsFollowTheInsertionPoint(InsertionPoint.InsertionEnum point, double fi, double fp)
        {
            var maths = new ProfilingMaths(100, point);

            // Both factors are compared exactly, with no rounding tolerance.
            Assert.Equal(fi, maths.GetFi());
            Assert.Equal(fp, maths.GetFp());
        }
    }
}
