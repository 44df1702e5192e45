/*
 * Writes network name and number pairs into the shared config file with ConfigFile, then reads
 * them through a new NetworkConfig.
 */
using System.Linq;
using DalleRex.CommonData;
using Valmebex.Utilities;
using Xunit;

namespace Xap.Tests.CommonData
{
    /// <summary>
    /// NetworkConfig reads the shared Config.xml, so these run in the one collection that owns it.
    /// </summary>
    [Collection("ConfigFile")]
    public class NetworkConfigTests
    {
        /// <summary>
        /// Arguments come in name, number pairs that are stored as sections Network/Network1 to
        /// Network/NetworkN, with Total set to N. An odd last argument is ignored by the integer
        /// division.
        /// </summary>
        static void WriteNetworks(params string[] nameNumber)
        {
            ConfigFile config = new ConfigFile();
            config.SetString("Network", "Total", (nameNumber.Length / 2).ToString());
            for (int i = 0; i < nameNumber.Length / 2; i++)
            {
                config.SetString("Network/Network" + (i + 1), "Name", nameNumber[2 * i]);
                config.SetString("Network/Network" + (i + 1), "Number", nameNumber[2 * i + 1]);
            }
        }

        [Fact]
        public void FindsNetworksByNameAndByNumber()
        {
            WriteNetworks("Alpha", "0100", "Beta", "0200", "Gamma", "0100");
            NetworkConfig networks = new NetworkConfig();

            Assert.Equal("0200", networks.FindByName("Beta").PhoneNumber);
            // Both networks with number 0100 are found, in the order they were written.
            Assert.Equal(new[] { "Alpha", "Gamma" }, networks.FindByNumber("0100").Select(n => n.Name));
            Assert.Equal("Alpha(0100)", networks.GetNetworks()[0].Text);
            Assert.Equal(3, networks.Cast<NetworkConfig.Network>().Count());
        }

        [Fact]
        public void UnknownNameOrNumberFindsNothing()
        {
            WriteNetworks("Alpha", "0100");
            NetworkConfig networks = new NetworkConfig();

            // Name lookup is case-sensitive: "alpha" misses "Alpha". A missed name gives null,
            // while a missed number gives an empty result.
            Assert.Null(networks.FindByName("alpha"));
            Assert.Empty(networks.FindByNumber("0999"));
        }

        [Fact]
        public void FirstRunWritesTheDefaultNetworks()
        {
            // A total of 0 makes the first NetworkConfig write its default networks, three of
            // them. A second instance reads them back, and two of them share a number.
            new ConfigFile().SetString("Network", "Total", "0");

            NetworkConfig first = new NetworkConfig();
            Assert.Equal("00447700900002", first.FindByName("Orange").PhoneNumber);
            Assert.Equal(3, first.GetNetworks().Length);

            NetworkConfig next = new NetworkConfig();
            Assert.Equal(2, next.FindByNumber("00447700900001").Length);
        }
    }
}
