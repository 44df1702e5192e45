/*
 * Holds an ICommand and a description for binding; each setter stores the value and then calls
 * OnPropertyChanged with the property's name, even when the new value equals the old.
 */
namespace Valmebex.MVVM
{
    using System.Windows.Input;

    /// <summary>
    /// A command with the name and description shown for it.
    /// </summary>
    public class CommandViewModel : ViewModel
    {
        private ICommand m_Command;
        private string m_Description;

        public ICommand Command
        {
            get { return this.m_Command; }
            set
            {
                this.m_Command = value;
                // The string passed must match the property name, or a view bound to Command will
                // not refresh.
                this.OnPropertyChanged("Command");
            }
        }

        public string Description
        {
            get { return this.m_Description; }
            set
            {
                this.m_Description = value;
                this.OnPropertyChanged("Description");
            }
        }
    }
}
