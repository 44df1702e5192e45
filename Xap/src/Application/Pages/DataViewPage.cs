/*
 * Loads a data view's stored readings and shows them both as a chart and as a table of timestamped
 * rows. The constructor builds collections tied to the given synchronization context, then starts
 * initialisation on a background task. That task resolves the date range and each channel's stored
 * units, fills the logging-function list, merges every channel's readings into rows keyed by
 * timestamp, and loads the chart over the same range. The chart calls back when a series changes
 * units, which rebuilds the table. The paging commands move CurrentPage through Pages, and export
 * writes all rows to a CSV file on a thread-pool thread.
 */
using Microsoft.Win32;
using Valmebex.Data;
using Valmebex.MVVM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Xap.Application.Utility;
using Xap.Application.ViewModels;
using Xap.Foundation;
using Xap.Presentation.ValueConverters;
using Xap.Properties;
using System.Threading;
using System.Threading.Tasks;

namespace Xap.Application.Pages
{
    public class DataViewPage : Page
    {
        public ChartViewModel ChartViewModel
        {
            get { return m_ChartViewModel; }
            set
            {
                m_ChartViewModel = value;
                OnPropertyChanged(() => ChartViewModel);
            }
        }

        public DView ResolvedDataView
        {
            get { return m_currDataView; }
            // Set only by SetupDataView, to a copy of the source view that carries the resolved
            // start and end dates; initialisation and export read this copy rather than
            // SourceDataView.
            private set
            {
                m_currDataView = value;
                OnPropertyChanged(() => ResolvedDataView);
            }
        }

        public ValuesPageViewModel FirstPage
        {
            get { return m_FirstPage; }
            set
            {
                m_FirstPage = value;
                OnPropertyChanged(() => FirstPage);
            }
        }
        public ValuesPageViewModel LastPage
        {
            get { return m_LastPage; }
            set
            {
                m_LastPage = value;
                OnPropertyChanged(() => LastPage);
            }
        }
        public DateTime PageFromDate
        {
            get { return m_PageFromDate; }
            set
            {
                m_PageFromDate = value;
                OnPropertyChanged(() => PageFromDate);
            }
        }
        public RelayCommand ExportCommand
        {
            get 
            {
                return m_exportCommand;
            }
            set
            {
                m_exportCommand = value; 
                OnPropertyChanged(() => ExportCommand); 
            }
        }
        public RelayCommand FirstDataCommand
        {
            get { return m_firstDataCommand; }
            set
            {
                m_firstDataCommand = value;
                OnPropertyChanged(() => FirstDataCommand);
            }
        }
        public RelayCommand PreviousDataCommand
        {
            get { return m_previousDataCommand; }
            set
            {
                m_previousDataCommand = value;
                OnPropertyChanged(() => PreviousDataCommand);
            }
        }
        public RelayCommand NextDataCommand
        {
            get { return m_nextDataCommand; }
            set
            {
                m_nextDataCommand = value;
                OnPropertyChanged(() => NextDataCommand);
            }
        }
        public RelayCommand LastDataCommand
        {
            get { return m_lastDataCommand; }
            set
            {
                m_lastDataCommand = value;
                OnPropertyChanged(() => LastDataCommand);
            }
        }
        public DateTime FromDate
        {
            get { return m_FromDate; }
            set
            {
                m_FromDate = value;
                OnPropertyChanged(() => FromDate);
            }
        }
        public DateTime ToDate
        {
            get { return m_ToDate; }
            set
            {
                m_ToDate = value;
                OnPropertyChanged(() => ToDate);
            }
        }

        public ContextCollection<Valmebex.Data.DView> ItemsSource { get; private set; }

