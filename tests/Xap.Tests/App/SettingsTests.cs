/*
 * Tests Settings loading and saving, and SettingsPage's Accept, on the real shared Settings.xml.
 * The constructor holds any existing file in memory and deletes it, and Dispose deletes the test's
 * file and writes the kept bytes back. Settings.Current is static and outlives each test, so
 * Dispose also turns SMS and FTP off again. The last test starts a separate gateway process on a
 * free local port with one inbox message. It then checks that accepting new SMS settings saves an
 * Alarm into FakeDatabase and writes the new port to the file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Serialization;
using ATSMSGateway;
using Valmebex.ATSMS.Remote.SMS;
using Valmebex.Data;
using Valmebex.Utilities;
using Xap.Application;
using Xap.Application.Pages;
using TimeInterval = Xap.Foundation.TimeInterval;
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
        /// <summary>
        /// This stays null when no settings file existed before the test.
        /// </summary>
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
            // File.Delete does not throw when the file is missing, so this is safe after tests
            // that never wrote the file.
            File.Delete(m_File);
            if (m_Kept != null)
                File.WriteAllBytes(m_File, m_Kept);
            Settings.Current.UseSMS = Settings.Current.UseFTP = false;
        }

        /// <summary>
        /// Serialising to text lets two Settings objects be compared as strings.
        /// </summary>
        private static string Serialise(XmlSerializer xs, object settings)
        {
            var w = new StringWriter();
            xs.Serialize(w, settings);
            return w.ToString();
        }

        [Fact]
        public void FirstLoadWritesTheDefaultsButKeepsTheCurrentValues()
        {
            // Set before the first Load to show that writing the default file does not overwrite
            // values already in memory.
            Settings.Current.UseFTP = true;

            Settings.Load();

            Assert.Equal(Xap.Properties.Resources.Settings, File.ReadAllBytes(m_File));
            Assert.True(Settings.Current.UseFTP);
            // The default file holds the built-in values, but a poll time of 5 minutes.
            var xs = new XmlSerializer(typeof(Settings));
            // Deserialising the resource and serialising it again puts it in the same form as the
            // built-in object. That way only the values are compared, not the layout of the text.
            string built = Serialise(xs, new Settings { FTPPollTime = 5 });
            Assert.Equal(built, Serialise(xs, xs.Deserialize(new MemoryStream(Xap.Properties.Resources.Settings))));

            // The second Load finds the file, so the in-memory values are replaced by those read
            // from it.
            Settings.Load();
            Assert.False(Settings.Current.UseFTP);
            Assert.Equal(8082, Settings.Current.SMS.Port);
        }

        [Fact]
        public void SavedSettingsLoadBack()
        {
            // Several values are saved, then changed in memory. Load must bring back the saved
            // ones.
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
        public void AcceptSavesTheIntervalAndTotaliserUnitAndEveryAnalogueTypeHasUnits()
        {
            var page = new SettingsPage(null) { DefaultTransmissionInterval = TimeInterval.ONE_HOUR };
            // The expected saved index is 2, so Last picks the third totaliser unit of the default
            // digital data type.
            page.DefaultTotaliserUnit = page.DefaultDigitalDataType.TotaliserUnits.Last();
            Assert.All(page.AnalogueDataTypes, t => Assert.NotEmpty(t.Units));

            page.AcceptCommand.Execute(null);

            // The file is read directly rather than through Settings.Load, so the check covers
            // what Accept itself wrote.
            var saved = (Settings)new XmlSerializer(typeof(Settings)).Deserialize(new StringReader(File.ReadAllText(m_File)));
            Assert.Equal(TimeInterval.ONE_HOUR, saved.DefaultTransmissionInterval);
            Assert.Equal(2, saved.DefaultTotaliserUnitIndex);
        }

        [Fact]
        public void AcceptSavesTheSettingsAndRestartsSmsOnTheNewGateway()
        {
            // Port 0 lets the system pick a free port. The listener is stopped again so the
            // gateway process can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Only the unique name is kept. The file is deleted so that Gateway creates it with
            // the single received inbox message.
            string messages = Path.GetTempFileName();
            File.Delete(messages);
            new Gateway(messages).Add(ATSMSMessage.MessageType.Inbox, new[] { new ATSMSMessage("+4475", "dALARM=100912,15:07:34,High pressure, A1", "XiLog") { Status = ATSMSMessage.MessageStatus.Received } });
            // The gateway stand-in runs as a program of its own: its server object's name is one per process.
            var gateway = Process.Start(new ProcessStartInfo("mono", string.Format("ATSMSGateway.exe {0} \"{1}\"", port, messages))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            });
            // The first line the gateway writes serves as the sign that it is ready.
            gateway.StandardOutput.ReadLine();

            using (var db = new FakeDatabase().Install())
            {
                try
                {
                    // SMS holds a client for the old address, as after the program's start.
                    SMS.Stop();
                    // Points the SMS settings at the gateway on the chosen local port.
                    var page = new SettingsPage(null) { UseSMS = true, SMSHostUri = "localhost", SMSPort = port, DefaultPortNumber = 1234 };

                    page.AcceptCommand.Execute(null);
                    // Waits up to 10 s for at least two saved items. The last one must be an Alarm
                    // carrying the message's description.
                    for (int i = 0; i < 100 && db.Saved.Count < 2; i++)
                        Thread.Sleep(100);

                    Assert.Equal("High pressure, A1", Assert.IsType<Alarm>(db.Saved.Last()).Description);
                }
                finally
                {
                    // SMS is stopped before the gateway is killed, and the message file is removed
                    // whether or not the asserts passed.
                    SMS.Stop();
                    gateway.Kill();
                    File.Delete(messages);
                }
            }
            // The port in memory is spoiled and then reloaded. Getting the gateway port back
            // proves that Accept wrote it to the file.
            Settings.Current.SMS.Port = 1;
            Settings.Load();
            Assert.Equal(port, Settings.Current.SMS.Port);
        }
    }
}
