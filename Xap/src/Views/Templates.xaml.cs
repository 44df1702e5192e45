using System.Windows;

namespace Xap.Views
{
    /// <summary>
    /// The templates of the pages, rows and dialogs, shared by every window (App.Resources).
    /// </summary>
    public partial class Templates : ResourceDictionary
    {
        public Templates()
        {
            InitializeComponent();
        }
    }
}