        public ContextCollection<ValuesPageViewModel> Pages
        {
            get
            {
                return m_Pages;
            }
            set
            {
                m_Pages = value;
                OnPropertyChanged(() => this.Pages);
            }
        }
        public ValuesPageViewModel CurrentPage
        {
            get { return m_CurrentPage; }
            set
            {
                m_CurrentPage = value;
                OnPropertyChanged(() => CurrentPage);
                // A null page clears the indicator rather than formatting a position.
                if (value != null)
                {
                    // IndexOf is zero-based while Count is not, so one is added: one page reads
                    // "1/1".
                    PageIndicator = string.Format("{0}/{1}", Pages.IndexOf(value) + 1, Pages.Count);
                }
                else
                {
                    PageIndicator = string.Empty;
                }
            }
        }
        public string PageIndicator
        {
            get { return m_PageIndicator; }
            set
            {
                m_PageIndicator = value;
                OnPropertyChanged(() => PageIndicator);
            }
        }
        public DView SourceDataView
        {
            get { return m_CurrentDataView; }
            set
            {
                m_CurrentDataView = value;
                OnPropertyChanged(() => SourceDataView);
            }
        }
        public ContextCollection<LoggingFunctionViewmodel> LogfuncDV { get; private set; }
        public ContextCollection<string> ColumnHeaders
        {
            get { return m_ColumnHeaders; }
            set
            {
                m_ColumnHeaders = value;
                OnPropertyChanged(() => ColumnHeaders);
            }
        }
        public RelayCommand ResetChartRangeCommand
        {
            get { return m_ResetChartRangeCommand; }
            set
            {
                m_ResetChartRangeCommand = value;
                OnPropertyChanged(() => ResetChartRangeCommand);
            }
        }
        public RelayCommand UndoZoom
        {
            get { return m_UndoZoom; }
            set
            {
                m_UndoZoom = value;
                OnPropertyChanged(() => UndoZoom);
            }
        }

        private const string TAG = "Data View Page";
        private Xap.Application.ViewModels.ChartViewModel m_ChartViewModel;
        public DView m_currDataView;
        private ValuesPageViewModel m_FirstPage;
        private ValuesPageViewModel m_LastPage;
        public RelayCommand m_exportCommand;
        private RelayCommand m_firstDataCommand;
        private RelayCommand m_previousDataCommand;
        private RelayCommand m_nextDataCommand;
        private RelayCommand m_lastDataCommand;
        private ContextCollection<ValuesPageViewModel> m_Pages;
        private ValuesPageViewModel m_CurrentPage;
        private string m_PageIndicator;
        private DView m_CurrentDataView;
        private ContextCollection<string> m_ColumnHeaders;
        private RelayCommand m_ResetChartRangeCommand;
        private RelayCommand m_UndoZoom;

        /// <summary>
        /// Replaced by the constructor's context; PopulateValues uses it to build the column-header
        /// collection.
        /// </summary>
        private SynchronizationContext mycontext = new SynchronizationContext();

