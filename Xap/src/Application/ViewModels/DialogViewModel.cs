using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using Valmebex.MVVM;

using Xap.Application.EventArgs;

namespace Xap.Application.ViewModels
{
    /// <summary>
    /// MVVM model providing the data to display in a dialog box.
    /// </summary>
    public class DialogViewModel : ViewModel
    {
        #region Members
        /// <summary>
        /// Holds the wrapped commands, copied to an array in the constructor.
        /// </summary>
        IEnumerable<DialogCommand> m_Commands = null;
        object m_Content = null;
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the list of Commands provided by the dialog box.
        /// </summary>
        public IEnumerable<DialogCommand> Commands
        {
            get { return m_Commands; }
            private set
            {
                m_Commands = value;
                OnPropertyChanged(() => Commands);
            }
        }
        /// <summary>
        /// The content to be placed in the dialog box.
        /// </summary>
        public object Content
        {
            get
            {
                return m_Content;
            }
            set
            {
                m_Content = value;
                OnPropertyChanged(() => Content);
            }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogViewModel"/> class with one command.
        /// </summary>
        public DialogViewModel(DialogCommand commands)
            :this(new DialogCommand[]{commands})
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="DialogViewModel"/> class with a list of commands.
        /// </summary>
        public DialogViewModel(IEnumerable<DialogCommand> commands)
        {
            foreach (DialogCommand c in commands)
            {
                var command = c.Command; // Get the command stored in the dialog
                // Each command is replaced with one that closes the dialog first and then runs the
                // original, so every button dismisses the dialog.
                c.Command = new RelayCommand(p =>
                {
                    Close();
                    // A command with no action of its own only closes the dialog.
                    if (command != null)
                    {
                        command.Execute(null); // And execute it when we get told to
                    }
                }); // Hijack the behaviour with one that also calls close
            }
            
            // The sequence is enumerated twice, so a lazy sequence must give the same
            // DialogCommand objects both times, or the stored buttons lose the close wrapper.
            Commands = commands.ToArray(); // Gather the commands together and store them        
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="DialogViewModel"/> class.
        /// </summary>
        public DialogViewModel()
            : this(DialogCommand.GetOKCommand())
        {
        }
        #endregion

        #region ShowDialog

        /// <summary>
        /// Display a dialog box to the user.
        /// </summary>
        /// <param name="header">The header text of the dialog.</param>
        /// <param name="content">The content of the dialog.</param>
        /// <param name="commands">The list of commands to present to the use. If this is null then a OK button is automatically added.</param>
        /// <returns>The DialogViewModel used to display the dialog. This can be used to close the dialog.</returns>
        public static DialogViewModel ShowDialog(string header, object content, IEnumerable<DialogCommand> commands = null)
        {
            DialogViewModel dlg = null;

            // A null list gives a single OK button; an empty list gives a dialog with no buttons.
            if (commands == null)
            {
                dlg = new DialogViewModel();
            }
            else
            {
                dlg = new DialogViewModel(commands);
            }

            dlg.DisplayName = header;
            dlg.Content = content;

            // The dialog is shown by whoever handles ShowDialog; the returned model can still be
            // used to close it.
            Valmebex.MVVM.Messaging.Mediator.PostMessage(
                MessageKeys.ShowDialog,
                new ShowDialogEventArgs() { Dialog = dlg });

            return dlg;
        }
        #endregion
    }
}
