using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Valmebex.Data;
using Xap.Application;
using Xap.Application.Pages;
using Xap.Application.Utility;
using Xap.Application.ViewModels;
using Xap.Foundation;
using Xap.Foundation.Communications;
using Xap.Tests.Device;
using Xap.Tests.Foundation;
using Xunit;

namespace Xap.Tests.App
{
    [Collection("App")]
    public class DataViewJobsTests
    {
        static readonly DateTime First = new DateTime(2012, 9, 10, 12, 0, 0), Last = new DateTime(2012, 9, 11, 12, 0, 0);

        static void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++)
                Thread.Sleep(50);
        }

        // Create data view (job 3): the shell's create page lists the sites, a site's functions, and
        // a chosen function's reading dates; View data posts the view as new (the shell lists it
        // first) and saves it. The data view page it then opens needs WPF (its chart's colours), so
        // under Mono that last step throws and is not checked.
        [Fact]
        public void ChosenFunctionBecomesASavedAndPostedDataView()
        {
            var site = new Site("Reservoir", "Xap") { ID = 4 };
            var flow = new LoggingFunction(DataTypeEnum.FlowMeter, UnitsEnum.LitresPerSecond, "A1", ReadingsTypeEnum.Normalised) { ID = 9, ParentSite = site };
            flow.AddData(new double?[] { 1, 2 }, new[] { First, Last });
            using (var db = new FakeDatabase().Install())
            {
                db.Saved.Add(site);
                db.Saved.Add(flow);
                var shell = new Shell(new NavigationTests.View());
                try
                {
                    shell.CreateDataViewCommand.Command.Execute(null);
                    var page = Assert.IsType<CreateDataViewPage>(shell.CurrentPage);
                    WaitFor(() => page.Sites.Any());

                    page.SelectedSite = Assert.Single(page.Sites);
                    Assert.Single(page.LoggingFunctions).IsSelected = true;
                    Record.Exception(() => page.ViewDataCommand.Execute(null));

                    var view = Assert.Single(db.Saved.OfType<DView>());
                    Assert.Same(flow, Assert.Single(view.IncludedLoggingFunctions));
                    Assert.Equal(new[] { First, Last }, new[] { view.DataStart, view.DataEnd });
                    Assert.Same(view, shell.DataViewHotlinks[0].DataView);
                }
                finally
                {
                    shell.Close();
                }
            }
        }

        // Switching site drops the dates of the functions ticked on the previous site.
        [Fact]
        public void SuggestedRangeIsTheNewSitesOwn()
        {
            Site reservoir = new Site("Reservoir", "Xap") { ID = 4 }, tower = new Site("Tower", "Xap") { ID = 5 };
            var early = new LoggingFunction(DataTypeEnum.Pressure, UnitsEnum.Metres, "A1", ReadingsTypeEnum.Normalised) { ID = 9, ParentSite = reservoir };
            early.AddData(new double?[] { 1 }, new[] { First.AddDays(-9) });
            var flow = new LoggingFunction(DataTypeEnum.FlowMeter, UnitsEnum.LitresPerSecond, "A1", ReadingsTypeEnum.Normalised) { ID = 10, ParentSite = tower };
            flow.AddData(new double?[] { 1, 2 }, new[] { First, Last });
            using (var db = new FakeDatabase().Install())
            {
                db.Saved.AddRange(new[] { early, flow });
                var page = new CreateDataViewPage(null) { SelectedSite = reservoir };
                Assert.Single(page.LoggingFunctions).IsSelected = true;
                page.SelectedSite = tower;
                Assert.Single(page.LoggingFunctions).IsSelected = true;
                Assert.Equal(new[] { First, Last }, new[] { page.SelectedStartDate, page.SelectedEndDate });
            }
        }

        // With no site chosen (the site list is reloaded when the page is shown again), no
        // function of the previous site stays listed to be deleted and reloaded without a site.
        [Fact]
        public void NoSiteListsNoFunctions()
        {
            var site = new Site("Reservoir", "Xap") { ID = 4 };
            using (var db = new FakeDatabase().Install())
            {
                db.Saved.Add(new LoggingFunction(DataTypeEnum.FlowMeter, UnitsEnum.LitresPerSecond, "A1", ReadingsTypeEnum.Normalised) { ID = 9, ParentSite = site });
                var page = new CreateDataViewPage(null) { SelectedSite = site };
                Assert.Single(page.LoggingFunctions).IsSelected = true;

                page.SelectedSite = null;

                Assert.Empty(page.LoggingFunctions);
                Assert.False(page.DeleteCommand.CanExecute(null));
            }
        }

        // Select all skips a function without readings when widening the dates.
        [Fact]
        public void FunctionWithoutReadingsLeavesTheDatesToTheOthers()
        {
            var site = new Site("Reservoir", "Xap") { ID = 4 };
            var flow = new LoggingFunction(DataTypeEnum.FlowMeter, UnitsEnum.LitresPerSecond, "A1", ReadingsTypeEnum.Normalised) { ID = 9, ParentSite = site };
            flow.AddData(new double?[] { 1, 2 }, new[] { First, Last });
            using (var db = new FakeDatabase().Install())
            {
                db.Saved.AddRange(new[] { new LoggingFunction(DataTypeEnum.Totals, UnitsEnum.Litres, "T1", ReadingsTypeEnum.Normalised) { ID = 8, ParentSite = site }, flow });
                var page = new CreateDataViewPage(null) { SelectedSite = site };
                page.SelectAllCommand.Execute(null);
                Assert.Equal(new[] { First, Last }, new[] { page.SelectedStartDate, page.SelectedEndDate });
            }
        }

        // CSV export (job 5): the data view page hands the exporter its view and its table rows;
        // the file holds the dates, the site, the functions with units and one row per timestamp.
        [Fact]
        public void DataViewExportsItsRowsToACsvFile()
        {
            var site = new Site("Reservoir", "Xap") { ID = 4 };
            var pressure = new LoggingFunction(DataTypeEnum.Pressure, UnitsEnum.Metres, "A1", ReadingsTypeEnum.Normalised) { ParentSite = site };
            var view = new DView { DataStart = First, DataEnd = Last, IncludedLoggingFunctions = new List<LoggingFunction> { pressure } };
            var rows = new[] { new TimeValue { Timestamp = First, Values = new double?[] { 1.5 } }, new TimeValue { Timestamp = Last, Values = new double?[] { null } } };
            string path = Path.GetTempFileName();
            using (var db = new FakeDatabase().Install())
            {
                db.Saved.Add(site);
                try
                {
                    Assert.True(CsvExporter.CsvExport(view, rows, path));
                    Assert.Equal(new[] { "Start Date,End Date,", "10/09/2012 12:00:00,11/09/2012 12:00:00,", "", "Site name,", "Reservoir,", "",
                        "Logging Function Name,Units,", "Average Pressure A1,m,", "", "", "Time,Average Pressure A1,",
                        "10/09/2012 12:00:00,1.5,", "11/09/2012 12:00:00,," }, File.ReadAllLines(path));
                }
                finally
                {
                    File.Delete(path);
                }
            }
        }

        // A view built as read back builds it (job 7's last step), one function without readings,
        // opens over its own dates, and its CSV export names FlowMeter in words. The page's
        // constructor, table and chart use the series' WPF colour, which Mono cannot load, so the
        // page is made without its constructor and only its loading step (SetupDataView) runs.
        [Fact]
        public void ReadBackViewOpensOverItsOwnDatesAndExportsFunctionNames()
        {
            var site = new Site("Reservoir", "Xap") { ID = 4 };
            var flow = new LoggingFunction(DataTypeEnum.FlowMeter, UnitsEnum.LitresPerSecond, "D1", ReadingsTypeEnum.Normalised) { ID = 9, ParentSite = site };
            flow.AddData(new double?[] { 1, 2 }, new[] { First, Last });
            site.SiteLoggingFunctions = new List<LoggingFunction> { flow, new LoggingFunction(DataTypeEnum.Pressure, UnitsEnum.Metres, "A1", ReadingsTypeEnum.Normalised) { ID = 10, ParentSite = site } };
            var view = new DView { IncludedLoggingFunctions = site.SiteLoggingFunctions, DataStart = First, DataEnd = Last };
            string path = Path.GetTempFileName();
            using (var db = new FakeDatabase().Install())
            {
                db.Saved.Add(site);
                var page = (DataViewPage)FormatterServices.GetUninitializedObject(typeof(DataViewPage));
                page.SourceDataView = view;
                typeof(DataViewPage).GetField("LoggingFunctionDBUnits", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(page, new List<UnitsEnum>());
                typeof(DataViewPage).GetMethod("SetupDataView", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, null);
                Assert.Equal(new[] { First, Last }, new[] { page.FromDate, page.ToDate });
                try
                {
                    Assert.True(CsvExporter.CsvExport(view, new TimeValue[0], path));
                    Assert.Contains("Time,Average Flow Meter D1,Average Pressure A1,", File.ReadAllLines(path));
                }
                finally
                {
                    File.Delete(path);
                }
            }
        }

        // A view whose functions hold no readings yet opens over its own dates.
        [Fact]
        public void ViewWithoutReadingsOpensOverItsOwnDates()
        {
            var site = new Site("Reservoir", "Xap") { ID = 4 };
            var pressure = new LoggingFunction(DataTypeEnum.Pressure, UnitsEnum.Metres, "A1", ReadingsTypeEnum.Normalised) { ID = 10, ParentSite = site };
            var view = new DView { IncludedLoggingFunctions = new List<LoggingFunction> { pressure }, DataStart = First, DataEnd = Last, ViewType = DynamicRangeEnum.UseCustomDateRange };
            using (var db = new FakeDatabase().Install())
            {
                db.Saved.AddRange(new object[] { site, pressure });
                var page = (DataViewPage)FormatterServices.GetUninitializedObject(typeof(DataViewPage));
                page.SourceDataView = view;
                typeof(DataViewPage).GetField("LoggingFunctionDBUnits", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(page, new List<UnitsEnum>());
                typeof(DataViewPage).GetMethod("SetupDataView", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, null);
                Assert.Equal(new[] { First, Last }, new[] { page.FromDate, page.ToDate });
            }
        }

        // The page indicator counts pages from one. The page's constructor needs WPF (its chart's
        // colours), so the page is made without it.
        [Fact]
        public void PageIndicatorCountsFromOne()
        {
            var page = (DataViewPage)FormatterServices.GetUninitializedObject(typeof(DataViewPage));
            page.Pages = new Valmebex.MVVM.ContextCollection<ValuesPageViewModel>(null, new[] { new ValuesPageViewModel(), new ValuesPageViewModel() });
            page.SelectLast();
            Assert.Equal("2/2", page.PageIndicator);
        }

        // A logger whose LOGDATA holds one daily delta file of 10 Sep 2012 with two readings, and
        // one of 11 Sep with the same readings under the given block header.
        static XapDevice ScriptedLogger(string secondHeader = null)
        {
            Func<string, string> deltaFile = header =>
            {
                var bytes = new List<byte>();
                DeltaFileTests.AddLine(bytes, header);
                DeltaFileTests.AddValue(bytes, DeltaFile.EncodeToFloat21(1.5f), 3);
                DeltaFileTests.AddValue(bytes, DeltaFile.EncodeToFloat21(2.25f), 3);
                return USBDevice.Encoding.GetString(bytes.ToArray()) + "\r\n";
            };
            var files = new Dictionary<string, string> { { "A1-1009.TXT", deltaFile("!A1,100912,12:00:00,13,2,5") } };
            if (secondHeader != null)
                files.Add("A1-1109.TXT", deltaFile(secondHeader));
            const string dir = " 10/09/12,12:00:00 0 10";
            var listings = new Dictionary<string, string>
            {
                { @"\", "LOGDATA" + dir }, { @"\LOGDATA", "DAILY" + dir }, { @"LOGDATA\DAILY", "2012" + dir },
                { @"LOGDATA\DAILY\2012", "09" + dir },
                { @"LOGDATA\DAILY\2012\09", string.Join("\r\n", files.Select(f => f.Key + " 10/09/12,12:20:00 " + f.Value.Length + " 20")) },
            };
            const string data = @"#frd=LOGDATA\DAILY\2012\09\";
            var pipe = ScriptedUSB.Terminal(cmd => cmd.StartsWith("#dir=") ? "dDIR\r\n" + listings[cmd.Substring(5)] + "\r\nUm> "
                : cmd == "#LOG" ? "dLOG=100912,12:00,311299,12:59,0\r\nUm> "
                : cmd == "#NAME" ? "dNAME=Reservoir 3\r\nUm> "
                : cmd == "#frd=HOST.TXT" ? "dFRD=HOST.TXT,0\r\n\0\r\nUm> "
                : cmd.StartsWith(data) ? "dFRD=" + cmd.Substring(data.Length) + "," + files[cmd.Substring(data.Length)].Length + "\r\n" + files[cmd.Substring(data.Length)] + "\0\r\nUm> "
                : "\r\nUm> ");
            var logger = new XapDevice(new USBDevice(pipe));
            logger.LoggerInformation.SerialNumber.Value = 40712;
            return logger;
        }

        // Read back (job 7): the read-many page lists a connected logger and reads it: the daily
        // delta files found under LOGDATA are read, their readings saved with the logger's site,
        // and the row offers a data view over them.
        [Fact]
        public void ReadBackSavesTheLoggersDeltaFileReadingsForADataView()
        {
            var logger = ScriptedLogger();
            using (var db = new FakeDatabase().Install())
            {
                var page = ReadManyPage.GetPage(new SynchronizationContext());
                page.DeviceConnected(new XapDevice.ConnectionArgs(logger));
                page.ReadBackAll.Execute(null);
                var row = page.Devices.Single(d => d.Device == logger);
                WaitFor(() => row.State == LoggerProcessState.Success);

                // The new site is saved at once, then again with its readings.
                var site = db.Saved.OfType<Site>().First();
                Assert.Equal(new[] { site, site }, db.Saved);
                Assert.Equal(new object[] { "Reservoir 3", 40712 }, new object[] { site.SiteName, site.SerialNumber });
                var function = Assert.Single(site.SiteLoggingFunctions);
                Assert.Equal(new double?[] { 1.5, 2.25, null }, function.DataList.Select(d => d.Value));
                // The block's readings start one interval after its header time; a closing null follows.
                Assert.Equal(new[] { 10.0, 20, 30 }, function.DataList.Select(d => (d.Timestamp - First).TotalMinutes));
                Assert.Same(function, Assert.Single(row.CurrentDataView.IncludedLoggingFunctions));
                Assert.Equal(new[] { First.AddMinutes(10), First.AddMinutes(30) }, new[] { row.CurrentDataView.DataStart, row.CurrentDataView.DataEnd });
            }
        }

        // A read-back file whose processing fails (its bar readings come in as degrees) makes the
        // read offer no data view rather than one without that file's readings.
        [Fact]
        public void ReadBackWithAFileThatFailsToProcessOffersNoView()
        {
            var logger = ScriptedLogger("!A1,110912,12:00:00,13,2,13");
            using (new FakeDatabase().Install())
            {
                var helper = new LocalReadBackHelper(logger);
                uint totalSize = 0;
                helper.DiscoverDataFiles(DateTime.MinValue, DateTime.MaxValue, ref totalSize);
                Assert.Equal(2, helper.DataFilePaths.Count());

                Assert.Null(helper.ReadData());
            }
        }

        // Read back over custom dates from one day to the same day offers a view to that day's end.
        [Fact]
        public void ReadBackWithCustomDatesOffersAViewToTheEndOfTheEndDay()
        {
            var logger = ScriptedLogger();
            using (new FakeDatabase().Install())
            {
                var page = ReadManyPage.GetPage(new SynchronizationContext());
                page.DeviceConnected(new XapDevice.ConnectionArgs(logger));
                var row = page.Devices.Single(d => d.Device == logger);
                page.Start = page.End = First.Date;
                page.AllDataDates = false;
                page.CustomDates = true;
                try
                {
                    page.ReadBackAll.Execute(null);
                    WaitFor(() => row.State == LoggerProcessState.Success);
                }
                finally
                {
                    page.AllDataDates = true;
                    page.CustomDates = false;
                }
                Assert.Equal(new[] { First.Date, First.Date.AddDays(1).AddTicks(-1) }, new[] { row.CurrentDataView.DataStart, row.CurrentDataView.DataEnd });
            }
        }

        // A delta file's no-data sample is saved as a gap; its real readings are converted into
        // the stored function's units.
        [Fact]
        public void DeltaFileNoDataSampleIsSavedAsAGap()
        {
            var bytes = new List<byte>();
            DeltaFileTests.AddLine(bytes, "!A1,100912,12:00:00,13,2,5");
            foreach (float value in new[] { 3f, DeltaBlock.NoDataValue })
                DeltaFileTests.AddValue(bytes, DeltaFile.EncodeToFloat21(value), 3);
            var site = new Site("Reservoir", "Xap") { ID = 4 };
            var pressure = new LoggingFunction(DataTypeEnum.Pressure, UnitsEnum.MilliBar, "A1", ReadingsTypeEnum.Clear) { ParentSite = site };
            var db = new FakeDatabase();
            db.Saved.Add(pressure);
            LoggedDataFileHandler.ProcessFile(site, new DeltaFile(bytes), db.Adapter);
            Assert.Equal(new double?[] { 3000, null, null }, pressure.DataList.Select(d => d.Value));
        }
    }
}
