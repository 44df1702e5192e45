/*
 * Lets the user pick a site, choose some of its logging functions and a date window, then either
 * save and open a data view built from those choices or delete the selected functions or the site.
 * On navigation, sites load on a background task and the window defaults to the last seven days.
 * Choosing a site reloads its logging functions and subscribes to each one's selection event. Each
 * selection fetches that function's earliest and latest dates and stretches the window to span
 * every recorded range. The commands' enable checks read the current selection, and the two
 * date-mode flags are kept as opposites.
 */
using Valmebex.Data;
using Valmebex.MVVM;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Linq;
using System.Windows;
using Xap.Application;
using Xap.Application.Pages;
using Xap.Properties;
using Xap.Application.ViewModels;
using System.Threading.Tasks;
using System.Threading;
using System.Windows.Controls;

namespace Xap.Application.Pages {
    public class CreateDataViewPage : Page {
        private const string TAG = "Create DataView Page";

        private bool m_IsCustomDates = true;
        public bool IsCustomDates {
            get { return m_IsCustomDates; }
            set {
                // The equality check ends the mutual update with IsDynamicRange: one round trip,
                // then the second setter sees an unchanged value and stops.
                if (value != m_IsCustomDates) {
                    m_IsCustomDates = value;
                    OnPropertyChanged(() => IsCustomDates);

                    // Keeps the two modes opposite. For example, setting false here sets
                    // IsDynamicRange to true, whose setter then assigns false back, and that
                    // assignment stops at the check above.
                    IsDynamicRange = !value;
                }
            }
        }

        private bool m_IsDynamicRange = false;
        public bool IsDynamicRange {
            get { return m_IsDynamicRange; }
            set {
                if (value != m_IsDynamicRange) {
                    m_IsDynamicRange = value;
                    OnPropertyChanged(() => IsDynamicRange);

                    IsCustomDates = !value;
                }
            }
        }


        /// <summary>
        /// Only used when building a data view with IsCustomDates false; otherwise the view type is
        /// forced to Custom.
        /// </summary>
        private Valmebex.Data.DynamicRangeEnum m_DynamicRange;
        public Valmebex.Data.DynamicRangeEnum DynamicRange {
            get { return m_DynamicRange; }
            set { m_DynamicRange = value; OnPropertyChanged(() => DynamicRange); }
        }

        /// <summary>
        /// Holds the default DateTime until OnNavigateTo or a function selection sets the window.
        /// </summary>
        private DateTime m_SelectedStartDate = new DateTime();
        public DateTime SelectedStartDate {
            get { return m_SelectedStartDate; }
            set { m_SelectedStartDate = value; OnPropertyChanged(() => SelectedStartDate); }
        }

        private DateTime m_SelectedEndDate = new DateTime();
        public DateTime SelectedEndDate {
            get { return m_SelectedEndDate; }
            set { m_SelectedEndDate = value; OnPropertyChanged(() => SelectedEndDate); }
        }

        private Valmebex.Data.Site m_SelectedSite;
        public Valmebex.Data.Site SelectedSite {
            get { return m_SelectedSite; }
            set {
                m_SelectedSite = value;
                // The recorded per-function ranges belonged to the previous site's functions, so
                // they are dropped before the new list is loaded.
                StartTimes.Clear();
                EndTimes.Clear();

                // A null site clears the previous site's logging functions, so none is left
                // listed without a site.
                if (value != null) {
                    using (var adapter = Foundation.Database.GetNewAdapter()) {
                        // ToArray runs the query while the adapter is still open, before the using
                        // block disposes it.
                        LoggingFunctions = adapter.GetLoggingFunctions(value.ID)
                        .Select(p => new LoggingFunctionViewmodel(p)).ToArray();
                    }
                } else {
                    LoggingFunctions = new LoggingFunctionViewmodel[0];
                }

                OnPropertyChanged(() => SelectedSite);
            }
        }

        private ContextCollection<Site> m_Sites;

        public ContextCollection<Site> Sites {
            get { return m_Sites; }
            set { m_Sites = value; OnPropertyChanged(() => Sites); }
        }

