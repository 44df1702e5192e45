/*
 * Feeds single directory-listing lines to FtpStorage.Parse and checks the entry it fills in.
 * Unix-style LIST lines are the default, MLSD fact lines are parsed when asked for, and some lines
 * are rejected as no entry at all. The parent path given to Parse is joined with the name to form
 * FullPath. ZallaTixStorage also yields the logger type, the serial number and the parenthesised
 * details of a logger file name.
 */
using Valmebex.Communications.FTP;
using Valmebex.Communications.FTP.Storage;
using Xunit;

namespace Xap.Tests.Ftp
{
    public class FtpStorageTests
    {
        /// <summary>
        /// The rows cover a name containing a space, a directory, a line with no group column, and
        /// a symbolic link, whose name stops before its arrow target and which is not a directory.
        /// </summary>
        [Theory]
        [InlineData("-rw-r--r--    1 1000     1000          125 Dec 13 16:35 XAP_123_logdata 1.TXT", false, 125, "XAP_123_logdata 1.TXT")]
        [InlineData("drwxr-xr-x    3 ftp      ftp          4096 Jan  2  2023 Inbox", true, 4096, "Inbox")]
        [InlineData("-rw-r--r--   1 owner          7 Mar 01 09:00 noGroup.TXT", false, 7, "noGroup.TXT")]
        [InlineData("lrwxrwxrwx    1 0        0               4 Dec 13 16:35 link -> real", false, 4, "link")]
        public void ListLineIsParsed(string line, bool isDirectory, long size, string name)
        {
            FtpStorage item = new FtpStorage(FtpTestServer.Settings());

            Assert.True(item.Parse(line, "/XAP/123"));
            Assert.Equal(isDirectory, item.IsDirectory);
            Assert.Equal(size, item.Size);
            Assert.Equal(name, item.Name);
            Assert.Equal("/XAP/123/" + name, item.FullPath);
        }

        /// <summary>
        /// Fact names match in any letter case; cdir, the listed folder itself, counts as a
        /// directory; and a missing size reads as 0.
        /// </summary>
        [Theory]
        [InlineData("type=file;size=5;modify=20231213163500;perm=adfr; XAP_123_ALARM.TXT", false, 5, "XAP_123_ALARM.TXT")]
        [InlineData("Type=dir;Modify=20231213163500; 123", true, 0, "123")]
        [InlineData("type=cdir;perm=el; .", true, 0, ".")]
        public void MlsdLineIsParsed(string line, bool isDirectory, long size, string name)
        {
            FtpStorage item = new FtpStorage(FtpTestServer.Settings());

            Assert.True(item.Parse(line, "/", FtpStorage.ParseType.MLSD));
            Assert.Equal(isDirectory, item.IsDirectory);
            Assert.Equal(size, item.Size);
            Assert.Equal("/" + name, item.FullPath);
        }

        /// <summary>
        /// A total line, an empty line and an MLSD line with facts but no name are all rejected.
        /// </summary>
        [Theory]
        [InlineData("total 8", FtpStorage.ParseType.Unix)]
        [InlineData("", FtpStorage.ParseType.Unix)]
        [InlineData("type=file;size=5;", FtpStorage.ParseType.MLSD)]
        public void LineThatIsNoEntryIsRejected(string line, FtpStorage.ParseType parseType)
        {
            Assert.False(new FtpStorage(FtpTestServer.Settings()).Parse(line, "/", parseType));
        }

        [Fact]
        public void LoggerFileNameGivesTypeSerialAndDetails()
        {
            ZallaTixStorage file = new ZallaTixStorage(FtpTestServer.Settings());

            Assert.True(file.Parse("type=file;size=9; XAP_123_logdata(SN='Pump',ID='7').TXT", "/XAP/123", FtpStorage.ParseType.MLSD));
            Assert.Equal("XAP", file.LoggerTypeFolder);
            Assert.Equal("123", file.SerialNumberFolder);
            // The details are split at commas, and each keeps its quotes.
            Assert.Equal(new[] { "SN='Pump'", "ID='7'" }, file.Details);
        }
    }
}
