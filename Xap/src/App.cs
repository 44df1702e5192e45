using System;
using System.Windows.Interactivity;
using Xap.Application;
using Xap.Application.Behaviours;
using Xap.Views;

namespace Xap
{
    /// <summary>
    /// The program's start: the main window, the Shell that drives it, and the services the Shell
    /// starts and stops. CommandLine reads the switches from the program's arguments itself.
    /// </summary>
    public class App : System.Windows.Application
    {
        [STAThread]
        public static void Main()
        {
            var app = new App();
            // The page, row and dialog templates serve every window of the program.
            app.Resources = new Templates();

            var window = new MainWindow();
            var shell = new Shell(window);
            window.DataContext = shell;
            // Wires device arrival messages to the device manager once the window has a handle.
            Interaction.GetBehaviors(window).Add(new PrimeProbe2ConnectionBehaviour());
            app.Exit += (s, e) => shell.Stop();

            window.Show();
            shell.Start();
            app.Run(window);
        }
    }
}
