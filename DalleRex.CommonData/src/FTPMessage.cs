/*
 * Defines the message types used for sending. A base holds an untyped destination and content, and
 * an FTP message exposes them as strings along with its other details. A wrapper copies a batch of
 * messages into an array, and a small record pairs an index with a fail reason.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DalleRex.CommonData
{
	public abstract class MessageBase
	{
		protected virtual object Destination { get; set; }

		protected virtual object Content { get; set; }

	}

	public class FTPMessage : MessageBase
	{
		public List<string> Details { get; set; }

		public string SerialNumber { get; private set; }

		public string Source { get; private set; }

        /// <value>A file name with extension</value>
		public new string Destination
		{
			get
			{
				return (string)base.Destination;
			}
            private set
            {
                base.Destination = value;
            }
		}

		public new string Content
		{
			get
			{
				return (string)base.Content;
			}
			private set
			{
				base.Content = value;
			}
		}

		public byte[] ByteContent { get; private set; }

		public string LoggerType { get; private set; }

		public FtpDataType DataType { get; private set; }

		public string AlarmPrefix { get; private set; }

		/// <summary>
		/// Reads ByteContent.Length, so it throws when the seven-argument constructor was given a
		/// null message.
		/// </summary>
		public int Size
		{
			get
			{
				return ByteContent.Length;
			}
		}

		#region constructors

		/// <summary>
		/// Builds a command message from text. The chained call passes null bytes, so nothing is
		/// stored there; this body then stores the string and its UTF-8 bytes, with empty source,
		/// destination and alarm prefix.
		/// </summary>
		public FTPMessage(string serialNumber, string message, string loggertype)
			: this(serialNumber, null, loggertype, FtpDataType.CommandData, "", "", "")
		{
			Content = message;
			ByteContent = Encoding.UTF8.GetBytes(message);
		}

		public FTPMessage(string serialNumber, byte[] message, string loggertype, FtpDataType dataType, string source, string destination, string alarmPrefix)
		{
			// With no bytes given, Content and ByteContent stay null.
			if (message != null)
			{
				Content = Encoding.UTF8.GetString(message);
				ByteContent = message;
			}

			SerialNumber = serialNumber;
			Destination = destination;
			Source = source;
			LoggerType = loggertype;
			DataType = dataType;
			AlarmPrefix = alarmPrefix;
		}

		/// <summary>
		/// as Ftp Data Type
		/// </summary>
		public enum FtpDataType
		{
			LoggedData,
			AlarmData,
			AlarmClearData,
			CommandData,
			Unknown
		}

		#endregion
	}

	public class SendMessagesArgs<TMessageType>
		where TMessageType : MessageBase
	{
		public SendMessagesArgs(IEnumerable<TMessageType> messages)
		{
			// Copies the sequence into an array, so later changes to the source collection do not
			// reach Messages.
			List<TMessageType> list = new List<TMessageType>(messages);
			Messages = list.ToArray();
		}

		public TMessageType[] Messages { get; private set; }
	}

	public class MessageFailDescription
	{
		public MessageFailDescription(int index, MessageFailReason reason)
		{
			Index = index;
			Reason = reason;
		}

		public int Index { get; private set; }

		public MessageFailReason Reason { get; private set; }
	}

}
