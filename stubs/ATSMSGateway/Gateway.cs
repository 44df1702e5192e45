// Stand-in for the AT-SMS gateway server, which commands a GSM modem and cannot be had here. It
// keeps the messages it is given in a file of messages, answers the calls of
// Valmebex.ATSMS.Remote.Client.SMSClient over .NET Remoting (TCP, loopback) and pushes messages
// added while clients are registered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Xml;
using System.Xml.XPath;
using Valmebex.ATSMS.Remote.Client;
using Valmebex.ATSMS.Remote.Commands;
using Valmebex.ATSMS.Remote.SMS;

namespace ATSMSGateway
{
	public class Gateway : MarshalByRefObject, IServerCommands
	{
		private readonly string m_Path;
		private readonly Dictionary<ATSMSMessage.MessageType, List<ATSMSMessage>> m_Queues;
		private readonly Dictionary<string, IClientCommands> m_Clients = new Dictionary<string, IClientCommands>();

		/// <summary>
		/// Starts with the messages of the file at path (none when it does not exist yet).
		/// </summary>
		public Gateway(string path)
		{
			m_Path = path;
			m_Queues = File.Exists(path) ? Read(path) : new Dictionary<ATSMSMessage.MessageType, List<ATSMSMessage>>();
		}

		public int Count
		{
			get { lock (m_Queues) return m_Queues.Values.Sum(q => q.Count); }
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		/// <summary>
		/// Serves clients on 127.0.0.1:port.
		/// </summary>
		public void Listen(int port)
		{
			IDictionary properties = new Hashtable();
			properties["name"] = "ATSMSGateway " + port;
			properties["port"] = port;
			properties["bindTo"] = "127.0.0.1";
			properties["machineName"] = "127.0.0.1";
			BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
			serverProvider.TypeFilterLevel = TypeFilterLevel.Full;
			ChannelServices.RegisterChannel(new TcpChannel(properties, new BinaryClientFormatterSinkProvider(), serverProvider), false);
			RemotingServices.Marshal(this, SMSClient.ServerObjectUri);
		}

		public List<ATSMSMessage> GetMessages(PageInfo pageInfo, string xPath)
		{
			XPathExpression filter = string.IsNullOrEmpty(xPath) ? null : XPathExpression.Compile("boolean(" + xPath + ")");
			List<ATSMSMessage> found;
			lock (m_Queues)
			{
				found = Queue(pageInfo.Type).Where(msg => filter == null || Matches(msg, filter)).ToList();
			}

			Func<ATSMSMessage, object> key;
			switch (pageInfo.Sort)
			{
				case PageInfo.SortBy.PhoneNumber: key = msg => msg.PhoneNumber; break;
				case PageInfo.SortBy.Status: key = msg => msg.Status; break;
				case PageInfo.SortBy.LoggerType: key = msg => msg.LoggerType; break;
				case PageInfo.SortBy.Message: key = msg => msg.Message; break;
				case PageInfo.SortBy.Notes: key = msg => msg.Note; break;
				default: key = msg => msg.DateTime; break;
			}
			IEnumerable<ATSMSMessage> sorted = pageInfo.Descending || pageInfo.Sort == PageInfo.SortBy.DateTimeDescending
				? found.OrderByDescending(key)
				: found.OrderBy(key);

			long skip = ((long)pageInfo.Page - 1) * pageInfo.PageSize;
			return sorted.Skip((int)Math.Min(skip, int.MaxValue)).Take(pageInfo.PageSize).ToList();
		}

		public void Register(string name, IClientCommands client)
		{
			lock (m_Clients) m_Clients[name] = client;
			Console.WriteLine("Client registered: {0}", name);
		}

		public void Unregister(string name)
		{
			lock (m_Clients) m_Clients.Remove(name);
			Console.WriteLine("Client unregistered: {0}", name);
		}

		/// <summary>
		/// Sets the status of the messages of msgs (found by ID) in the queue of type and writes the file.
		/// </summary>
		public void SMSStatusChanged(ATSMSMessage.MessageType type, List<ATSMSMessage> msgs, ATSMSMessage.MessageStatus newStatus)
		{
			lock (m_Queues)
			{
				Queue(type).Where(msgs.Contains).ToList().ForEach(msg => msg.Status = newStatus);
				Write();
			}
		}

		/// <summary>
		/// Keeps the messages in the queue of type, writes the file and pushes them to every
		/// registered client: one message to SMSMessage, several to SMSMessages.
		/// </summary>
		public void Add(ATSMSMessage.MessageType type, IList<ATSMSMessage> msgs)
		{
			int total;
			lock (m_Queues)
			{
				Queue(type).AddRange(msgs);
				total = Queue(type).Count;
				Write();
			}

			KeyValuePair<string, IClientCommands>[] clients;
			lock (m_Clients) clients = m_Clients.ToArray();
			foreach (KeyValuePair<string, IClientCommands> client in clients)
			{
				try
				{
					if (msgs.Count == 1) client.Value.SMSMessage(type, msgs[0]);
					else client.Value.SMSMessages(type, msgs.ToList(), total);
				}
				catch (Exception ex)
				{
					// A client that cannot be reached any more is dropped.
					Console.Error.WriteLine("Client {0} dropped: {1}", client.Key, ex.Message);
					Unregister(client.Key);
				}
			}
		}

		private List<ATSMSMessage> Queue(ATSMSMessage.MessageType type)
		{
			List<ATSMSMessage> queue;
			if (!m_Queues.TryGetValue(type, out queue)) m_Queues[type] = queue = new List<ATSMSMessage>();
			return queue;
		}

		private static bool Matches(ATSMSMessage msg, XPathExpression filter)
		{
			XmlDocument doc = new XmlDocument();
			XmlNode node;
			msg.Save((XmlElement)doc.AppendChild(doc.CreateElement("Queue")), out node);
			return (bool)node.CreateNavigator().Evaluate(filter);
		}

		/// <summary>
		/// A file of messages: &lt;ATSMSGateway&gt; holding one &lt;Queue Type="…"&gt; per queue,
		/// each holding its messages as they save themselves.
		/// </summary>
		public static Dictionary<ATSMSMessage.MessageType, List<ATSMSMessage>> Read(string path)
		{
			Dictionary<ATSMSMessage.MessageType, List<ATSMSMessage>> queues = new Dictionary<ATSMSMessage.MessageType, List<ATSMSMessage>>();
			using (XmlReader reader = XmlReader.Create(path, new XmlReaderSettings { IgnoreWhitespace = true }))
			{
				while (reader.ReadToFollowing("Queue"))
				{
					ATSMSMessage.MessageType type = (ATSMSMessage.MessageType)Enum.Parse(typeof(ATSMSMessage.MessageType), reader.GetAttribute("Type"));
					List<ATSMSMessage> queue = new List<ATSMSMessage>();
					using (XmlReader subtree = reader.ReadSubtree())
					{
						subtree.Read();
						ATSMSMessage msg = new ATSMSMessage();
						while (msg.Load(subtree))
						{
							queue.Add(msg);
							msg = new ATSMSMessage();
						}
					}
					queues[type] = queue;
				}
			}
			return queues;
		}

		private void Write()
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = (XmlElement)doc.AppendChild(doc.CreateElement("ATSMSGateway"));
			foreach (KeyValuePair<ATSMSMessage.MessageType, List<ATSMSMessage>> queue in m_Queues)
			{
				XmlElement element = (XmlElement)root.AppendChild(doc.CreateElement("Queue"));
				element.SetAttribute("Type", queue.Key.ToString());
				XmlNode node;
				queue.Value.ForEach(msg => msg.Save(element, out node));
			}
			doc.Save(m_Path);
		}
	}
}
