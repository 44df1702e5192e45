/*
 * Runs FtpClient against the local FTP test server. One test covers a refused login; the other is
 * a full round trip of making nested folders, storing, listing, retrieving and deleting. The round
 * trip works under a freshly named top folder, so repeated runs do not see each other's files.
 */
using System.IO;
using Valmebex.Communications.FTP;
using Valmebex.Communications.FTP.Storage;
using Xunit;

namespace Xap.Tests.Ftp
{
    public class FtpClientTests
    {
        [Fact]
        public void WrongPasswordFailsTheLoginWithTheServersReply()
        {
            FtpClient client = new FtpClient(FtpTestServer.Settings("wrong"));

            Assert.False(client.Connect(0));
            CommandFailedException failure = Assert.IsType<CommandFailedException>(client.GetLastException());
            // 530 is the FTP reply code for a failed login, and the exception message starts with
            // the server's reply.
            Assert.StartsWith("530", failure.Message);
            client.Close();
        }

        [Fact]
        public void StoredFileIsListedWithItsSizeAndReadsBack()
        {
            string folder = FtpClient.FormatPath(new[] { FtpTestServer.UniqueName("C"), "a", "b" });
            FtpClient client = new FtpClient(FtpTestServer.Settings());
            Assert.True(client.Connect(0));
            try
            {
                // The top folder name is new, so the path cannot exist yet; MakeDirectories must
                // then create all three levels at once.
                Assert.False(client.CheckDirectoryExists(folder));
                Assert.True(client.MakeDirectories(folder));
                Assert.True(client.Store(FtpClient.FormatFilePath("f.TXT", new[] { folder }), "hello"));

                var listing = client.ListDirectory<FtpStorage>(folder);
                FtpStorage file = Assert.Single(listing);
                Assert.Equal(folder + "/f.TXT", file.FullPath);
                Assert.False(file.IsDirectory);
                Assert.Equal(5, file.Size);
                // Dropping the last two characters, "/b", lists the parent folder, where b must
                // show up as a directory.
                Assert.Contains(client.ListDirectory<FtpStorage>(folder.Substring(0, folder.Length - 2)), item => item.IsDirectory && item.Name == "b");

                Assert.True(client.Retrieve(file));
                Assert.Equal("hello", new StreamReader(file.Cache).ReadToEnd());
                Assert.True(client.Delete(file.FullPath));
                // A second delete of the same path fails because the file is already gone.
                Assert.False(client.Delete(file.FullPath));
            }
            finally
            {
                client.Close();
            }
        }
    }
}
