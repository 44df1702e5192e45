using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using Valmebex.Collections;
using Valmebex.Threading;
using Valmebex.Utilities;
using Xunit;

namespace Xap.Tests.ValmebexLibrary
{
    /// <summary>
    /// The helpers the program rests on: log history, shared data, list mirroring, coroutines.
    /// </summary>
    public class UtilitiesTests
    {
        [Fact]
        public void LogKeepsHistoryAndPostsEachEntry()
        {
            var posted = new List<string>();
            EventHandler<MessageOutputEventArgs> handler = (s, e) => posted.Add(e.Message);
            Log.OutputProvider.MessagePosted += handler;
            try
            {
                Log.Message("T1", "first");
                Log.Error("T1", "second", new InvalidOperationException("boom"));
            }
            finally
            {
                Log.OutputProvider.MessagePosted -= handler;
            }

            // Other tests may log at the same time, so look for the two entries, oldest first.
            Assert.True(Log.OutputProvider.CanProvideHistory);
            var history = Log.OutputProvider.GetLogHistory(200).ToList();
            var first = history.FindLastIndex(h => h.Contains("T1: first"));
            var second = history.FindLastIndex(h => h.Contains("T1: second") && h.Contains("boom"));
            Assert.True(first >= 0 && second > first);
            Assert.Single(Log.OutputProvider.GetLogHistory(1));
            Assert.Contains(posted, p => p.Contains("T1: first"));
        }

        [Fact]
        public void ByteArrayToFileMakesTheFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "xapvalm" + Guid.NewGuid().ToString("N"));
            var file = Path.Combine(dir, "sub", "blank.db");
            try
            {
                Assert.True(DataLocation.ByteArrayToFile(file, new byte[] { 1, 2, 3 }));
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(file));
                Assert.False(DataLocation.ByteArrayToFile(Path.Combine(file, "under-a-file"), new byte[1]));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void HandleCollectionChangedMirrorsEveryChange()
        {
            var source = new List<string> { "a", "b" };
            var mirror = new List<string>(source);

            // Several items added at once land in order at the given index.
            var added = new List<string> { "x", "y" };
            source.InsertRange(1, added);
            mirror.HandleCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added, 1));
            Assert.Equal(source, mirror);

            var observable = new ObservableCollection<string>(source);
            observable.CollectionChanged += (s, e) => mirror.HandleCollectionChanged(e);
            observable.Move(3, 0);
            observable.RemoveAt(1);
            observable[0] = "z";
            Assert.Equal(observable, mirror);
        }

        [Fact]
        public void CoroutineRunsStepsInOrder()
        {
            var order = new List<int>();
            var done = new ManualResetEvent(false);
            Coroutine.Start(Steps(order, done), null);
            Assert.True(done.WaitOne(10000));
            Assert.Equal(new[] { 1, 2, 3 }, order);
        }

        private static IEnumerator<ISubroutine> Steps(List<int> order, ManualResetEvent done)
        {
            yield return Coroutine.Get(() => { Thread.Sleep(50); order.Add(1); });
            yield return Coroutine.Get(() => order.Add(2));
            yield return Coroutine.Get(() => { order.Add(3); done.Set(); });
        }
    }

    /// <summary>
    /// The settings file (Config.xml in the shared data folder), shared with other tests.
    /// </summary>
    [Collection("ConfigFile")]
    public class ConfigFileTests
    {
        [Fact]
        public void ConfigFileKeepsValuesAcrossInstances()
        {
            // Values of this run, so what an earlier run left in the file cannot pass for them.
            var total = Environment.TickCount & 0xFFFF;
            var section = "XapTests/Network1";
            var config = new ConfigFile();
            Assert.Equal(7, config.GetInteger(section, "NeverSet", 7));
            config.SetString(section, "Total", total.ToString());
            config.SetBoolean(section, "Enabled", total % 2 == 0);
            config.SetTime(section, "Interval", TimeSpan.FromMinutes(total));

            var again = new ConfigFile();
            Assert.Equal(total, again.GetInteger(section, "Total", -1));
            Assert.Equal(total % 2 == 0, again.GetBoolean(section, "Enabled", total % 2 != 0));
            Assert.Equal(TimeSpan.FromMinutes(total), again.GetTime(section, "Interval", TimeSpan.Zero));
            Assert.Equal("x", again.GetString(section, "Missing", "x"));
            Assert.Null(again.GetXMLChildNodes(section + "/None"));
        }

        [Fact]
        public void ConfigFileStoresElementsOfASection()
        {
            var section = "XapTestsServers";
            var secret = "s3cret" + Guid.NewGuid().ToString("N");
            var config = new ConfigFile();
            var servers = config.CreateElement(section);
            servers.RemoveAll();
            var server = servers.OwnerDocument.CreateElement("Server");
            server.SetAttribute("Password", ConfigFile.Encrypt(secret));
            servers.AppendChild(server);
            config.SetXMLElement(servers);

            var nodes = new ConfigFile().GetXMLChildNodes(section);
            Assert.Equal(1, nodes.Count);
            var stored = nodes[0].Attributes.GetNamedItem("Password").Value;
            Assert.NotEqual(secret, stored);
            Assert.Equal(secret, ConfigFile.Decrypt(stored));
        }
    }
}
