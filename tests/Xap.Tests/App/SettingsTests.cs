using System;
using System.IO;
using Valmebex.Utilities;
using Xap.Application;
using Xap.Application.Pages;
using Xunit;

namespace Xap.Tests.App
{
    /// <summary>
    /// Runs on the real Settings.xml location; a file found there is put back afterwards.
    /// </summary>
    [Collection("App")]
    public class SettingsTests : IDisposable
    {
        private readonly string m_File = Path.Combine(DataLocation.GetSharedDataLocation().FullName, "Settings.xml");
        private readonly byte[] m_Kept;

        public SettingsTests()
        {
            if (File.Exists(m_File))
            {
                m_Kept = File.ReadAllBytes(m_File);
                File.Delete(m_File);
            }
        }

        public void Dispose()
        {
            File.Delete(m_File);
            if (m_Kept != null)
                File.WriteAllBytes(m_File, m_Kept);
            Settings.Current.UseSMS = Settings.Current.UseFTP = false;
        }

        [Fact]
        public void FirstLoadWritesTheDefaultsButKeepsTheCurrentValues()
        {
            Settings.Current.UseFTP = true;

            Settings.Load();

            Assert.Equal(Xap.Properties.Resources.Settings, File.ReadAllBytes(m_File));
            Assert.True(Settings.Current.UseFTP);

            Settings.Load();
            Assert.False(Settings.Current.UseFTP);
            Assert.Equal(8082, Settings.Current.SMS.Port);
        }

        [Fact]
        public void SavedSettingsLoadBack()
        {
            Settings.Current.SMS.Host = "gateway.local";
            Settings.Current.FTPPollTime = 7;
            Settings.Current.FTPConnections.Clear();
            Settings.Current.FTPConnections.Add(new Settings.FTPConnection { Address = "ftp://127.0.0.1:2121/", Username = "u", Password = "p" });
            Settings.Save();

            Settings.Current.SMS.Host = "other";
            Settings.Current.FTPConnections.Clear();
            Settings.Load();

            Assert.Equal("gateway.local", Settings.Current.SMS.Host);
            Assert.Equal(7, Settings.Current.FTPPollTime);
            Assert.Equal("ftp://127.0.0.1:2121/", Assert.Single(Settings.Current.FTPConnections).Address);
        }

        [Fact]
        public void SettingsPageAcceptSavesTheSmsPort()
        {
            var page = new SettingsPage(null) { SMSPort = 9001, DefaultPortNumber = 1234, UseSMS = false };

            page.AcceptCommand.Execute(null);
            Settings.Current.SMS.Port = 1;
            Settings.Load();

            Assert.Equal(9001, Settings.Current.SMS.Port);
        }
    }
}
