/*
 * Shows hotlinks to the five data views with the newest Timestamp that include at least one
 * logging function, and offers a command that navigates to a page for creating a new view. Update
 * reads the views through a fresh database adapter and replaces the list contents, with IsBusy
 * true while it works. UpdateAsync wraps Update in a task without starting it, so nothing runs
 * until the caller starts that task.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using Valmebex.Data;
using Valmebex.MVVM;
using Valmebex.Utilities;
using Nav = Xap.Application.Nav;
using Xap.Application.Pages;

namespace Xap.Application.ViewModels
{
    public class DataViewsListViewModel : ViewModel
    {
        #region Fields

        private const String TAG = "Data view list";

        private RelayCommand m_CreateViewCommand;

        private bool m_IsBusy;

        private ViewModelCollection<DataViewHotlink> m_DataViewHotlinks;

        private SynchronizationContext m_Context;

        #endregion

        #region Private Functions

        private void Update()
        {
            IsBusy = true;

            try
            {
                using (var adapter = Foundation.Database.GetNewAdapter())
                {
                    // The query is deferred. It runs when AddRange enumerates it, which is still
                    // inside the using block that owns the adapter. Views whose
                    // IncludedLoggingFunctions is null or empty are dropped, and of eight
                    // remaining views the five newest by Timestamp are kept.
                    var views = from v in adapter.GetDataViews()
                                where v.IncludedLoggingFunctions != null && v.IncludedLoggingFunctions.Count > 0
                                orderby v.Timestamp descending
                                select v;

                    var hotlinks = from v in views
                                   select new DataViewHotlink(v, Context);

                    var hotlinks5 = hotlinks.Take(5);

                    DataViewHotlinks.Clear();
                    DataViewHotlinks.AddRange(hotlinks5);
                }
            }
            catch (Exception e)
            {
                // Failures are logged and swallowed. If the error comes before Clear, the old
                // hotlinks stay, and the finally block still resets IsBusy.
                Log.Error(TAG, "Error updating data view list.", e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion

        #region Props

        public RelayCommand CreateViewCommand
        {
            get { return m_CreateViewCommand; }
            set
            {
                m_CreateViewCommand = value;
                OnPropertyChanged(() => CreateViewCommand);
            }
        }

        public bool IsBusy
        {
            get { return m_IsBusy; }
            set
            {
                m_IsBusy = value;
                OnPropertyChanged(() => IsBusy);
            }
        }

        public ViewModelCollection<DataViewHotlink> DataViewHotlinks
        {
            get { return m_DataViewHotlinks; }
            set { m_DataViewHotlinks = value; OnPropertyChanged(() => DataViewHotlinks); }
        }

        public SynchronizationContext Context
        {
            get { return m_Context; }
            set { m_Context = value; OnPropertyChanged(() => Context); }
        }

        #endregion

        #region Constructors

        public DataViewsListViewModel(SynchronizationContext context)
        {
            Context = context;

            DataViewHotlinks = new ViewModelCollection<DataViewHotlink>(context);

            // Each run builds a fresh CreateDataViewPage with the constructor's context and hands
            // it to the navigation service.
            CreateViewCommand = new RelayCommand(
                p =>
                {
                    // Go to view 
                    var page = new CreateDataViewPage(context);

                    // Navigate
                    Nav.Service.NavigateTo(page, true);
                });
        }

        #endregion

        #region Methods

        public Task UpdateAsync()
        {
            return new Task(() => Update());
        }
        
        #endregion
    }
}
