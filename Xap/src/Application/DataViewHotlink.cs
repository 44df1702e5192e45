using Valmebex.Data;
using Valmebex.MVVM;
using Valmebex.MVVM.Messaging;
using Valmebex.Utilities;
using System;
using System.Linq;
using System.Threading;
using Xap.Application.Pages;
using Xap.Foundation;

namespace Xap.Application
{
    /// <summary>
    /// Hotlink for a saved data view; opening navigates to its page and closing deletes the view
    /// from the database.
    /// </summary>
    public class DataViewHotlink : Hotlink
    {
        private const string TAG = "DataView Hotlink";
        DView m_DataView;

        public DView DataView
        {
            get { return m_DataView; }
            set
            {
                m_DataView = value;
                OnPropertyChanged(() => DataView);//Important to let viewmodel know this portion has changed
            }
        }


        #region Constructors
        public DataViewHotlink(Valmebex.Data.DView view, System.Threading.SynchronizationContext context)
        {
            ClosableByUser = true;

            SetDisplayName(view);
            DataView = view;
            Command = new RelayCommand((p) =>
            {
                // History is cleared first so back navigation cannot return to the page that was
                // left.
                Nav.Service.ClearHistory();
                // Captures the constructor's view, not the DataView property, so reassigning the
                // property does not change what opens.
                Nav.Service.NavigateTo(new Xap.Application.Pages.DataViewPage(context, view), true);

            });

            CloseCommand = new RelayCommand(p => 
                {
                    // The delete runs off the UI thread, so Close is also called from a pool
                    // thread.
                    ThreadPool.QueueUserWorkItem(
                    s =>
                    {
                        Log.Message(TAG , "Deleting data view "+DataView.ID);
                        using(IDBAdapter adaptor = Database.GetNewAdapter())
                        {
                            if(!adaptor.DeleteItem(this.DataView))
                            {
                                Log.Error(TAG, "Failed to delete data view " + DataView.ID);
                            }
                            // The hotlink closes even when the delete failed; the failure is only
                            // logged.
                            this.Close();
                        }
                    });
                });            
        }
        #endregion

        /// <summary>
        /// Sets the display name.
        /// </summary>
        /// This function sets the display name and the description used for the hotlink.
        /// <param name="view">The view.</param>
        private void SetDisplayName(DView view)
        {
            var sb = new System.Text.StringBuilder();
            //Get the site's name by obtaining the first logging function's parent site ID
            if (view.IncludedLoggingFunctions.Select(l => l.ParentSiteID).Distinct().Count() > 1)// make sure that all logging functions are part of the same site
                sb.AppendLine(Xap.Properties.Resources.sManySites);
            else
                using (var db = Database.GetNewAdapter())
                {
                    // The site check above reads ParentSiteID, so a function whose ParentSite is
                    // not loaded yet gets it here.
                    if (view.IncludedLoggingFunctions[0].ParentSite == null)
                    {
                        view.IncludedLoggingFunctions[0].ParentSite = db.GetSiteFromID(view.IncludedLoggingFunctions[0].ParentSiteID);
                    }
                    if (view.IncludedLoggingFunctions[0].ParentSite != null)
                        sb.AppendLine(view.IncludedLoggingFunctions[0].ParentSite.SiteName);
                }

            //Get the type of data view and start/end times
            switch (view.ViewType)
            {
                case DynamicRangeEnum.LastHour:
                    sb.Append(Xap.Properties.Resources.sDataView_LastHourOfData);
                    break;
                case DynamicRangeEnum.Last24Hours:
                    sb.Append(Xap.Properties.Resources.sDataView_Last24HoursOfData);
                    break;
                case DynamicRangeEnum.Last3Days:
                    sb.Append(Xap.Properties.Resources.sDataView_Last3DaysOfData);
                    break;
                case DynamicRangeEnum.LastWeek:
                    sb.Append(Xap.Properties.Resources.sDataView_LastWeekOfData);
                    break;
                case DynamicRangeEnum.Last2Weeks:
                    sb.Append(Xap.Properties.Resources.sDataView_Last2WeeksOfData);
                    break;
                case DynamicRangeEnum.LastMonth:
                    sb.Append(Xap.Properties.Resources.sDataView_LastMonthOfData);
                    break;
                // Any other range type shows its fixed start and end dates in short date form.
                default://Workaround to not labelling views as static if they are actually historical.
                    sb.Append(string.Format("{0:d} - {1:d}", view.DataStart, view.DataEnd));
                    break;
            }
            // The display name holds the site and range only; the channel lines below go only into
            // the description.
            this.DisplayName = sb.ToString();
            //Which loggers should have their data displayed in this view
            sb.AppendLine();
            // One line per logging function: channel index, readings type and data type.
            view.IncludedLoggingFunctions.Aggregate(sb, (s, l) => s.AppendLine(string.Format("{0} {1} {2}", l.ChannelIndex, new ReadingsType(l.ReadingsType), (new DataType(l.DataTypeIndex)))),
                                    p =>
                                    {
                                        // Removes the final line break left by the last
                                        // AppendLine.
                                        p.Length -= Environment.NewLine.Length;
                                        return p;
                                    });
            //store the description
            Description = sb.ToString();
        }
    }
}
