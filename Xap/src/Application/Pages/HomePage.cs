/*
 * Start page whose only setup is taking the application window title as its display name.
 */
using System.Windows.Controls;
using Xap.Properties;

namespace Xap.Application.Pages
{
    public class HomePage : Page
    {
        public HomePage()
        {
            this.DisplayName = Resources.sApp_WindowTitle;
        }   
    }
}