        /// <summary>
        /// Chart the Readings.
        /// </summary>
        /// <param name="dataview">DataView object containing Readings list.</param>
        public DataViewPage(SynchronizationContext context, DView dataview)
            : base()
        {
            DisplayName = Resources.sDataviewPage_Header;
            SourceDataView = dataview;
            mycontext = context;
            // Each bound collection gets the caller's context, so the background initialisation
            // can fill them.
            LogfuncDV = new ContextCollection<LoggingFunctionViewmodel>(context);

            Pages = new ContextCollection<ValuesPageViewModel>(context);
            FirstDataCommand = new RelayCommand(p => SelectFirst());
            // CanExecute compares page references. Before data loads, CurrentPage, FirstPage and
            // LastPage are all null, so Previous and Next are disabled. With a single page all
            // three are the same object, so both stay disabled.
            PreviousDataCommand = new RelayCommand(p => SelectPrev(), p => CurrentPage != FirstPage);
            NextDataCommand = new RelayCommand(p => SelectNext(), p => CurrentPage != LastPage);
            LastDataCommand = new RelayCommand(p => SelectLast());
            ExportCommand = new RelayCommand(p => ExportData());
            ChartViewModel = new ChartViewModel(context);
            ColumnHeaders = new ContextCollection<string>(context);

            // Must exist before InitAsync, because SetupDataView appends to it on the background
            // thread.
            LoggingFunctionDBUnits = new List<UnitsEnum>();
            // The task is not awaited, so the constructor returns before any data is loaded;
            // Initialise handles its own exceptions.
            InitAsync();
        }
        /// <summary>
        /// Resolve the start and end dates.
        /// </summary>
        /// <param name="adapter">The database adapter.</param>
        /// <param name="dataview">The Dataview.</param>
        /// <returns>The date range.</returns>
        private DateRange ResolveDynamicView(IDBAdapter adapter, DView dataview)
        {
            // Starts from the view's configured range; both ends may then be replaced below.
            DateRange dateRange = new DateRange(dataview.DataStart, dataview.DataEnd);
            // The end of the range becomes the newest timestamp found across all channels.
            // Channels with no data are skipped. If no channel has any data, the configured end
            // is kept.
            DateTime maxDate = (from a in dataview.IncludedLoggingFunctions.Select(lf => new { lf, ddata = adapter.GetDataList(lf.ID).OrderBy(p => p.Timestamp) })
                                where a.ddata.Any()
                                select a.ddata.Last().Timestamp).DefaultIfEmpty(dateRange.End).Max();
            dateRange.End = maxDate;

            // For a rolling range, the start is measured back from the resolved end. For example,
            // a newest reading at 10:00 with a one-day span gives 10:00 the previous day to 10:00.
            if (dataview.ViewType != DynamicRangeEnum.UseCustomDateRange)
            {
                TimeSpan dif = dataview.ViewType.ToTimespan();
                dateRange.Start = dateRange.End - dif;
            }
            else
            {
                // For a custom range, the start is fixed and the end is the earlier of the newest
                // reading and DataEnd. With no data at all, maxDate already equals DataEnd.
                dateRange.Start = dataview.DataStart;
                if (dateRange.End >= dataview.DataEnd)
                {
                    dateRange.End = dataview.DataEnd;
                }
            }

            return dateRange;
        }

        public void SelectLast()
        {
            // Pages.Last() throws on an empty collection, so this needs at least one page.
            CurrentPage = Pages.Last();
        }
        public void SelectNext()
        {
            // Math.Min clamps at the last page: with 3 pages and index 2, it stays at 2. If
            // CurrentPage is not in Pages, IndexOf gives -1, so this moves to index 0.
            CurrentPage = Pages[Math.Min(Pages.Count - 1, Pages.IndexOf(CurrentPage) + 1)];
        }
        public void SelectPrev()
        {
            // Math.Max clamps at the first page: from index 0, Max(0, -1) keeps index 0.
            CurrentPage = Pages[Math.Max(0, Pages.IndexOf(CurrentPage) - 1)];
        }
        public void SelectFirst()
        {
            CurrentPage = Pages.First();
        }

        public void ExportData()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.FileName = "Xap Data Export.csv";
            saveFileDialog.Filter = string.Format("{0} .csv|*.csv", Resources.sExport_CSVFile);
            saveFileDialog.DefaultExt = ".csv";
            saveFileDialog.RestoreDirectory = true;
            saveFileDialog.InitialDirectory = Environment.SpecialFolder.Personal.ToString();
            var result = saveFileDialog.ShowDialog();
            // The chosen file name is stored in the field before the dialog result is checked; the
            // background export reads it from there.
            path = saveFileDialog.FileName;
            if (result == true)
            {
                IsBusy = true;
                BusyComment = "Exporting Data";
                // The export runs off the calling thread while IsBusy shows progress. IsBusy is
                // cleared after both success and failure.
                ThreadPool.QueueUserWorkItem(p =>
                {
                    // Rows from every page are flattened in page order; a false return from
                    // CsvExport shows the error dialog.
                    if (!Xap.Application.Utility.CsvExporter.CsvExport(this.ResolvedDataView,
                        Pages.SelectMany(page => page.Values), path))
                    {
                        DialogViewModel.ShowDialog(Xap.Properties.Resources.sDataView_ExportButtonText,
                        Xap.Properties.Resources.sExportDialog_ErrorMessage, null);
                    }
                    IsBusy = false;
                });
            }
        }

        public string path = "";

        public override void OnNavigateTo()
        {
        }

        public Task InitAsync()
        {
            // Runs Initialise on a thread-pool thread through the default task scheduler.
            return Task.Factory.StartNew(Initialise);
        }

