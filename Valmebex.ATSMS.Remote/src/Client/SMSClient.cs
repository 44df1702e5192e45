using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using Valmebex.ATSMS.Remote.Commands;
using Valmebex.ATSMS.Remote.SMS;

namespace Valmebex.ATSMS.Remote.Client
{
	public delegate void SMSMessagesHandler(ATSMSMessage.MessageType type, List<ATSMSMessage> msgs, int intTotalMessages);

	/// <summary>
	/// Client of the AT-SMS gateway server at host:port over .NET Remoting (TCP). Pages of messages
	/// are asked for with GetMessagesSync and their status set with SMSStatusChanged; after
	/// CreateRemoteObjects the server pushes each new message to SMSMessage (several at once to
	/// SMSMessages) until ReleaseRemoteObjects.
	/// </summary>
	public class SMSClient
	{
		/// <summary>
		/// The URI under which the server publishes its IServerCommands object.
		/// </summary>
		public const string ServerObjectUri = "ATSMSServer";

		private readonly string m_Host;
		private readonly int m_Port;
		private readonly string m_Name;
		private readonly object m_Lock = new object();
		private TcpChannel m_Channel;
		private IServerCommands m_Server;
		private Sink m_Sink;

		public event SMSMessageHandler SMSMessage;
		public event SMSMessagesHandler SMSMessages;

		public SMSClient(string host, int port, string name)
		{
			m_Host = host;
			m_Port = port;
			m_Name = name;
		}

		/// <summary>
		/// Registers this client with the server so that it receives pushed messages.
		/// </summary>
		public void CreateRemoteObjects()
		{
			lock (m_Lock)
			{
				if (m_Sink != null) return;
				Sink sink = new Sink(this);
				GetServer().Register(m_Name, sink);
				m_Sink = sink;
			}
		}

		/// <summary>
		/// Unregisters from the server and closes the channel; the next call opens them again.
		/// </summary>
		public void ReleaseRemoteObjects()
		{
			lock (m_Lock)
			{
				try
				{
					if (m_Sink != null) m_Server.Unregister(m_Name);
				}
				finally
				{
					if (m_Sink != null) RemotingServices.Disconnect(m_Sink);
					m_Sink = null;
					m_Server = null;
					if (m_Channel != null) ChannelServices.UnregisterChannel(m_Channel);
					m_Channel = null;
				}
			}
		}

		/// <summary>
		/// One page of messages whose XML matches xPath, or null when the server cannot be reached.
		/// </summary>
		public List<ATSMSMessage> GetMessagesSync(PageInfo pageInfo, string xPath)
		{
			try
			{
				IServerCommands server;
				lock (m_Lock)
				{
					server = GetServer();
				}
				return server.GetMessages(pageInfo, xPath);
			}
			catch (Exception ex)
			{
				ServerPortal.Instance.Error(ServerMessage.SourceType.Remoting, ex);
				return null;
			}
		}

		/// <summary>
		/// Sets the status of msgs in the server's queue of type to newStatus; when the server cannot
		/// be reached the error is reported, not thrown.
		/// </summary>
		public void SMSStatusChanged(ATSMSMessage.MessageType type, List<ATSMSMessage> msgs, ATSMSMessage.MessageStatus newStatus)
		{
			try
			{
				IServerCommands server;
				lock (m_Lock)
				{
					server = GetServer();
				}
				server.SMSStatusChanged(type, msgs, newStatus);
			}
			catch (Exception ex)
			{
				ServerPortal.Instance.Error(ServerMessage.SourceType.Remoting, ex);
			}
		}

		private IServerCommands GetServer()
		{
			if (m_Channel == null)
			{
				// The channel also listens (on a free port) for the server's pushes; with a server
				// on this machine it listens on loopback only.
				IDictionary properties = new Hashtable();
				properties["name"] = "ATSMS client " + m_Name;
				properties["port"] = 0;
				if (Array.TrueForAll(Dns.GetHostAddresses(m_Host), IPAddress.IsLoopback))
				{
					properties["bindTo"] = "127.0.0.1";
					properties["machineName"] = "127.0.0.1";
				}
				BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
				serverProvider.TypeFilterLevel = TypeFilterLevel.Full;
				m_Channel = new TcpChannel(properties, new BinaryClientFormatterSinkProvider(), serverProvider);
				ChannelServices.RegisterChannel(m_Channel, false);
			}
			if (m_Server == null)
			{
				m_Server = (IServerCommands)Activator.GetObject(typeof(IServerCommands),
					string.Format("tcp://{0}:{1}/{2}", m_Host, m_Port, ServerObjectUri));
			}
			return m_Server;
		}

		/// <summary>
		/// The object the server calls back; it raises the client's events.
		/// </summary>
		private class Sink : MarshalByRefObject, IClientCommands
		{
			private readonly SMSClient m_Owner;

			public Sink(SMSClient owner)
			{
				m_Owner = owner;
			}

			public override object InitializeLifetimeService()
			{
				// Lives until ReleaseRemoteObjects disconnects it.
				return null;
			}

			public void SMSMessage(ATSMSMessage.MessageType type, ATSMSMessage msg)
			{
				SMSMessageHandler handler = m_Owner.SMSMessage;
				try
				{
					if (handler != null) handler(type, msg);
				}
				catch (Exception ex)
				{
					ServerPortal.Instance.Error(ServerMessage.SourceType.Remoting, ex);
				}
			}

			public void SMSMessages(ATSMSMessage.MessageType type, List<ATSMSMessage> msgs, int total)
			{
				SMSMessagesHandler handler = m_Owner.SMSMessages;
				try
				{
					if (handler != null) handler(type, msgs, total);
				}
				catch (Exception ex)
				{
					ServerPortal.Instance.Error(ServerMessage.SourceType.Remoting, ex);
				}
			}
		}
	}
}
