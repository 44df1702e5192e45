using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Interactivity;
using System.Windows.Media;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using Valmebex.Data;
using Valmebex.MVVM;
using Valmebex.MVVM.Messaging;
using Valmebex.Utilities;

namespace Xap.Application.ViewModels
{
    /// <summary>
    /// Chart screen model: builds one data series and one y axis per logging function, and keeps
    /// only the selected series' y axis on the plot at a time.
    /// </summary>
    public class ChartViewModel : ViewModel
    {
        #region Fields

        private ContextCollection<LinearAxis> m_YAxes;

        private ContextCollection<ChartDataSeriesViewModel> m_Series;

        private ChartDataSeriesViewModel m_SelectedSeries;

        private bool m_HasSelectedSeries;

        private LinearAxis m_SelectedAxes;

        #endregion

        #region Messengers

        /// <summary>
        /// Raised by RefreshChart after a series has been converted and rescaled, so listeners can
        /// follow its new units.
        /// </summary>
        public Action<ChartDataSeriesViewModel> UnitsChanged;

        #endregion

        #region Message Handlers

        [Valmebex.MVVM.Messaging.MediatorMessageSink(MessageKeys.NewData)]
        public void OnNewData(DatabaseUpdateArgs args)
        {
        }

        [Valmebex.MVVM.Messaging.MediatorMessageSink(MessageKeys.NewData)]
        public void OnNewDatas(EventArgs.NewDataEventArgs args)
        {
        }

        #endregion

        #region Props

        /// <summary>
        /// Gets or sets the YAxis collection to select the data series.
        /// </summary>
        public ContextCollection<LinearAxis> YAxes
        {
            get
            {
                return m_YAxes;
            }
            set
            {
                m_YAxes = value;
                OnPropertyChanged(() => YAxes);
            }
        }        
        
        /// <summary>
        /// Gets or sets the series collection.
        /// </summary>
        public ContextCollection<ChartDataSeriesViewModel> Series
        {
            get
            {
                return m_Series;
            }
            set
            {
                m_Series = value;
                OnPropertyChanged(() => Series);
            }
        }

        /// <summary>
        ///     Holds the currently selected series
        ///     Used when changing df units
        /// </summary>
        public ChartDataSeriesViewModel SelectedSeries
        {
            get { return m_SelectedSeries; }
            // The previous series is deselected before the new one is taken, so at most one series
            // has IsSelected set.
            set
            {
                if (m_SelectedSeries != null)
                    m_SelectedSeries.IsSelected = false;

                m_SelectedSeries = value;

                if (m_SelectedSeries != null)
                {
                    // Swaps the displayed y axis; throws unless exactly one y axis has a title
                    // equal to this series' display name.
                    SetAxesToDisplay(m_SelectedSeries.DisplayName);
                    m_SelectedSeries.IsSelected = true;
                }

                // Kept in step with SelectedSeries; also set to false when the selection is
                // cleared with null.
                HasSelectedSeries = value != null;
                OnPropertyChanged(() => SelectedSeries);
            }
        }

        /// <summary>
        ///     Whether there is a selected series or not
        ///     Used when changing df units
        /// </summary>
        public bool HasSelectedSeries
        {
            get { return m_HasSelectedSeries; }
            set
            {
                m_HasSelectedSeries = value;
                OnPropertyChanged(() => HasSelectedSeries);
            }
        }        
        
        /// <summary>
        ///     Holds the currently displayed y axis
        /// </summary>
        public LinearAxis SelectedAxes
        {
            get { return m_SelectedAxes; }
            set
            {
                m_SelectedAxes = value;
                OnPropertyChanged(() => SelectedAxes);
            }
        }

        #endregion
        #region Constructors

        /// <summary>
        /// The collections are bound to the given context, so their changes are raised through it.
        /// </summary>
        public ChartViewModel(SynchronizationContext context)
        {
            Series = new ContextCollection<ChartDataSeriesViewModel>(context);
            YAxes = new ContextCollection<LinearAxis>(context);
            plotModel = new PlotModel();
            SetupModel();
        }

        #endregion
        #region Methods

        private PlotModel plotModel;

        /// <summary>
        /// Gets or sets the plot model.
        /// </summary>                                               
        public PlotModel PlotModel
        {
            get { return plotModel; }
            set
            {
                plotModel = value;
                this.OnPropertyChanged("PlotModel");
            }
        }

        /// <summary>
        ///     Set up PlotModel and configure its properties
        /// </summary>
        public void SetupModel()
        {
            PlotModel.LegendTitle = "Xap Desktop";
            PlotModel.LegendOrientation = LegendOrientation.Horizontal;
            PlotModel.LegendPlacement = LegendPlacement.Outside;
            PlotModel.LegendPosition = LegendPosition.TopRight;
            PlotModel.LegendBackground = OxyColor.FromAColor(200, OxyColors.White);
            PlotModel.LegendBorder = OxyColors.Black;
            
        }

        /// <summary>
        /// Only drops the reference to the plot model; nothing else is released here.
        /// </summary>
        ~ChartViewModel()
        {
            this.plotModel = null;
        }


