/*
 * Holds one shared set of GPRS credentials and a gateway, and lets the user load it from or save
 * it to an XML file chosen in a file dialog. Access to the shared instance goes through one static
 * reader/writer lock. Load takes the write lock because it may replace the instance. Save and the
 * Current getter take read-level locks because they only read the instance.
 */
namespace Xap.Application
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Threading;

    using Valmebex.MVVM.Messaging;
    using Valmebex.Utilities;
    using Xap.Properties;

    [Serializable]
    public class GPRSSettings
    {
        private const string TAG = "GPRS settings";
        public string Username { get; set; }
        public string Password { get; set; }
        public string Gateway { get; set; }

        /// <summary>
        /// Public so that callers outside this class can hold the same lock around reads or edits
        /// of the Current instance's properties.
        /// </summary>
        public static readonly ReaderWriterLockSlim SyncObject = new ReaderWriterLockSlim();
        private static GPRSSettings m_Current = new GPRSSettings();

        public static GPRSSettings Current
        {
            get
            {
                // An upgradeable read lock lets the getter promote to a write lock when it must
                // create the instance, without releasing the lock first.
                SyncObject.EnterUpgradeableReadLock();
                if (m_Current == null)
                {
                    SyncObject.EnterWriteLock();
                    m_Current = new GPRSSettings();
                    SyncObject.ExitWriteLock();
                }
                SyncObject.ExitUpgradeableReadLock();
                return m_Current;
            }
        }

        public static void Load()
        {
            // The write lock is held for the whole time the dialog is open. Each branch below
            // releases it exactly once: the finally when the user picks a file, or the else when
            // the dialog is cancelled.
            SyncObject.EnterWriteLock();
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.InitialDirectory = DataLocation.GetSharedDataLocation().FullName;

            if (dlg.ShowDialog() == true)
            {
                // OpenFileDialog.FileName is a full path, so Path.Combine returns it unchanged and
                // the shared folder only serves as the dialog's starting directory.
                var f = new FileInfo(Path.Combine(DataLocation.GetSharedDataLocation().FullName, dlg.FileName));
                try
                {
                    using (var s = f.Open(FileMode.Open, FileAccess.Read))
                    {
                        var xr = new XmlTextReader(s);
                        // With a null resolver, DTDs and external entities named in the file are
                        // not fetched.
                        xr.XmlResolver = null;
                        var xs = new XmlSerializer(typeof(GPRSSettings));
                        // CanDeserialize only checks that the root element matches GPRSSettings; a
                        // mismatch is logged and the current instance is kept.
                        if (xs.CanDeserialize(xr))
                        {
                            var o = xs.Deserialize(xr) as GPRSSettings;
                            if (o != null)
                            {
                                m_Current = o;
                            }
                        }
                        else
                        {
                            Log.Error(TAG, "Loading failed. Invalid format.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(TAG, "Loading failed.");
                    Log.Error(TAG, ex);
                }
                finally
                {
                    SyncObject.ExitWriteLock();
                }
            }
            else
            {
                SyncObject.ExitWriteLock();
            }
        }

        public static void Save()
        {
            // The read lock stops Load from swapping m_Current while it is being serialized.
            SyncObject.EnterReadLock();
            var d = DataLocation.GetSharedDataLocation();
            try
            {
                if (!d.Exists)
                {
                    d.Create();
                }

                var dlg = new Microsoft.Win32.SaveFileDialog();
                dlg.InitialDirectory = d.FullName;
                if (dlg.ShowDialog() == true)
                {
                    var f = new FileInfo(Path.Combine(d.FullName, dlg.FileName));
                    // FileMode.Create truncates an existing file, so the saved XML replaces the
                    // old contents rather than being appended.
                    using (var s = f.Open(FileMode.Create, FileAccess.Write))
                    {
                        var xs = new XmlSerializer(typeof(GPRSSettings));
                        xs.Serialize(s, m_Current);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(TAG, "Saving failed.");
                Log.Error(TAG, ex);
            }
            finally
            {
                SyncObject.ExitReadLock();
            }
            // Runs after the lock is released, so the toast is posted on cancel and after a logged
            // failure as well as on success.
            Mediator.PostMessage(MessageKeys.ShowToast, new Toast { DisplayName = Resources.sSettingsUpdated });
        }
    }
}
