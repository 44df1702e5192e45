/*
 * Checks that CsvExporter.FormatForCSV leaves plain text as it is and wraps a text holding a
 * quote, comma or line break in quotes, with each inner quote doubled, so that 5" becomes "5""".
 * It also checks that numbers and dates come out the same whatever the thread's culture is.
 */
using System;
using System.Globalization;
using System.Threading;
using Xap.Application.Utility;
using Xunit;

namespace Xap.Tests.App
{
    public class CsvExporterTests
    {
        [Fact]
        public void FieldsWithQuotesCommasOrLineBreaksAreQuoted()
        {
            Assert.Equal("Main St", CsvExporter.FormatForCSV("Main St"));
            Assert.Equal("\"5\"\" main, north\"", CsvExporter.FormatForCSV("5\" main, north"));
            Assert.Equal("\"line1\nline2\"", CsvExporter.FormatForCSV("line1\nline2"));
        }

        [Fact]
        public void NumbersAndDatesIgnoreTheUserCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // German formatting would give "1,5" and "05.03.2020 14:07:09". Expecting "1.5" and
            // day-first slashes (5 March as "05/03/2020") shows that the exporter applies its own
            // formats.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("1.5", CsvExporter.FormatForCSV(1.5));
                Assert.Equal("05/03/2020 14:07:09", CsvExporter.FormatForCSV(new DateTime(2020, 3, 5, 14, 7, 9)));
            }
            finally
            {
                // Restore the culture in finally so that later tests running on this thread don't
                // inherit German formatting, even when an assertion fails.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
