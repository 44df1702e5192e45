/*
 * Keeps a sorted, filterable list of view models for every command that the current config
 * returns. The constructor builds the collection and its default WPF collection view on the
 * context thread. It then reads the commands on a thread-pool thread, so the list can still be
 * filling after construction returns. Setting FilterString posts a refresh of that view to the
 * context. The view's filter delegate reads FilterString each time it tests an item.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Valmebex.MVVM;
using Xap.Foundation;
using Xap.Foundation.Commands;
using Xap;
using System.Threading;

namespace Xap.Application.ViewModels
{
    public class CommandOverviewViewModel : ViewModelBase
    {
        #region Fields
        SynchronizationContext m_Context;
        XapConfig m_CurrentConfig;
        String _FilterString = String.Empty;
        #endregion

        #region Props

        public String FilterString
        {
            get
            {
                return _FilterString;
            }
            set
            {

                _FilterString = value;
                Filter();
                OnPropertyChanged("FilterString");
            }
        }

        public XapConfig CurrentConfig
        {
            get { return m_CurrentConfig; }
            set
            {
                m_CurrentConfig = value;
                OnPropertyChanged("CurrentConfig");
            }
        }

        public ContextCollection<XapCommandViewModel> CommandModels
        {
            get
            {
                return _CommandModels;
            }
            set
            {

                _CommandModels = value;
                OnPropertyChanged("CommandModels");
            }
        }
        #endregion

        #region Constructors
        public CommandOverviewViewModel(XapConfig config, SynchronizationContext context)
        {
            m_Context = context;
            m_CurrentConfig = config;
            _CommandModels = new ContextCollection<XapCommandViewModel>(context);

            //setup collection view
            m_Context.Send(p =>
            {
                // Send blocks until this delegate has run, so the view, its sort and its filter
                // exist before Init starts adding commands.
                _CommandCollectionView = (CollectionView)CollectionViewSource.GetDefaultView(_CommandModels);
                _CommandCollectionView.SortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));
                // An item passes when any comma-separated term, trimmed, appears in its
                // DisplayName regardless of case. For "pump, valve" the terms "PUMP" and "VALVE"
                // are tried, so "Valve Open" passes. A string of only commas yields no terms and
                // hides every item, while " , " yields a blank term that matches everything.
                _CommandCollectionView.Filter = delegate(object compare)
                {
                    if (String.IsNullOrEmpty(FilterString))
                        return true;

                    // Once a filter is set, items that are not command view models fall through to
                    // false and are hidden.
                    if (compare is XapCommandViewModel)
                    {
                        XapCommandViewModel model = compare as XapCommandViewModel;
                        String[] strings = FilterString.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (String s in strings)
                        {
                            if (model.DisplayName.ToUpperInvariant().Contains(s.Trim().ToUpperInvariant()))
                            {
                                return true;
                            }


                        }

                    }

                    return false;
                };

            }, null);

            System.Threading.ThreadPool.QueueUserWorkItem((p) =>
                {
                    // Runs on a thread-pool thread, so the constructor does not wait for the
                    // config's commands to be read.
                    this.Init();
                });
            
        }
        #endregion

        #region Private Funcs etc

        private void Init()
        {
            System.Collections.Generic.IEnumerable<XapCommand> commands = this.m_CurrentConfig.GetAllCommands();
            foreach (XapCommand command in commands)
            {
                _CommandModels.Add(new XapCommandViewModel(command));
            }
        }

        private bool _AwaitingFilter = false;
        private CollectionView _CommandCollectionView;
        private ContextCollection<XapCommandViewModel> _CommandModels;
        /// <summary>
        ///     Refreshes the command collection
        /// </summary>
        private void Refresh()
        {
            _AwaitingFilter = false;
            _CommandCollectionView.Refresh();
        }

        /// <summary>
        ///     Calls the refresh method
        /// </summary>
        private void Filter()
        {
            // The refresh is posted rather than run here, so it happens on the context's thread
            // after the setter has returned. Refresh clears the flag when it runs.
            if (!_AwaitingFilter)
                m_Context.Post((p) =>
                {
                    Refresh();
                }, null);
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Disposes each command view model; the collection itself is left as it is.
        /// </summary>
        protected override void OnDispose()
        {
            foreach (var model in this.CommandModels)
            {
                model.Dispose();
            }
        }
        #endregion
    }
}