        private IEnumerable<LoggingFunctionViewmodel> m_LoggingFunctions;
        public IEnumerable<LoggingFunctionViewmodel> LoggingFunctions {
            get { return m_LoggingFunctions; }
            set {
                // Unhooking the previous view models stops them from adding ranges after they are
                // replaced.
                if (LoggingFunctions != null) {
                    foreach (LoggingFunctionViewmodel L in LoggingFunctions) {
                        L.Logfuncselected -= l_Logfuncselected;
                    }
                }

                m_LoggingFunctions = value;

                // Each new view model reports selection changes to l_Logfuncselected, which
                // maintains StartTimes and EndTimes.
                foreach (LoggingFunctionViewmodel l in LoggingFunctions) {
                    l.Logfuncselected += l_Logfuncselected;
                }

                OnPropertyChanged(() => LoggingFunctions);
            }
        }

        private RelayCommand m_ViewDataCommand;
        public RelayCommand ViewDataCommand {
            get { return m_ViewDataCommand; }
            set { m_ViewDataCommand = value; OnPropertyChanged(() => ViewDataCommand); }
        }

        private RelayCommand m_DeleteCommand;
        public RelayCommand DeleteCommand {
            get { return m_DeleteCommand; }
            set { m_DeleteCommand = value; OnPropertyChanged(() => DeleteCommand); }
        }

        private RelayCommand m_SelectAllCommand;
        public RelayCommand SelectAllCommand {
            get { return m_SelectAllCommand; }
            set { m_SelectAllCommand = value; OnPropertyChanged(() => SelectAllCommand); }
        }

        private RelayCommand m_SelectNoneCommand;
        public RelayCommand SelectNoneCommand {
            get { return m_SelectNoneCommand; }
            set { m_SelectNoneCommand = value; OnPropertyChanged(() => SelectNoneCommand); }
        }

        /// <summary>
        /// One entry per selected function whose range was found, keyed by function id; their
        /// minimum start and maximum end drive SelectedStartDate and SelectedEndDate.
        /// </summary>
        private List<TimeLogging> StartTimes = new List<TimeLogging>();
        private List<TimeLogging> EndTimes = new List<TimeLogging>();
        public CreateDataViewPage(SynchronizationContext context) {
            this.DisplayName = Xap.Properties.Resources.sCreateDataviewPage_Header;
            Sites = new ContextCollection<Site>(context);
            // An empty collection lets the enable checks below enumerate before any site is
            // chosen.
            LoggingFunctions = new ContextCollection<LoggingFunctionViewmodel>(context);

            // View Data is enabled only while at least one logging function is selected.
            ViewDataCommand = new RelayCommand(
                p => this.ViewData(),
               a => this.LoggingFunctions.Where(p => p.IsSelected).Any());

            SelectAllCommand = new RelayCommand(
                    p => this.ToggleSelection(true),
                    p => LoggingFunctions.Any());

            SelectNoneCommand = new RelayCommand(
                    p => this.ToggleSelection(false),
                    p => LoggingFunctions.Any());

            // Enabled by a selected function or a chosen site. DeleteData deletes the selected
            // functions when there are any, and the site otherwise.
            DeleteCommand = new RelayCommand(
                   p => this.DeleteData(),
                    a => this.LoggingFunctions.Where(p => p.IsSelected).Any() || SelectedSite != null);
        }

        private void l_Logfuncselected(object sender, System.EventArgs e) {
            var S = (LoggingFunctionViewmodel)sender;

            if (S != null) {
                long loggingFnID = S.LoggingFunction.ID;
                if (S.IsSelected) {
                    using (IDBAdapter adap = Foundation.Database.GetNewAdapter()) {
                        // With no range found, nothing is recorded and the window keeps its
                        // current dates.
                        DateRange dr = adap.GetMinAndMaxDates(loggingFnID);
                        if (dr == null)
                            return;
                        StartTimes.Add(new TimeLogging(loggingFnID, dr.Start));
                        EndTimes.Add(new TimeLogging(loggingFnID, dr.End));
                        // Example: if function A spans days 1 to 10 and B spans days 5 to 20, the
                        // window becomes days 1 to 20.
                        SelectedEndDate = EndTimes.Max(p => p._date);
                        SelectedStartDate = StartTimes.Min(p => p._date);
                    }
                } else {
                    // Find returns null when no range was recorded for this id. Removing null then
                    // leaves the list unchanged. The window dates are not recalculated on
                    // deselection.
                    var tl = StartTimes.Find(p => p._loggingFnId == loggingFnID);
                    StartTimes.Remove(tl);
                    var fl = EndTimes.Find(p => p._loggingFnId == loggingFnID);
                    EndTimes.Remove(fl);
                }
            }
        }

