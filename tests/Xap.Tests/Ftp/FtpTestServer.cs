using System;
using System.Net;
using Valmebex.Communications.FTP;

namespace Xap.Tests.Ftp
{
    /// <summary>
    /// The vsftpd that .ci/run starts (.ci/vsftpd.conf): 127.0.0.1:2121, user xapftp. Each test works
    /// in folders of its own, named uniquely.
    /// </summary>
    internal static class FtpTestServer
    {
        public static ConnectionSettings Settings(string password = "xapftp")
        {
            return new ConnectionSettings(new Uri("ftp://127.0.0.1:2121"), null, new NetworkCredential("xapftp", password));
        }

        public static string UniqueName(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();
        }
    }
}
