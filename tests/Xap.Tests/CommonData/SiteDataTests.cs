/*
 * Checks that a ValmebexPoint saved to XML under one culture loads with the same values under
 * another, and that a document without a point loads as null.
 */
using System.Globalization;
using System.Threading;
using System.Xml;
using DalleRex.CommonData;
using Xunit;

namespace Xap.Tests.CommonData
{
    public class SiteDataTests
    {
        [Fact]
        public void PointSavedUnderOneCultureLoadsUnderAnother()
        {
            // The thread culture is restored in the finally block so later tests are unaffected.
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            XmlDocument doc = new XmlDocument();
            try
            {
                // German formatting uses a comma as the decimal separator, so a culture-bound save
                // would not read back under the invariant culture.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                new ValmebexPoint(51.5, -0.125).OnSave(doc);
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                ValmebexPoint point = ValmebexPoint.OnLoad(doc);

                Assert.Equal(51.5, point.m_x);
                Assert.Equal(-0.125, point.m_y);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }
            Assert.Null(ValmebexPoint.OnLoad(new XmlDocument()));
        }
    }
}