        /// <summary>
        /// The order is required. SetupDataView sets ResolvedDataView, FromDate, ToDate and the
        /// stored-units list. LogfuncDV is then built from ResolvedDataView, and PopulateValues and
        /// InitChart read all of these. If the source view has no logging functions,
        /// ResolvedDataView stays null, the LogfuncDV fill throws, and the catch ends
        /// initialisation with IsBusy cleared.
        /// </summary>
        private void Initialise()
        {
            try
            {
                IsBusy = true;
                SetupDataView();
                LogfuncDV.Clear();
                LogfuncDV.AddRange(ResolvedDataView.IncludedLoggingFunctions.Select(p => new LoggingFunctionViewmodel(p)));
                
                GetTimeStamps();
                InitChart();
                IsBusy = false;
            }
            catch
            {
                IsBusy = false;
            }
        }

        private void SetupDataView()
        {
            DView dv = this.SourceDataView;
            if (dv.IncludedLoggingFunctions != null &&
                dv.IncludedLoggingFunctions.Count != 0)
            {
                // The site is looked up from the first logging function's ParentSiteID only.
                long siteID = dv.IncludedLoggingFunctions[0].ParentSiteID;
                using (IDBAdapter adapter = Database.GetNewAdapter())
                {
                    UnitsEnum unit;
                    // Stored units are read from the database in IncludedLoggingFunctions order.
                    // LogfuncDV is built in the same order, so index i in PopulateValues refers to
                    // the same channel in both lists.
                    foreach (var item in dv.IncludedLoggingFunctions)
                    {
                        unit = adapter.GetLoggingFunction(item.ID).UnitsIndex;
                        LoggingFunctionDBUnits.Add(unit);
                    }
                    var site = adapter.GetSiteFromID(siteID);
                    Site = site.SiteName + " " + site.PhoneNumber;
                    // The view's custom range is used as is unless ResolveDateRange asks for it to
                    // be recomputed from the data.
                    var realtimeRange = dv.CustomDateRange;
                    if (dv.ResolveDateRange)
                    {
                        realtimeRange = ResolveDynamicView(adapter, dv);
                    }
                    // ToList gives the resolved view its own list of logging functions, separate
                    // from the source view's list.
                    this.ResolvedDataView = new DView()
                    {
                        DataStart = realtimeRange.Start,
                        DataEnd = realtimeRange.End,
                        IncludedLoggingFunctions = dv.IncludedLoggingFunctions.ToList(),
                        Title = string.Empty
                    };
                    FromDate = realtimeRange.Start;
                    ToDate = realtimeRange.End;
                }
            }
        }

        public void GetTimeStamps()
        {
            // A null series means every column uses its logging function's own UnitsIndex.
            PopulateValues(null);
        }

        /// <summary>
        /// All rows go into one page, so FirstPage and LastPage are the same object. Null or empty
        /// data leaves the existing pages and CurrentPage unchanged.
        /// </summary>
        private void GeneratePages(IEnumerable<TimeValue> data)
        {
            if (data != null && data.Count() != 0)
            {
                Pages.Clear();
                Pages.Add(new ValuesPageViewModel()
                {
                    Values = new ContextCollection<TimeValue>(Pages.Context, data)
                });
                if (Pages.Any())
                {
                    CurrentPage = Pages[0];
                    FirstPage = Pages[0];
                    LastPage = Pages[Pages.Count - 1];
                }
            }
        }

        public string Site
        {
            get
            {
                return m_site;
            }
            set
            {
                m_site = value;
                OnPropertyChanged(() => this.Site);
            }
        }

        public string m_site;
        private DateTime m_PageFromDate = new DateTime();
        private DateTime m_FromDate = new DateTime();
        private DateTime m_ToDate = new DateTime();

        /// <summary>
        /// Chart the Readings.
        /// </summary>
        private void InitChart()
        {
            // Uses the same FromDate and ToDate as the table, so chart and rows cover one range.
            DateRange timeSpan = new DateRange(FromDate, ToDate);
            ChartViewModel.LoadChart(this.LogfuncDV, timeSpan);
            ChartViewModel.PlotModel.InvalidatePlot(false);
            // The units callback is attached after the chart has loaded.
            ChartViewModel.UnitsChanged = ChangeUnitsInReadingsTab;
        }