        /// <summary>
        /// Loads the specified logging functions and plots them against the specified
        /// date range.
        /// </summary>
        /// <param name="loggingFnDV"></param>
        /// <param name="dateRange"></param>
        public void LoadChart(ContextCollection<LoggingFunctionViewmodel> loggingFnDV, DateRange dateRange)
        {         
            // The series and axis lists are emptied before the toast is posted, so listeners never
            // see data from the previous load.
            var NewDataToast = new Toast { DisplayName = Properties.Resources.sNewData_Prompt };
            Series.Clear();
            PlotModel.Series.Clear();
            YAxes.Clear();
            Mediator.PostMessage(MessageKeys.ShowToast, NewDataToast);

            // Series colours are handed out in this order.
            Color[] colors = new[]
                                 {
                                     Colors.Red,
                                     Colors.Blue,
                                     Colors.Green,
                                     Colors.Magenta,
                                     Colors.Cyan
                                 };
            int i = 0;

            foreach (LoggingFunctionViewmodel dataview in loggingFnDV)
            {
                ChartDataSeriesViewModel ser = new ChartDataSeriesViewModel(dataview.LoggingFunction, (Unit)dataview.LoggingFunction.UnitsIndex, loggingFnDV.Context);
                ser.DisplayName = dataview.DisplayName;

                int Counter;
                // Cycles the five colours. Past the end, that series takes index 0 and i restarts
                // at 1, so series 1 to 7 get Red, Blue, Green, Magenta, Cyan, Red, Blue.
                if (i >= colors.Length)
                {
                    Counter = 0;
                    i = 1;
                }
                else
                    Counter = i++;
                ser.Color = colors[Counter];

                // Unit changes on this series call back into RefreshChart, which rescales its axis
                // and repaints.
                ser.UpdateChart = RefreshChart;

                PlotPoints(ser, dateRange, dataview.DisplayName);
            }

            // Set through the field, so the setter's axis swap, IsSelected and change notification
            // do not run here.
            m_SelectedSeries = Series.FirstOrDefault();

            // Create a standard x axis
            var xAxis = new DateTimeAxis
            {
                MajorGridlineStyle = LineStyle.None,
                MinorGridlineStyle = LineStyle.None,
                Position = AxisPosition.Bottom,
                StringFormat = "dd/MM/yy \r\n HH:mm",
                Maximum = DateTimeAxis.ToDouble(dateRange.End),
                Minimum = DateTimeAxis.ToDouble(dateRange.Start)
            };

            // Added on every load; the axes from an earlier load are removed first.
            PlotModel.Axes.Clear();
            PlotModel.Axes.Add(xAxis);


            // Set the selected axes (and add it if we need it)
            m_SelectedAxes = YAxes.FirstOrDefault();
            // Adds the first y axis, which belongs to the first series kept, so the plot starts by
            // showing the first series' scale.
            if (m_SelectedSeries != null) PlotModel.Axes.Add(m_SelectedAxes);
        }

        /// <summary>
        /// Plots the specified series against the specified date range
        /// </summary>
        /// <param name="series"></param>
        /// <param name="dateRange"></param>
        /// <param name="displayName"></param>
        private void PlotPoints(ChartDataSeriesViewModel series, DateRange dateRange, string displayName)
        {
            // Fills SeriesWithGaps; each entry becomes its own plot series, so gaps in the log
            // show as breaks in the line.
            series.PopulateFromRange(dateRange, true);

            foreach (var lineSeries in series.SeriesWithGaps)
            {
                // Empty segments are kept off the plot.
                if (lineSeries.Points.Count > 0)
                {
                    PlotModel.Series.Add(lineSeries);
                }
            }

            // Counts every series on the plot, not only this call's, so once any series has
            // points, later ones with none still get an entry and an axis.
            if (PlotModel.Series.Count > 0)
            {
                series.SetUnits();
                Series.Add(series);

                var yAxis = new LinearAxis
                {
                    MajorGridlineStyle = LineStyle.Solid,
                    MinorGridlineStyle = LineStyle.None
                };

                // The title doubles as the lookup key for this axis in RefreshChart and
                // SetAxesToDisplay, so display names must be unique.
                yAxis.Title = displayName;
                yAxis.Position = AxisPosition.Left;
                yAxis.Maximum = series.Max ?? double.NaN;
                yAxis.Minimum = series.Min ?? double.NaN;

                YAxes.Add(yAxis);
            }
        }

        /// <summary>
        /// Populates the specified series and then rescales and repaints the chart.
        /// </summary>
        /// <param name="ser"></param>
        private void RefreshChart(ChartDataSeriesViewModel ser)
        {
            // Data is converted into the new units first, so the zoom below uses the converted Min
            // and Max.
            ser.ConvertAllData();

            LinearAxis ax;

            ax = YAxes.Single(p => p.Title == ser.DisplayName);

            // Zooming to the new Min and Max keeps the series filling its axis after a unit
            // change.
            ax.Zoom(ser.Min.Value, ser.Max.Value);
            
            PlotModel.InvalidatePlot(false);

            if (UnitsChanged != null)
                UnitsChanged(ser);                  // Updates the Df and Frequency units of the ImmediateReadings param

        }

        /// <summary>
        ///     Change the selected axes to the one displayed
        /// </summary>
        /// <param name="loggingFnName"></param>
        private void SetAxesToDisplay(string loggingFnName)
        {
            // Remove the currently selected axes
            PlotModel.Axes.Remove(m_SelectedAxes);

            // Set the new axes to plot
            SelectedAxes = this.YAxes.Single(p => p.Title == loggingFnName);

            // Add the new axes and refresh the chart
            PlotModel.Axes.Add(m_SelectedAxes);
            // Refresh is called with false; this reads as a repaint without updating the series
            // data.
            plotModel.InvalidatePlot(false);
        }

        #endregion
    }
}
