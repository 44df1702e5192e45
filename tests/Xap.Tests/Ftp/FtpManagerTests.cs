/*
 * Exercises FtpManager against the local FTP test server. Its polling download hands each logger
 * file found in a type/serial folder to NewFileReceived and then removes it from the server. It
 * picks files up again after Shutdown and StartAll, and it keeps going past a listener that
 * throws. Upload writes a command file into a logger's Inbox. Each test uses a uniquely named type
 * folder, and the listeners ignore files outside their own folder, since the manager may report
 * files other tests left behind. Waits are capped polling loops.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using DalleRex.CommonData;
using Valmebex.Communications.FTP;
using Valmebex.Communications.FTP.Storage;
using Xunit;

namespace Xap.Tests.Ftp
{
    public class FtpManagerTests
    {
        [Fact]
        public void NewLoggerFileIsHandedOverOnceThenRemoved()
        {
            string type = FtpTestServer.UniqueName("T"), serial = "4711";
            string folder = FtpClient.FormatPath(new[] { type, serial });
            // Logger files are named type_serial_ plus the rest; notes.TXT does not fit that
            // pattern and must stay on the server, while Details.txt supplies the details attached
            // to the handed-over file.
            string name = type + "_" + serial + "_logdata1.TXT";
            FtpClient client = new FtpClient(FtpTestServer.Settings());
            Assert.True(client.Connect(0));
            Assert.True(client.MakeDirectories(folder));
            Assert.True(client.Store(folder + "/" + name, "0102"));
            Assert.True(client.Store(folder + "/notes.TXT", "not a logger file"));
            Assert.True(client.Store(folder + "/Details.txt", "SN='Pump house'\r\n"));

            var received = new List<ZallaTixStorage>();
            string content = null;
            // A one-second poll interval keeps the test short; the settings list names the single
            // server to poll.
            FtpManager manager = new FtpManager(TimeSpan.FromSeconds(1), new List<ConnectionSettings> { FtpTestServer.Settings() });
            manager.NewFileReceived += (sender, file) =>
            {
                if (file.Path != folder) return;
                // The handler can run on a thread other than the test's, so additions are locked.
                lock (received) received.Add(file);
                content = Encoding.UTF8.GetString(file.GetData());
            };
            manager.StartAll();
            try
            {
                // Waits up to 200 × 100 ms, that is 20 seconds, for the first hand-over; the
                // following three seconds allow more polls, so a repeated hand-over of the same
                // file would make Assert.Single fail.
                for (int i = 0; i < 200 && received.Count == 0; i++) Thread.Sleep(100);
                Thread.Sleep(3000); // more polls
            }
            finally
            {
                manager.Shutdown();
            }

            ZallaTixStorage got = Assert.Single(received);
            Assert.Equal(name, got.Name);
            Assert.Equal("0102", content);
            Assert.Equal(serial, got.SerialNumberFolder);
            // The details are the line of Details.txt without its line ending.
            Assert.Equal(new[] { "SN='Pump house'" }, got.Details);
            var left = client.ListDirectory<FtpStorage>(folder);
            client.Close();
            // The handed-over file has been removed, while notes.TXT is left in place.
            Assert.DoesNotContain(left, f => f.Name == name);
            Assert.Contains(left, f => f.Name == "notes.TXT");
        }

        [Fact]
        public void FilesAreHandedOverAgainAfterAShutdownAndStart()
        {
            string type = FtpTestServer.UniqueName("R"), serial = "4712";
            string folder = FtpClient.FormatPath(new[] { type, serial });
            var received = new List<string>();
            FtpManager manager = new FtpManager(TimeSpan.FromSeconds(1), new List<ConnectionSettings> { FtpTestServer.Settings() });
            manager.NewFileReceived += (sender, file) =>
            {
                if (file.Path == folder) lock (received) received.Add(file.Name);
            };
            // The manager is started and shut down before the file exists, then started again, so
            // the file can only be handed over if a restart resumes polling.
            manager.StartAll();
            manager.Shutdown();
            Thread.Sleep(500); // FTP switched off, then on again
            FtpClient client = new FtpClient(FtpTestServer.Settings());
            Assert.True(client.Connect(0));
            Assert.True(client.MakeDirectories(folder));
            Assert.True(client.Store(folder + "/" + type + "_" + serial + "_logdata1.TXT", "0102"));
            client.Close();
            manager.StartAll();
            try
            {
                // Allows up to 10 seconds for the file stored before the restart to be handed
                // over.
                for (int i = 0; i < 100 && received.Count == 0; i++) Thread.Sleep(100);
            }
            finally
            {
                manager.Shutdown();
            }

            Assert.Equal(new[] { type + "_" + serial + "_logdata1.TXT" }, received);
        }

        [Fact]
        public void AFileTheListenerFailsOnDoesNotHoldUpTheNextOne()
        {
            string type = FtpTestServer.UniqueName("F"), serial = "4713";
            string folder = FtpClient.FormatPath(new[] { type, serial });
            // logdata1 makes the listener throw; logdata2 is stored only after that failure has
            // been seen, so a later poll must still hand it over.
            string bad = type + "_" + serial + "_logdata1.TXT", good = type + "_" + serial + "_logdata2.TXT";
            FtpClient client = new FtpClient(FtpTestServer.Settings());
            Assert.True(client.Connect(0));
            Assert.True(client.MakeDirectories(folder));
            Assert.True(client.Store(folder + "/" + bad, "0102"));

            int failures = 0;
            var received = new List<string>();
            FtpManager manager = new FtpManager(TimeSpan.FromSeconds(1), new List<ConnectionSettings> { FtpTestServer.Settings() });
            manager.NewFileReceived += (sender, file) =>
            {
                if (file.Path != folder) return;
                if (file.Name == bad)
                {
                    // Interlocked is used because the count is raised on the manager's thread and
                    // read by the test thread's wait loop.
                    Interlocked.Increment(ref failures);
                    throw new InvalidOperationException("unreadable");
                }
                lock (received) received.Add(file.Name);
            };
            manager.StartAll();
            try
            {
                for (int i = 0; i < 200 && failures == 0; i++) Thread.Sleep(100);
                Assert.True(client.Store(folder + "/" + good, "0304"));
                for (int i = 0; i < 100 && received.Count == 0; i++) Thread.Sleep(100);
            }
            finally
            {
                manager.Shutdown();
                client.Close();
            }

            // Only good is recorded, since the listener throws before adding bad, however often
            // bad is offered again.
            Assert.Equal(new[] { good }, received);
        }

        [Fact]
        public void UploadCreatesTheLoggersInboxAndStoresTheCommand()
        {
            string directory = FtpTestServer.UniqueName("U");
            // The poll list is empty, so nothing is downloaded; Upload takes the server settings
            // as an argument instead.
            FtpManager manager = new FtpManager(TimeSpan.FromMinutes(15), new List<ConnectionSettings>());

            // The message for serial 123 goes under a new top directory, which Upload must create
            // together with 123/Inbox.
            Assert.True(manager.Upload(FtpTestServer.Settings(), new List<FTPMessage> { new FTPMessage("123", "dCMD=1", "XAP") }, directory));

            FtpClient client = new FtpClient(FtpTestServer.Settings());
            Assert.True(client.Connect(0));
            string inbox = "/" + directory + "/123/Inbox";
            Assert.True(client.CheckDirectoryExists(inbox));
            FtpStorage command = Assert.Single(client.ListDirectory<FtpStorage>(inbox));
            // The stored command file's name starts with CMD, and its content is the message text.
            Assert.StartsWith("CMD", command.Name);
            Assert.True(client.Retrieve(command));
            client.Close();
            Assert.Equal("dCMD=1", new System.IO.StreamReader(command.Cache).ReadToEnd());
        }

        [Fact]
        public void UploadFailsWhenTheLoginIsRefused()
        {
            FtpManager manager = new FtpManager(TimeSpan.FromMinutes(15), new List<ConnectionSettings>());

            // With a wrong password, Upload reports false rather than throwing.
            Assert.False(manager.Upload(FtpTestServer.Settings("wrong"), new List<FTPMessage> { new FTPMessage("123", "x", "XAP") }, "X"));
        }

        [Fact]
        public void StoppedTimerIsNotReportedAsRunning()
        {
            ConnectionSettings settings = FtpTestServer.Settings();
            FtpDownload download = new FtpDownload(TimeSpan.FromHours(1), new List<ConnectionSettings> { settings });
            download.Start();
            download.Stop();

            // A timer that was started and then stopped must report IsRunning as false.
            Assert.False(Assert.Single(download.FtpTimers).IsRunning);
            FtpManager manager = new FtpManager(TimeSpan.FromHours(1), new List<ConnectionSettings> { settings });
            bool running;
            // ForceNewDataCheck returns true for settings the manager was given and reports
            // through running whether that server's timer runs; this manager was never started.
            Assert.True(manager.ForceNewDataCheck(settings, out running));
            Assert.False(running);
            // These settings differ only in the password, are not matched, and so the check
            // returns false.
            Assert.False(manager.ForceNewDataCheck(FtpTestServer.Settings("other"), out running));
            manager.FtpDownload.Stop();
        }
    }
}
