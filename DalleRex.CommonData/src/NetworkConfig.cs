/*
 * Loads named phone networks from the config file when constructed and offers lookups by name or
 * number. Load reads a total under the Network section, then for i from 1 to that total reads Name
 * and Number from section Network/Network{i} into a fixed array. The nested enumerator walks that
 * same array, so foreach, FindByName and FindByNumber all see networks in load order.
 */
using Valmebex.Utilities;
using System.Collections;

namespace DalleRex.CommonData
{
	public class NetworkConfig : IEnumerable
	{
		const string m_Network = "Network";
		Network[] m_Networks;
		public NetworkConfig()
		{
			Load();
		}
		private void Load()
		{
			ConfigFile cofFile = new ConfigFile();
			int nTotal = cofFile.GetInteger(m_Network, "Total", 0);

			// When no total is stored, default network entries are written to the config file
			// first, and the loop below then reads them back from it.
			if (nTotal == 0)
			{
				cofFile.SetString(m_Network, "Total", "4");
				cofFile.SetString("Network/Network1", "Name", "02");
				cofFile.SetString("Network/Network1", "Number", "00447700900001");
				cofFile.SetString("Network/Network2", "Name", "Orange");
				cofFile.SetString("Network/Network2", "Number", "00447700900002");
				cofFile.SetString("Network/Network3", "Name", "Vodafone");
				cofFile.SetString("Network/Network3", "Number", "00447700900003");
				cofFile.SetString("Network/Network4", "Name", "T-Mobile");
				cofFile.SetString("Network/Network4", "Number", "00447700900001");
				nTotal = 3;
			}
			m_Networks = new Network[nTotal];
			for (int i = 1; i <= nTotal; i++)
			{
				string strKey = "Network/Network" + i.ToString();
				string name = cofFile.GetString(strKey, "Name", "");
				string number = cofFile.GetString(strKey, "Number", "");
				m_Networks[i - 1] = new Network(name, number);
			}
		}
		/// <summary>
		/// Returns every network whose number matches exactly, in load order, or an empty array
		/// when none match.
		/// </summary>
		public Network[] FindByNumber(string number)
		{
			ArrayList list = new ArrayList();
			foreach (Network item in this)
			{
				if (item.PhoneNumber == number)
				{
					list.Add(item);
				}
			}

			Network[] ret = new Network[list.Count];
			for (int i = 0; i < list.Count; i++)
			{
				ret[i] = list[i] as Network;
			}

			return ret;
		}
		public Network[] GetNetworks()
		{
			return m_Networks;
		}

		/// <summary>
		/// Returns the first network with exactly that name, or null if none has it.
		/// </summary>
		public Network FindByName(string name)
		{
			foreach (Network item in this)
			{
				if (item.Name == name)
				{
					return item;
				}
			}
			return null;
		}

		public class Network
		{
			string m_Name;
			string m_Number;
			public Network(string name, string number)
			{
				m_Name = name;
				m_Number = number;
			}

			public string Name
			{
				get
				{
					return m_Name;
				}
			}

			public string PhoneNumber
			{
				get
				{
					return m_Number;
				}
			}

			public override string ToString()
			{
				return string.Format("{0}({1})", m_Name, m_Number);
			}

			public string Text
			{
				get
				{
					return ToString();
				}
			}
		}

		/// <summary>
		/// Starts before the first element, so Current is valid only after MoveNext has returned
		/// true.
		/// </summary>
		public class NetEnumerator : IEnumerator
		{
			int nIndex;
			private NetworkConfig collection;
			public NetEnumerator(NetworkConfig coll)
			{
				collection = coll;
				nIndex = -1;
			}

			public void Reset()
			{
				nIndex = -1;
			}

			public bool MoveNext()
			{
				nIndex++;
				return (nIndex < collection.m_Networks.GetLength(0));
			}

			public object Current
			{
				get
				{
					return (collection.m_Networks[nIndex]); // Read-only. 
				}
			}
		}

		public NetEnumerator GetEnumerator()
		{
			// Return netEnumerator, which inherits IEnumerator. 
			return new NetEnumerator(this);
		}

		System.Collections.IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
