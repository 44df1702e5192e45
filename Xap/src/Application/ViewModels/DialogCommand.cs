using System;

using Valmebex.MVVM;
using Xap.Application;
using System.Linq.Expressions;

namespace Xap.Application.ViewModels
{
    /// <summary>
    /// Special CommandViewModel used by the DialogViewModel.
    /// </summary>
    public class DialogCommand : CommandViewModel
    {
        #region Members
        /// <summary>
        /// Tells the view what kind of button this is, such as Accept for OK.
        /// </summary>
        DialogCommandType m_CommandType;
        #endregion

        #region Public Properties
        /// <summary>
        /// Type of the command.
        /// </summary>
        public DialogCommandType CommandType
        {
            get
            {
                return m_CommandType;
            }
            set
            {
                m_CommandType = value;
                OnPropertyChanged(() => CommandType);
            }
        }
        #endregion

        /// <summary>
        /// Convenience method to get an OK command.
        /// </summary>
        /// <param name="onExecuteCallback">The method to execute on clicking OK.</param>
        /// <returns>A DialogCommand</returns>
        public static DialogCommand GetOKCommand(Action onExecuteCallback = null)
        {
            // The command stays unset when no callback is given; DialogViewModel then wraps it so
            // the button still closes the dialog.
            DialogCommand dc = new DialogCommand(DialogCommandType.Accept);
            dc.DisplayName = Xap.Properties.Resources.sOK;
            if (onExecuteCallback != null)
            {
                dc.Command = new RelayCommand(p =>
                {
                    // The callback is run with no argument; the command parameter is ignored.
                    onExecuteCallback();
                });
            }

            return dc;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogCommand"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        public DialogCommand(DialogCommandType type)
        {
            // Set through the property so the change notification is raised even during
            // construction.
            CommandType = type;
        }
    }
}
