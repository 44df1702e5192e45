/*
 * Holds one logging function's line on an OxyPlot chart, together with its date range, minimum,
 * maximum, colour and units. PopulateFromRange reads the function's stored values from the
 * database and converts them from the stored units into LoggingFunction.UnitsIndex. It splits the
 * line into several LineSeries at each missing value, so gaps are not drawn across. When other
 * units are picked, only Max and Min are converted at once, UpdateChart is called, and then
 * LoggingFunction.UnitsIndex switches to the new units. ConvertAllData converts the points from
 * LoggingFunction.UnitsIndex to the selected units, so it has to run before that switch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Valmebex.Data;
using Valmebex.Data.Charting;
using Valmebex.MVVM;
using Valmebex.Utilities;
using System.Windows.Media;
using System.Windows;
using Xap.Foundation;

namespace Xap.Application.ViewModels
{
    public class ChartDataSeriesViewModel : ViewModel
    {
        private const string TAG = "LineSeriesViewModel";

        /// <summary>
        /// Called from ConvertMaxAndMin after Max and Min are converted and before
        /// LoggingFunction.UnitsIndex changes, so a handler still sees the old units.
        /// </summary>
        public System.Action<ChartDataSeriesViewModel> UpdateChart;
        #region Properties
        /// <summary>
        /// One series per unbroken run of values; after the OxyPlot constructor, index 0 exists and
        /// carries the title.
        /// </summary>
        public List<LineSeries> SeriesWithGaps;

        private bool m_IsSelected;

        public bool IsSelected
        {
            get { return m_IsSelected; }
            set { m_IsSelected = value; OnPropertyChanged(() => IsSelected); }
        }

        private bool m_IsVisible = true;

        public bool IsVisible
        {
            get { return m_IsVisible; }
            set
            {
                // Applies the flag to every segment and redraws once through the first segment's
                // plot model; InvalidatePlot(false) redraws without refreshing the series data.
                if (SeriesWithGaps.Count > 0)
                {
                    foreach (var item in SeriesWithGaps)
                    {
                        item.IsVisible = value;
                    }
                    SeriesWithGaps[0].PlotModel.InvalidatePlot(false);
                }

                m_IsVisible = value;
                OnPropertyChanged(() => IsVisible);
            }
        }

        private DateTime? m_Start = default(DateTime?);

        public DateTime? Start
        {
            get { return m_Start; }
            set { m_Start = value; OnPropertyChanged(() => Start); }
        }

        private DateTime? m_End = default(DateTime?);

        public DateTime? End
        {
            get { return m_End; }
            set { m_End = value; OnPropertyChanged(() => End); }
        }

        private double? m_Min = default(double?);

        public double? Min
        {
            get { return m_Min; }
            set { m_Min = value; OnPropertyChanged(() => Min); }
        }

        private double? m_Max = default(double?);

        public double? Max
        {
            get { return m_Max; }
            set { m_Max = value; OnPropertyChanged(() => Max); }
        }

        private DateRange m_DataRange;

        public DateRange DataRange
        {
            get { return m_DataRange; }
            private set { m_DataRange = value; OnPropertyChanged(() => DataRange); }
        }

        private UnitsViewModel m_UnitsSelector;

        public UnitsViewModel UnitsSelector
        {
            get { return m_UnitsSelector; }
            set { m_UnitsSelector = value; OnPropertyChanged(() => UnitsSelector); }
        }

        /// <summary>
        /// Copy of the function's units taken at construction; later unit changes do not update it.
        /// </summary>
        private UnitsEnum LoggingFnUnitDB;

        private LoggingFunction m_LoggingFunction;

        public LoggingFunction LoggingFunction
        {
            get { return m_LoggingFunction; }
            set { m_LoggingFunction = value; OnPropertyChanged(() => LoggingFunction); }
        }

        private Color m_LineColor = Colors.Black;

        public Color Color
        {
            get { return m_LineColor; }
            set { m_LineColor = value; OnPropertyChanged(() => Color); }
        }


        private Unit m_DisplayUnit;

        public Unit DisplayUnit
        {
            get { return m_DisplayUnit; }
            set { m_DisplayUnit = value; OnPropertyChanged(() => DisplayUnit); }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Unlike the other constructor, this one creates no SeriesWithGaps list or UnitsSelector,
        /// so members that use them need the other constructor.
        /// </summary>
        public ChartDataSeriesViewModel(LoggingFunction func, Unit displayUnit, DateTimeAxisCalculator dateAxisProvider, SynchronizationContext context)
        {
            DisplayUnit = displayUnit;
            LoggingFunction = func;
            
            LoggingFnUnitDB = func.UnitsIndex;
        }

        /// <summary>
        /// New chart Constructor for OxyPlot..
        /// </summary>
        public ChartDataSeriesViewModel(LoggingFunction func, Unit displayUnit, SynchronizationContext context)
        {
            UnitsSelector = new UnitsViewModel();
            DisplayUnit = displayUnit;
            LoggingFunction = func;
            SeriesWithGaps = new List<LineSeries>();
            // The first segment; each gap adds another segment after it.
            LineSeries ls = new LineSeries
            {
                StrokeThickness = 1,
                MarkerSize = 1,
                MarkerType = MarkerType.None,
                CanTrackerInterpolatePoints = false,
                Title = func.Description,
                TrackerFormatString = "{2} ,{4}",
            };
            SeriesWithGaps.Add(ls);
            LoggingFnUnitDB = func.UnitsIndex;
        }

        #endregion #endregion

        #region Edit graph values
        public Task PopulateFromRangeAsync(DateRange dateRange, bool preserveExisting = true)
        {
            // Runs PopulateFromRange on a thread-pool task.
            return Task.Factory.StartNew(() => PopulateFromRange(dateRange, preserveExisting));
        }

        public void PopulateFromRange(DateRange dateRange, bool preserveExisting = true)
        {
            // Clearing empties every segment and then drops all but the first, so the next load
            // starts again from a single series; with the default, new points are appended to the
            // existing ones.
            if (!preserveExisting)
            {
                foreach (var series in SeriesWithGaps)
                {
                    series.Points.Clear();
                }
                if (SeriesWithGaps.Count > 1)
                {
                    SeriesWithGaps.RemoveRange(1, SeriesWithGaps.Count - 1);
                }
            }
            GetAllDataForCurrentSeries(dateRange);
            DataRange = dateRange;
        }

        public void SetUnits()
        {
            // Seeds the selector from the logging function's type and units before refreshing its
            // lists, then listens for unit changes; each call adds another subscription.
            UnitsSelector.SelectedDataType = LoggingFunction.DataTypeIndex;
            UnitsSelector.SelectedUnits = LoggingFunction.UnitsIndex;

            UnitsSelector.RefreshDataTypes();
            UnitsSelector.RefreshUnits();

            UnitsSelector.SelectedUnitChanged +=
                new EventHandler(UnitsSelector_SelectedUnitChanged);
        }

        public void ConvertMaxAndMin()
        {
            decimal val, val2;
            // Does nothing until a load has set both bounds.
            if (Max != null && Min != null)
            {
                //Convert the max and mins only, since this is faster than converting every single point.
                Unit.TryConvertUnits((decimal)Max.Value, LoggingFunction.UnitsIndex, UnitsSelector.SelectedUnits, out val);
                Max = (double)val;
                Unit.TryConvertUnits((decimal)Min.Value, LoggingFunction.UnitsIndex, UnitsSelector.SelectedUnits, out val2);
                Min = (double)val2;

                if (UpdateChart != null) UpdateChart(this);

                //Change the total datatype unit in the logging function. since thats what we directly modify.
                LoggingFunction.UnitsIndex = UnitsSelector.SelectedUnits;
            }
        }

        void UnitsSelector_SelectedUnitChanged(object sender, System.EventArgs e)
        {
            ConvertMaxAndMin();
        }

        public void ConvertAllData()
        {
            //Iterate through all data in graph so we need to fully convert each throug this line. for the cached object.
            foreach (var series in SeriesWithGaps)
            {
                // Replaces each point with a new DataPoint that keeps X and carries the converted
                // Y.
                for (int j = 0; j < series.Points.Count; j++)
                {
                    decimal val3;
                    Unit.TryConvertUnits((decimal)series.Points[j].Y, LoggingFunction.UnitsIndex, UnitsSelector.SelectedUnits, out val3);
                    series.Points[j] = new DataPoint(series.Points[j].X, (double)val3);
                }
            }
        }

        #endregion

        #region View Controls
        /// <summary>
        /// Fully populates the graph with all its data.
        /// </summary>
        private void GetAllDataForCurrentSeries(DateRange dateRange, bool convertUnits = false)
        {
            using (var db = Database.GetNewAdapter())
            {
                // The units the values are stored in, read fresh from the database; these can
                // differ from the in-memory LoggingFunction.UnitsIndex after a unit change.
                UnitsEnum outputUnits = db.GetLoggingFunction(LoggingFunction.ID).UnitsIndex;
                // Raw stored values, collected only to find the minimum and maximum; X is unused.
                List<System.Windows.Point> points = new List<System.Windows.Point>();
              
                int i = 0;
                SeriesWithGaps[i].Color = OxyColor.FromArgb(Color.A, Color.R, Color.G, Color.B);
                // A null value closes the current segment, and the following points go into a new
                // LineSeries. E.g. stored values 1, 2, null, 3 give segment 0 with 1 and 2 and
                // segment 1 with 3; two nulls in a row leave an empty segment.
                foreach (var data in db.GetDataList(LoggingFunction.ID, dateRange.Start, dateRange.End))
                {
                    if (data.Value != null)
                    {
                        points.Add(new Point(0, data.Value.Value));
                        decimal val;
                        Unit.TryConvertUnits((decimal)data.Value, outputUnits, LoggingFunction.UnitsIndex, out val);
                        data.Value = (double)val;

                        // X is the timestamp converted to OxyPlot's date axis number.
                        SeriesWithGaps[i].Points.Add(new DataPoint(DateTimeAxis.ToDouble(data.Timestamp), data.Value.Value));
                    }
                    else
                    {
                        i++;
                        LineSeries ls2 = new LineSeries
                        {
                            StrokeThickness = 1,

                            MarkerSize = 1,
                            MarkerType = MarkerType.None,
                            CanTrackerInterpolatePoints = false,

                            Color = (OxyColor.FromArgb(Color.A, Color.R, Color.G, Color.B)),
                            TrackerFormatString = "{2} , {4}",
                        };
                        SeriesWithGaps.Add(ls2);
                    }
                }
                // Min and Max are left unchanged when the range has no values.
                if (points.Count > 0)
                {
                    // points hold the database values, so the min and max are converted from the
                    // database units afterwards.
                    Min = points.Min(p => p.Y);
                    decimal val2;
                    Unit.TryConvertUnits((decimal)Min.Value, outputUnits, LoggingFunction.UnitsIndex, out val2);
                    Min = (double)val2;

                    Max = points.Max(p => p.Y);
                    decimal val3;
                    Unit.TryConvertUnits((decimal)Max.Value, outputUnits, LoggingFunction.UnitsIndex, out val3);
                    Max = (double)val3;
                }
            }
        }


        #endregion
    }
}
