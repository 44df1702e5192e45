using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Valmebex.MVVM;
using Valmebex.MVVM.Messaging;
using Valmebex.Utilities;
using Xap.Application;
using Xap.Application.EventArgs;
using Xap.Application.ViewModels;

namespace Xap.Views
{
    /// <summary>
    /// The main window, the Shell's view. It also shows the logs (DisplayLog) and the dialogs
    /// (ShowDialog) that the program posts, in windows of their own.
    /// </summary>
    public partial class MainWindow : Window, IShellView
    {
        private readonly MessageSinks m_Sinks;

        public MainWindow()
        {
            InitializeComponent();
            Context = new DispatcherSynchronizationContext(Dispatcher);
            m_Sinks = new MessageSinks(this);
            Closed += (s, e) => m_Sinks.Close();
        }

        /// <summary>
        /// Posts work to this window's UI thread.
        /// </summary>
        public SynchronizationContext Context { get; private set; }

        /// <summary>
        /// Shows the given lines, then each message the provider posts while the window is open.
        /// </summary>
        private void ShowLog(DisplayLogEventArgs e)
        {
            var text = new TextBox
            {
                IsReadOnly = true,
                FontFamily = new FontFamily("Consolas, Courier New"),
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto
            };
            if (e.Content != null)
                foreach (var line in e.Content)
                    text.AppendText(line + Environment.NewLine);

            var window = new Window { Title = e.Title, Content = text, Owner = this, Width = 800, Height = 500 };
            if (e.OutputProvider != null)
            {
                EventHandler<MessageOutputEventArgs> posted = (s, a) => Dispatcher.BeginInvoke(new Action(() =>
                {
                    text.AppendText(a.Message + Environment.NewLine);
                    text.ScrollToEnd();
                }));
                e.OutputProvider.MessagePosted += posted;
                window.Closed += (s, a) => e.OutputProvider.MessagePosted -= posted;
            }
            window.Show();
        }

        /// <summary>
        /// Shows the dialog until one of its commands (or the window's close box) closes it.
        /// </summary>
        private void ShowDialogWindow(DialogViewModel dialog)
        {
            var window = new Window
            {
                Title = dialog.DisplayName,
                Content = dialog,
                Owner = this,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            EventHandler closed = (s, a) => Dispatcher.BeginInvoke(new Action(window.Close));
            dialog.Closed += closed;
            window.Closed += (s, a) => dialog.Closed -= closed;
            window.ShowDialog();
        }

        /// <summary>
        /// Receives the window's messages; they may come from any thread.
        /// </summary>
        private class MessageSinks : ViewModel
        {
            private readonly MainWindow m_Window;

            public MessageSinks(MainWindow window)
            {
                m_Window = window;
            }

            [MediatorMessageSink(MessageKeys.DisplayLog)]
            public void OnDisplayLog(DisplayLogEventArgs e)
            {
                m_Window.Dispatcher.BeginInvoke(new Action(() => m_Window.ShowLog(e)));
            }

            [MediatorMessageSink(MessageKeys.ShowDialog)]
            public void OnShowDialog(ShowDialogEventArgs e)
            {
                m_Window.Dispatcher.BeginInvoke(new Action(() => m_Window.ShowDialogWindow(e.Dialog)));
            }
        }
    }
}
