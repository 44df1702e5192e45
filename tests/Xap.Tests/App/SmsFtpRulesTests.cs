/*
 * Tests how Xap's SMS and FTP import rules classify, parse and save logger data. Private static
 * members of FTP and SMS are reached by reflection through one helper. FakeDatabase collects what
 * the code saves in Saved; after Install, saves made by the SMS import show up there. One test
 * starts the ATSMSGateway executable as a separate process on a free loopback port, backed by a
 * temporary XML file. Settings.Current.SMS is changed in place, so the tests share that state and
 * restore or stop what they touched in finally blocks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using ATSMSGateway;
using Valmebex.ATSMS.Remote.SMS;
using Valmebex.Data;
using Xap.Application;
using Xunit;

namespace Xap.Tests.App
{
    [Collection("App")]
    public class SmsFtpRulesTests
    {
        /// <summary>
        /// Picks the non-public static overload by name, argument count and whether args[0] fits
        /// the first parameter type; Single throws if no overload or more than one passes that
        /// check.
        /// </summary>
        private static object Call(Type type, string method, params object[] args)
        {
            var m = type.GetMethods(BindingFlags.NonPublic | BindingFlags.Static)
                .Single(p => p.Name == method && p.GetParameters().Length == args.Length && (args.Length == 0 || p.GetParameters()[0].ParameterType.IsInstanceOfType(args[0])));
            return m.Invoke(null, args);
        }

        /// <summary>
        /// Each path maps to one data type. A logdata folder wins over an ALARM file name, and a
        /// name matching none of the rules comes back Unknown.
        /// </summary>
        [Theory]
        [InlineData("/1234/logdata/ALARM.dat", FTP.FtpDataType.LoggedData)]
        [InlineData("/1234/Alarm/20120910.txt", FTP.FtpDataType.AlarmData)]
        [InlineData("/1234/ALMECO.txt", FTP.FtpDataType.AlarmData)]
        [InlineData("/1234/almclr.txt", FTP.FtpDataType.AlarmClearData)]
        [InlineData("/1234/cmd.txt", FTP.FtpDataType.CommandData)]
        [InlineData("/1234/details.txt", FTP.FtpDataType.Unknown)]
        public void FtpFilesGoByTheirPath(string path, FTP.FtpDataType expected)
        {
            Assert.Equal(expected, Call(typeof(FTP), "GetFileDataType", path));
        }

        [Fact]
        public void EveryLineOfAnFtpAlarmFileIsSaved()
        {
            // ID 3 is the value every saved alarm must carry in ParentSiteID below.
            var site = new Site("1234", "Xap") { ID = 3 };
            // Two CRLF-terminated lines; the assertion reads 100912,15:07:34 as 10 September 2012
            // at 15:07:34.
            var bytes = Encoding.ASCII.GetBytes("dALARM=100912,15:07:34,High pressure,A1\r\ndALARM=110912,08:00:00,Low pressure,A1\r\n");

            using (var db = new FakeDatabase())
            {
                // The plain "ALARM" argument comes before the site and the adapter that receives
                // the saves.
                Call(typeof(FTP), "SaveAlarmData", bytes, "ALARM", site, db.Adapter);

                var alarms = db.Saved.Cast<Alarm>().ToList();
                Assert.Equal(new[] { new DateTime(2012, 9, 10, 15, 7, 34), new DateTime(2012, 9, 11, 8, 0, 0) }, alarms.Select(a => a.TimeStamp));
                Assert.All(alarms, a => Assert.Equal(3, a.ParentSiteID));
            }
        }

        /// <summary>
        /// Messages default to Received, the status the import picks up.
        /// </summary>
        private static ATSMSMessage Sms(string phone, string text, ATSMSMessage.MessageStatus status = ATSMSMessage.MessageStatus.Received)
        {
            return new ATSMSMessage(phone, text, "XiLog") { Status = status };
        }

        [Fact]
        public void ReceivedAlarmTextsAreSavedToTheSendersNewSite()
        {
            using (var db = new FakeDatabase().Install())
            {
                // The cast to object keeps the covariant ATSMSMessage array as one argument;
                // without it, params would take the array as the argument list itself.
                Call(typeof(SMS), "ProcessMessages", (object)new[]
                {
                    Sms("+4471", "dALARM=100912,15:07:34,High pressure, A1"),
                    Sms("+4471", "dALARM=110912,15:07:34,Low pressure, A1", ATSMSMessage.MessageStatus.Processed),
                    Sms("+4471", "hello"),
                });

                // Only the first message yields data. The site for an unknown sender is saved
                // first, then its alarm; the Processed message and the "hello" text add nothing.
                var site = Assert.IsType<Site>(db.Saved[0]);
                Assert.Equal("+4471", site.PhoneNumber);
                var alarm = Assert.IsType<Alarm>(Assert.Single(db.Saved.Skip(1)));
                // The description keeps everything after the time, commas included.
                Assert.Equal("High pressure, A1", alarm.Description);
                Assert.Same(site, alarm.ParentSite);
            }
        }

        [Fact]
        public void FlowMessageOnSubChannelBSavesReadingsAndTheTotaliserValue_AndIsProcessedOnTheGateway()
        {
            var sms = new byte[140];
            sms[0] = 0xF3;
            // Digital channel 2 on sub-channel B is the channel later asserted as "D2b".
            sms[1] = new Xap.Foundation.ChannelIndex(2, Xap.Foundation.ChannelType.Digital, Xap.Foundation.SubChannel.B).ToByte();
            // Four bytes at offsets 2 to 5, in the machine's byte order.
            BitConverter.GetBytes((uint)3600).CopyTo(sms, 2);
            sms[6] = (byte)Xap.Foundation.TimeInterval.FIFTEEN_MIN;
            sms[7] = 100;                                   // totaliser 100, units bits left 0
            BitConverter.GetBytes(10f).CopyTo(sms, 12);     // data range 0..10, first values 0
            // Each of the 140 bytes becomes two upper-case hex digits, giving 280 characters of
            // message text.
            var text = string.Concat(sms.Select(b => b.ToString("X2")));

            // A unique name, so runs do not share the gateway's file.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            new Gateway(file).Add(ATSMSMessage.MessageType.Inbox, new[] { Sms("+4472", text), Sms("+4472", "dALARM=100912,15:07:34,High pressure, A1") });
            // Binding port 0 lets the system choose a free port, which is stored in the settings
            // and released for the gateway to take.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Settings.Current.SMS.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var gateway = Process.Start(new ProcessStartInfo("mono", string.Format("ATSMSGateway.exe {0} \"{1}\"", Settings.Current.SMS.Port, file))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            });
            // Blocks until the gateway process writes its first line of output, so the fetches
            // below come after it.
            gateway.StandardOutput.ReadLine();

            using (var db = new FakeDatabase())
            {
                try
                {
                    Settings.Current.SMS.Host = "localhost";
                    // Restart makes the SMS client pick up the host and port just set.
                    SMS.Restart();
                    // With no database to be had the batch fails on the pool thread without an
                    // escaping exception, and the messages stay Received for the next fetch.
                    Xap.Foundation.Database.UseRemoteDatabase = true;
                    Call(typeof(SMS), "GetMessages", new object());
                    db.Install();
                    // Once the database is installed, the same still-Received messages are fetched
                    // again and saved.
                    Call(typeof(SMS), "GetMessages", new object());

                    var functions = db.Saved.OfType<LoggingFunction>().ToList();
                    // The flow message yields two separate logging functions: normalised readings
                    // first, then the totaliser.
                    Assert.Equal(new[] { ReadingsTypeEnum.Normalised, ReadingsTypeEnum.Total }, functions.Select(f => f.ReadingsType).ToArray());
                    Assert.NotSame(functions[0], functions[1]);
                    Assert.Equal("D2b", functions[0].ChannelIndex);
                    var total = Assert.Single(functions[1].DataList);
                    Assert.Equal(100, total.Value);
                    // The single total is stamped with the time of the last normalised reading.
                    Assert.Equal(functions[0].DataList.Last().Timestamp, total.Timestamp);
                    Assert.Equal(UnitsEnum.CubicMetre, functions[1].UnitsIndex);
                    // On the gateway the flow message is Processed, the alarm Processing (as the code left them),
                    // so a second fetch with Xap's filter hands over nothing.
                    Assert.Equal(new[] { ATSMSMessage.MessageStatus.Processed, ATSMSMessage.MessageStatus.Processing },
                        Gateway.Read(file)[ATSMSMessage.MessageType.Inbox].Select(m => m.Status).ToArray());
                    // A third fetch must save nothing more, because no inbox message is still
                    // Received.
                    int saved = db.Saved.Count;
                    Call(typeof(SMS), "GetMessages", new object());
                    Assert.Equal(saved, db.Saved.Count);
                }
                finally
                {
                    // SMS is stopped before the gateway process is killed, and the file is removed
                    // even when an assertion fails.
                    SMS.Stop();
                    gateway.Kill();
                    File.Delete(file);
                }
            }
        }

        [Fact]
        public void AClientThatCannotBeBuiltLeavesSMSToTheNextCaller()
        {
            // The settings object is kept so it can be put back whatever Restart does with null
            // settings.
            var details = Settings.Current.SMS;
            try
            {
                Settings.Current.SMS = null;
                SMS.Restart();
                SMS.Stop();
            }
            finally
            {
                Settings.Current.SMS = details;
            }
            // Wait returns false after ten seconds, so a Stop that hangs fails the test instead of
            // blocking the run.
            Assert.True(System.Threading.Tasks.Task.Run(() => SMS.Stop()).Wait(10000));
        }
    }
}
