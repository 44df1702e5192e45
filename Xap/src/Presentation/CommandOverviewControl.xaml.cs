/*
 * Hosts a CommandOverviewViewModel as its DataContext and replaces it whenever the Config
 * dependency property receives a non-null value. The constructor builds a dispatcher-bound
 * synchronization context, and that context is handed to each new view model. A rebuild disposes
 * the current view model. If it was called off the UI thread, it then re-runs itself through the
 * Dispatcher before creating the replacement from Config.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Xap.Application.ViewModels;
using Xap.Foundation;
using System.Threading;

namespace Xap.Presentation
{
    /// <summary>
    /// Interaction logic for CommandOverviewControl.xaml
    /// </summary>
    public partial class CommandOverviewControl : UserControl
    {
        /// <summary>
        /// Created once in the constructor and shared by every view model that RebuildViewModels
        /// creates.
        /// </summary>
        SynchronizationContext m_Context;
        #region Dependency properties

        public XapConfig Config
        {
            get { return (XapConfig)GetValue(ConfigProperty); }
            set { SetValue(ConfigProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Config.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ConfigProperty =
            DependencyProperty.Register("Config", typeof(XapConfig), typeof(CommandOverviewControl),
            new UIPropertyMetadata(null, new PropertyChangedCallback(ConfigChanged)));
        /// <summary>
        /// A null value is ignored, so clearing Config leaves the existing view model in place.
        /// </summary>
        private static void ConfigChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            CommandOverviewControl ctrl = sender as CommandOverviewControl;
            if (e.NewValue != null)
            {
                ctrl.RebuildViewModels();
            }
        }

        #endregion
        public CommandOverviewControl()
        {
            InitializeComponent();
            m_Context = new System.Windows.Threading.DispatcherSynchronizationContext(Dispatcher);
        }

        void RebuildViewModels()
        {
            if (DataContext != null && DataContext is CommandOverviewViewModel)
            {
                (DataContext as CommandOverviewViewModel).Dispose();
            }
            // Dispatcher.Invoke is synchronous. DataContext is therefore assigned only on the UI
            // thread, and the caller still waits for the new view model.
            if (!CheckAccess())
            {
                Dispatcher.Invoke(new Action(RebuildViewModels));
                return;
            }
            DataContext = new CommandOverviewViewModel(Config, m_Context);
        }
    }
}
