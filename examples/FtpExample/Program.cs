/*
 * Puts one logger file on an FTP server with a plain FtpClient, then starts an FtpManager over the
 * same server and waits up to 30 seconds for its NewFileReceived event to report that file. After
 * the wait it uploads one command through the manager and shuts the manager down. The
 * ManualResetEvent is the only state the event handler shares with Main. The exit code is 0 only
 * when the file was seen and the upload succeeded.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using DalleRex.CommonData;
using Valmebex.Communications.FTP;

namespace FtpExample
{
    /// <summary>
    /// Runs FtpManager against an FTP server (by default the vsftpd of .ci/vsftpd.conf): puts one
    /// logger file on the server, prints each file NewFileReceived hands over, then uploads a
    /// command to the logger's Inbox with FtpManager.Upload.
    /// Usage: FtpExample.exe [ftp://host:port] [user] [password]
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "ftp://127.0.0.1:2121";
            NetworkCredential credentials = new NetworkCredential(args.Length > 1 ? args[1] : "xapftp", args.Length > 2 ? args[2] : "xapftp");
            ConnectionSettings server = new ConnectionSettings(new Uri(address), null, credentials);
            // The time of day keeps names apart between runs: serial 1234 at 14:03:07 gives
            // XAP_1234_logdata140307.TXT.
            string serial = "1234", name = string.Format("XAP_{0}_logdata{1:HHmmss}.TXT", serial, DateTime.Now);

            FtpClient client = new FtpClient(server);
            // The || chain stops at the first step that fails, so a failed Connect skips the
            // folder and store calls, and the client's last exception is printed.
            if (!client.Connect(0) || !client.MakeDirectories("/XAP/" + serial) || !client.Store(FtpClient.FormatFilePath(name, new[] { "XAP", serial }), "example logged data\r\n"))
            {
                Console.WriteLine("Cannot prepare the server: {0}", client.GetLastException());
                return 1;
            }
            client.Close();
            Console.WriteLine("Put /XAP/{0}/{1} on {2}", serial, name, address);

            ManualResetEvent received = new ManualResetEvent(false);
            FtpManager manager = new FtpManager(TimeSpan.FromSeconds(5), new List<ConnectionSettings> { server });
            manager.NewFileReceived += (sender, file) =>
            {
                Console.WriteLine("Received {0} ({1} bytes, logger {2} {3}): {4}", file.FullPath, file.Size, file.LoggerTypeFolder, file.SerialNumberFolder, Encoding.UTF8.GetString(file.GetData()).Trim());
                // Other files already on the server are only printed; just the file stored above
                // releases the wait.
                if (file.Name == name)
                    received.Set();
            };
            manager.ErrorOccurred += (sender, error) => Console.WriteLine("{0}: {1} {2}", error.ErrorType, error.Message, error.Exception != null ? error.Exception.Message : "");
            manager.StartAll();
            // After a 30-second timeout gotIt is false, but the upload below still runs.
            bool gotIt = received.WaitOne(TimeSpan.FromSeconds(30));

            bool uploaded = manager.Upload(server, new List<FTPMessage> { new FTPMessage(serial, "dRDR=1", "XAP") }, "XAP");
            Console.WriteLine("Upload of a command to /XAP/{0}/Inbox: {1}", serial, uploaded ? "done" : "failed");
            manager.Shutdown();
            return gotIt && uploaded ? 0 : 1;
        }
    }
}
