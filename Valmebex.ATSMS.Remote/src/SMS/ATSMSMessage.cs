using System;
using System.Globalization;
using System.Xml;

namespace Valmebex.ATSMS.Remote.SMS
{
	/// <summary>
	/// One text message held by the gateway. Two messages are the same message when their IDs
	/// match, so a queue can find, replace or remove an item by a copy that came over the wire.
	/// </summary>
	[Serializable]
	public class ATSMSMessage : IPersistXML
	{
		public enum MessageType
		{
			Unknown,
			Inbox,
			Send,
			// The queue of received messages; the queue control's status menu names it so.
			Received = Inbox
		}

		public enum MessageStatus
		{
			Send,
			Sending,
			Sent,
			Failed,
			Received,
			Processing,
			Processed,
			Error,
			Delete
		}

		private string m_ID = Guid.NewGuid().ToString("N");
		private MessageStatus m_Status = MessageStatus.Received;
		private string m_Note = string.Empty;
		private string m_PhoneNumber = string.Empty;
		private DateTime m_DateTime = DateTime.Now;
		private string m_Message = string.Empty;
		private string m_LoggerType = string.Empty;

		public ATSMSMessage()
		{
		}

		public ATSMSMessage(string phoneNumber, string message, string loggerType)
		{
			m_PhoneNumber = phoneNumber;
			m_Message = message;
			m_LoggerType = loggerType;
		}

		public string ID { get { return m_ID; } }

		public MessageStatus Status
		{
			get { return m_Status; }
			set { m_Status = value; }
		}

		public string Note
		{
			get { return m_Note; }
			set { m_Note = value; }
		}

		public string PhoneNumber { get { return m_PhoneNumber; } }

		public DateTime DateTime
		{
			get { return m_DateTime; }
			set { m_DateTime = value; }
		}

		public string Message { get { return m_Message; } }

		public string StatusMessage { get { return m_Status.ToString(); } }

		public string LoggerType { get { return m_LoggerType; } }

		/// <summary>
		/// A binary message travels as 280 hex characters; they are turned back into its 140 bytes.
		/// </summary>
		public byte[] GetBinaryMessage()
		{
			byte[] bytes = new byte[140];
			for (int i = 0; i < bytes.Length; i++)
			{
				bytes[i] = Convert.ToByte(m_Message.Substring(i * 2, 2), 16);
			}
			return bytes;
		}

		public override bool Equals(object obj)
		{
			ATSMSMessage other = obj as ATSMSMessage;
			return other != null && other.m_ID == m_ID;
		}

		public override int GetHashCode()
		{
			return m_ID.GetHashCode();
		}

		#region IPersistXML

		public string XMLElementTag()
		{
			return "SMS";
		}

		public bool Save(XmlElement xmlElementParent, out XmlNode newnode)
		{
			XmlDocument doc = xmlElementParent.OwnerDocument;
			XmlElement element = doc.CreateElement(XMLElementTag());
			Append(element, "ID", m_ID);
			Append(element, "Status", m_Status.ToString());
			Append(element, "PhoneNumber", m_PhoneNumber);
			Append(element, "DateTime", m_DateTime.ToString("s", CultureInfo.InvariantCulture));
			Append(element, "LoggerType", m_LoggerType);
			Append(element, "Message", m_Message);
			Append(element, "Note", m_Note);
			newnode = xmlElementParent.AppendChild(element);
			return true;
		}

		/// <summary>
		/// Reads the next message element from the reader and leaves the reader after it.
		/// </summary>
		public bool Load(XmlReader xmlReader)
		{
			if (xmlReader.NodeType != XmlNodeType.Element || xmlReader.Name != XMLElementTag())
			{
				if (!xmlReader.ReadToFollowing(XMLElementTag())) return false;
			}
			XmlElement element = (XmlElement)new XmlDocument().ReadNode(xmlReader);
			m_ID = Read(element, "ID", m_ID);
			m_Status = (MessageStatus)Enum.Parse(typeof(MessageStatus), Read(element, "Status", m_Status.ToString()));
			m_PhoneNumber = Read(element, "PhoneNumber", m_PhoneNumber);
			m_DateTime = DateTime.Parse(Read(element, "DateTime", m_DateTime.ToString("s", CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
			m_LoggerType = Read(element, "LoggerType", m_LoggerType);
			m_Message = Read(element, "Message", m_Message);
			m_Note = Read(element, "Note", m_Note);
			return true;
		}

		private static void Append(XmlElement parent, string name, string value)
		{
			parent.AppendChild(parent.OwnerDocument.CreateElement(name)).InnerText = value;
		}

		private static string Read(XmlElement parent, string name, string defaultValue)
		{
			XmlElement child = parent[name];
			return child != null ? child.InnerText : defaultValue;
		}

		#endregion
	}
}