        /// <summary>
        /// Get data from the database and build the column headers and value pages.
        /// </summary>
        /// <param name="obj"></param>
        private void PopulateValues(ChartDataSeriesViewModel obj)
        {            
            // One row per distinct timestamp across all channels, with one value slot per column
            // in LogfuncDV order.
            Dictionary<DateTime, double?[]> dictionary = new Dictionary<DateTime, double?[]>();

            // Each new timestamp takes a fresh ToArray copy of this all-null list, so rows never
            // share an array. For example, channel A at 10:00 and channel B at 10:00 and 10:05
            // give rows 10:00 [a, b] and 10:05 [null, b].
            List<double?> defaultlist = new List<double?>();
            for (int i = 0; i < LogfuncDV.Count; i++)
            {
                defaultlist.Add(null);
            }
            var ColHeader = new ContextCollection<string>(mycontext);
            for (int i = 0; i < LogfuncDV.Count; i++)
            {
                var unit = LogfuncDV[i].LoggingFunction.UnitsIndex;
                // Only the series passed from the chart uses its selected units; every other
                // column is built with its logging function's UnitsIndex.
                if (obj != null && obj.LoggingFunction == LogfuncDV[i].LoggingFunction)
                {
                    unit = obj.UnitsSelector.SelectedUnits;
                }
                var unitstring = Unit.GetAbbreviation(unit);
                ColHeader.Add(string.Format("{0} {1} ({2})", 
                    GridviewColumnConverter.GetReadingTypeStringFromResource(LogfuncDV[i].LoggingFunction.ReadingsType),
                    GridviewColumnConverter.GetDataTypeFromResouce(LogfuncDV[i].LoggingFunction.DataTypeIndex), unitstring));
                // A new adapter is opened and disposed for each channel.
                using (IDBAdapter adapter = Database.GetNewAdapter())
                {
                    List<Data> tempData;
                    tempData = adapter.GetDataList(LogfuncDV[i].LoggingFunction.ID, FromDate, ToDate);
                    foreach (Data dataItem in tempData)
                    {
                        double? tempval = dataItem.Value;
                        // Null readings stay null in the row instead of being converted.
                        if (dataItem.Value != null)
                        {
                            var num = dataItem.Value.Value;
                            // Values are stored in the units read from the database, so each is
                            // converted from that channel's stored unit to the column's display
                            // unit.
                            tempval = Unit.ConvertUnits(num, LoggingFunctionDBUnits[i], unit);
                        }
                        DateTime key = dataItem.Timestamp;
                        if (!dictionary.ContainsKey(key))
                        {
                            dictionary.Add(key, defaultlist.ToArray());
                        }
                        // If a channel has two readings with the same timestamp, the later one in
                        // the list overwrites the earlier.
                        dictionary[key][i] = tempval;
                    }
                }
            }
            // The headers are swapped in as a whole new collection, so bindings see one change
            // rather than a clear followed by adds.
            ColumnHeaders = ColHeader;
            var dataValue = from p in dictionary select new TimeValue()
            {
                Values = p.Value.ToArray(),
                Timestamp = p.Key
            };
            // Sorting descending and then reversing yields rows in ascending timestamp order.
            var data = from x in dataValue orderby x.Timestamp descending select x;
            GeneratePages(from x in data.Reverse() select x);
        }

        /// <summary>
        /// Re-populate the gridview after units change in chart.
        /// </summary>
        /// <param name="obj"></param>
        private void ChangeUnitsInReadingsTab(ChartDataSeriesViewModel obj)
        {
            // The table is rebuilt from the database rather than converting the rows already
            // shown.
            PopulateValues(obj);
        }

        /// <summary>
        /// Each channel's stored units, in IncludedLoggingFunctions order; filled once during
        /// SetupDataView.
        /// </summary>
        List<UnitsEnum> LoggingFunctionDBUnits;

        
    }
    
}