        public override void OnNavigateTo() {
            base.OnNavigateTo();
            // The continuation runs when the background load finishes. It replaces the list only
            // when a result was returned.
            GetSitesAsync().ContinueWith(p => {
                if (p.Result != null) {
                    Sites.Clear();
                    Sites.AddRange(p.Result);
                }
            });

            // These run right away, without waiting for the sites to load: the end is now and the
            // start is seven days earlier.
            SelectedEndDate = DateTime.Now;
            SelectedStartDate = SelectedEndDate.AddDays(-7);
        }

        private Task<IEnumerable<Site>> GetSitesAsync() {
            // Runs the database read off the calling thread so navigation does not wait for it.
            return Task.Factory.StartNew<IEnumerable<Site>>(() => { return GetSites(); });
        }

        private IEnumerable<Site> GetSites() {
            // IsBusy is set and cleared on the background thread around the query.
            IsBusy = true;
            var sites = new List<Site>();

            using (var adapter = Foundation.Database.GetNewAdapter()) {
                sites.AddRange(adapter.GetSites());
            }
            IsBusy = false;
            return sites;
        }

        private void ViewData() {
            var newDataView = BuildDataView();

            // Other listeners receive the new view before it is saved. The page then navigates to
            // it, passing the Sites collection's context on.
            Valmebex.MVVM.Messaging.Mediator.PostMessage(MessageKeys.NewDataView, newDataView);
            using (var adapter = Xap.Foundation.Database.GetNewAdapter()) {
                adapter.SaveItem(newDataView);
            }

            Nav.Service.NavigateTo(new DataViewPage(Sites.Context, newDataView), true);
        }

        private void DeleteData() {
            // The query is lazy. The loop keeps walking the sequence captured here even after a
            // successful delete replaces LoggingFunctions.
            var lfList = LoggingFunctions.Where(p => p.IsSelected);

            using (var adapter = Xap.Foundation.Database.GetNewAdapter()) {
                if (lfList.Any()) {
                    foreach (LoggingFunctionViewmodel lfViewModel in lfList) {
                        var name = lfViewModel.LoggingFunction.Description;

                        // Each selected function is confirmed separately, so answering No skips
                        // only that one.
                        if (MessageBox.Show(
                            "Are you sure that you want to delete " +
                            name + "?",
                            "Delete Logging Function",
                            MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                            if (adapter.DeleteItem(lfViewModel.LoggingFunction)) {
                                // Reloads the site's functions after each deletion. The setter
                                // unhooks the old view models.
                                LoggingFunctions = adapter.GetLoggingFunctions(m_SelectedSite.ID).Select(p => new LoggingFunctionViewmodel(p)).ToArray();
                            }
                        }
                    }
                } else {
                    // Reached only with nothing selected, so the Delete command was enabled by a
                    // chosen site.
                    var name = m_SelectedSite.SiteName;
                    if (MessageBox.Show(
                            "Are you sure that you want to delete " +
                            name + "?",
                            "Delete Site",
                            MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                        // Clearing the backing field skips the property setter and its change
                        // notification, so the deleted site's logging functions are cleared here.
                        if (adapter.DeleteItem(SelectedSite)) {
                            Sites.Remove(m_SelectedSite);
                            m_SelectedSite = null;
                            LoggingFunctions = new LoggingFunctionViewmodel[0];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Select All passes true and Select None passes false. Each item changes through its own
        /// IsSelected setter.
        /// </summary>
        private void ToggleSelection(bool state) {
            foreach (LoggingFunctionViewmodel lfVM in LoggingFunctions) {
                lfVM.IsSelected = state;
            }
        }

        /// <summary>
        /// Takes the selected functions, the date mode and the window as they are at call time.
        /// Timestamp records when the view was built.
        /// </summary>
        private DView BuildDataView() {
            var selected = LoggingFunctions.Where(p => p.IsSelected);

            var d = new DView() {
                IncludedLoggingFunctions = selected.Select(p => p.LoggingFunction).ToList(),
                ViewType = IsCustomDates ? Valmebex.Data.DynamicRangeEnum.Custom : DynamicRange,
                DataStart = SelectedStartDate,
                DataEnd = SelectedEndDate,
                Timestamp = DateTime.Now,
            };
            return d;
        }

        /// <summary>
        /// Pairs a logging function id with one boundary date, either its earliest or its latest.
        /// </summary>
        private class TimeLogging {
            public DateTime _date { get; set; }
            public long _loggingFnId { get; set; }
            public TimeLogging(long id, DateTime date) {
                _loggingFnId = id;
                _date = date;
            }
        }
    }
}
