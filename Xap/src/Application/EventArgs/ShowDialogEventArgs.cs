using Xap.Application.ViewModels;

namespace Xap.Application.EventArgs
{
    /// <summary>
    /// Carries the dialog posted with MessageKeys.ShowDialog to whoever shows it.
    /// </summary>
    public class ShowDialogEventArgs : System.EventArgs
    {
        /// <summary>
        /// The dialog to show.
        /// </summary>
        public DialogViewModel Dialog { get; set; }
    }
}
