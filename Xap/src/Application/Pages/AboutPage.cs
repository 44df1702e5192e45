/*
 * Fills the page's two version texts: the program version once at construction, and the database
 * version from a worker task each time the page is shown. Each showing opens a new adapter and
 * queries again. The result goes back through the context given to the constructor, so the
 * setter's change notification runs there.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Valmebex.Data;
using Valmebex.Utilities;
using Xap.Foundation;
using Xap.Properties;

namespace Xap.Application.Pages
{
    /// <summary>
    /// Shows the program's version and the version of the database it uses. The database is asked
    /// in the background; its answer is set on the page's context.
    /// </summary>
    public class AboutPage : Page
    {
        private const string TAG = "About Page";

        private readonly SynchronizationContext m_Context;
        private string m_DatabaseVersion;

        public string ApplicationVersion { get; private set; }

        public string DatabaseVersion
        {
            get { return m_DatabaseVersion; }
            private set { m_DatabaseVersion = value; OnPropertyChanged(() => DatabaseVersion); }
        }

        public AboutPage(SynchronizationContext context)
        {
            DisplayName = Resources.sAbout_Label;
            m_Context = context;
            ApplicationVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public override void OnNavigateTo()
        {
            base.OnNavigateTo();
            Task.Factory.StartNew(() =>
            {
                // Stays empty if opening the adapter or the query throws, so a failure is logged
                // and shows a blank version.
                string version = string.Empty;
                try
                {
                    using (IDBAdapter adapter = Database.GetNewAdapter())
                        version = adapter.GetDatabaseVersion().ToString();
                }
                catch (Exception ex)
                {
                    Log.Error(TAG, "Error reading the database version", ex);
                }
                // Posted rather than assigned directly, so DatabaseVersion's PropertyChanged is
                // raised on the context's thread, not the worker's.
                m_Context.Post(p => DatabaseVersion = version, null);
            });
        }
    }
}
