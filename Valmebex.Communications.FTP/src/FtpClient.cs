using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Valmebex.Communications.FTP.Commands;
using Valmebex.Communications.FTP.Storage;

namespace Valmebex.Communications.FTP
{
	/// <summary>
	/// An FTP client on one control connection, speaking through the command classes. Every
	/// operation returns false on failure and keeps the reason for GetLastException. Operations
	/// are serialized, so one client can be shared between threads.
	/// </summary>
	public class FtpClient
	{
		#region Types

		public enum MessageState { Info, Sent, Received, Error }

		public delegate void MessageLogHandler(FtpClientSettings settings, MessageState state, DateTime dt, string message);

		#endregion Types

		/// <summary>
		/// Every command sent and reply received (passwords masked).
		/// </summary>
		public event MessageLogHandler MessageLog;

		#region Members

		private const int IoTimeout = 30000;
		private static readonly Encoding ControlEncoding = new UTF8Encoding(false);
		private readonly object m_Lock = new object();
		private FtpClientSettings m_Settings;
		private Socket m_Socket;
		private Stream m_Control;
		private StreamReader m_Reader;
		private Exception m_LastException;
		private bool? m_SupportsMLSD;

		#endregion Members

		public FtpClient(FtpClientSettings a_Settings)
		{
			m_Settings = a_Settings;
		}

		internal FtpClientSettings Settings
		{
			get { return m_Settings; }
		}

		#region Public Methods

		/// <summary>
		/// Opens the control connection and logs in, trying again up to a_nRetries more times.
		/// </summary>
		public bool Connect(int a_nRetries)
		{
			lock (m_Lock)
			{
				for (int attempt = 0; attempt <= a_nRetries; attempt++)
				{
					Disconnect();
					try
					{
						Uri address = ServerUri;
						m_Socket = OpenConnection(address.Host, address.Port);
						m_Control = new NetworkStream(m_Socket, true);
						m_Reader = new StreamReader(m_Control, ControlEncoding);
						FtpReply welcome = ReadReply();
						if (welcome.Code != FtpCodes.ServiceReady)
							throw new CommandFailedException(welcome);
						USER user = new USER(m_Settings.Credentials.UserName);
						if (Execute(user) && (!user.IsPasswordRequired || Execute(new PASS(m_Settings.Credentials.Password))) &&
							Execute(new TYPE(TYPE.TransferProtocol.I)))
						{
							Log(MessageState.Info, string.Format("{0} {1}", Language.srConnectedToServer, m_Settings.ServerName));
							return true;
						}
					}
					catch (Exception ex)
					{
						Fail(ex);
					}
				}
				Disconnect();
				return false;
			}
		}

		/// <summary>
		/// Says QUIT and closes the connection; does nothing when not connected.
		/// </summary>
		public void Close()
		{
			lock (m_Lock)
			{
				if (m_Control != null)
				{
					try
					{
						Execute(new QUIT());
					}
					catch (Exception ex)
					{
						Fail(ex);
					}
				}
				Disconnect();
			}
		}

		public Exception GetLastException()
		{
			return m_LastException;
		}

		public bool CheckDirectoryExists(string a_strPath)
		{
			return Run(() => Execute(new CWD(a_strPath)));
		}

		/// <summary>
		/// Creates each missing folder of the path in turn, e.g. "/T1", "/T1/123", "/T1/123/Inbox".
		/// </summary>
		public bool MakeDirectories(string a_strPath)
		{
			return Run(() =>
			{
				string path = "";
				foreach (string folder in a_strPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
				{
					path += "/" + folder;
					if (!Execute(new CWD(path)) && !Execute(new MKD(path)))
						return false;
				}
				return true;
			});
		}

		/// <summary>
		/// Writes the text (UTF-8) as the file a_strPath.
		/// </summary>
		public bool Store(string a_strPath, string a_strContent)
		{
			return Run(() => Transfer(new STOR(a_strPath), new MemoryStream(ControlEncoding.GetBytes(a_strContent))));
		}

		/// <summary>
		/// The files and folders in a_strPath (MLSD where the server offers it, else LIST), or null
		/// when the listing fails.
		/// </summary>
		public List<TStorageType> ListDirectory<TStorageType>(string a_strPath) where TStorageType : FtpStorage
		{
			List<TStorageType> list = null;
			Run(() =>
			{
				if (m_SupportsMLSD == null)
				{
					FEAT feat = new FEAT();
					m_SupportsMLSD = Execute(feat) && feat.Features.Exists(f => f.Trim().StartsWith("MLST", StringComparison.OrdinalIgnoreCase));
				}
				MemoryStream data = new MemoryStream();
				if (m_SupportsMLSD.Value)
				{
					if (!Transfer(new MLSD(a_strPath), data))
						return false;
					list = new List<TStorageType>(MLSD.ParseDataResponse<TStorageType>(a_strPath, ControlEncoding.GetString(data.ToArray()), m_Settings));
					return true;
				}
				if (!Transfer(new LIST(a_strPath), data))
					return false;
				list = new List<TStorageType>();
				foreach (string line in ControlEncoding.GetString(data.ToArray()).Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
				{
					TStorageType item = (TStorageType)Activator.CreateInstance(typeof(TStorageType), m_Settings);
					if (item.Parse(line, a_strPath, FtpStorage.ParseType.Unix))
						list.Add(item);
				}
				return true;
			});
			return list;
		}

		/// <summary>
		/// Reads the file into its Cache (positioned at the start).
		/// </summary>
		public bool Retrieve(FtpStorage a_File)
		{
			return Run(() =>
			{
				MemoryStream cache = new MemoryStream();
				if (!Transfer(new RETR(a_File.FullPath), cache))
					return false;
				cache.Position = 0;
				a_File.Cache = cache;
				return true;
			});
		}

		public bool Delete(string a_strPath)
		{
			return Run(() => Execute(new DELE(a_strPath)));
		}

		/// <summary>
		/// Joins folder names into an absolute path: { "T1", "123", "Inbox" } gives "/T1/123/Inbox".
		/// </summary>
		public static string FormatPath(string[] a_strFolders)
		{
			StringBuilder path = new StringBuilder();
			foreach (string folder in a_strFolders)
			{
				foreach (string part in folder.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
					path.Append("/").Append(part);
			}
			return path.Length == 0 ? "/" : path.ToString();
		}

		public static string FormatFilePath(string a_strFileName, string[] a_strFolders)
		{
			return FormatPath(a_strFolders).TrimEnd('/') + "/" + a_strFileName;
		}

		#endregion Public Methods

		#region Protected and Private Methods

		/// <summary>
		/// Opens a TCP connection to the FTP server (control or passive data connection).
		/// </summary>
		protected virtual Socket OpenConnection(string a_strHost, int a_nPort)
		{
			TcpClient tcp = new TcpClient();
			tcp.ReceiveTimeout = tcp.SendTimeout = IoTimeout;
			tcp.Connect(a_strHost, a_nPort);
			return tcp.Client;
		}

		private Uri ServerUri
		{
			get
			{
				string address = m_Settings.ServerName;
				return new Uri(address.Contains("://") ? address : "ftp://" + address);
			}
		}

		private bool Run(Func<bool> a_Operation)
		{
			lock (m_Lock)
			{
				try
				{
					if (m_Control == null)
						throw new InvalidOperationException("Not connected");
					return a_Operation();
				}
				catch (Exception ex)
				{
					Fail(ex);
					return false;
				}
			}
		}

		private void Disconnect()
		{
			if (m_Control != null)
				m_Control.Close();
			m_Control = null;
			m_Socket = null;
			m_Reader = null;
			m_SupportsMLSD = null;
		}

		private void Fail(Exception ex)
		{
			m_LastException = ex;
			Log(MessageState.Error, ex.Message);
		}

		private void Log(MessageState a_State, string a_strMessage)
		{
			MessageLogHandler handler = MessageLog;
			if (handler != null)
				handler(m_Settings, a_State, DateTime.Now, a_strMessage);
		}

		/// <summary>
		/// Sends the command, reads the reply and lets the command judge it.
		/// </summary>
		private bool Execute(FtpCommand a_Command)
		{
			Send(a_Command);
			return Judge(a_Command, ReadReply());
		}

		private bool Judge(FtpCommand a_Command, FtpReply a_Reply)
		{
			// PASV accepts its code but keeps the error when the address in the reply is unreadable.
			if (a_Command.Parse(a_Reply) && a_Command.GetLastException() == null)
				return true;
			Fail(a_Command.GetLastException());
			return false;
		}

		private void Send(FtpCommand a_Command)
		{
			string line = a_Command.ToString();
			Log(MessageState.Sent, a_Command is PASS ? "PASS ****" : line);
			byte[] bytes = ControlEncoding.GetBytes(line + "\r\n");
			m_Control.Write(bytes, 0, bytes.Length);
			m_Control.Flush();
		}

		/// <summary>
		/// Reads one reply; a multi-line reply ("211-...") runs to the line that starts with the
		/// same code and a space.
		/// </summary>
		private FtpReply ReadReply()
		{
			string line = m_Reader.ReadLine();
			if (line == null || line.Length < 3)
				throw new IOException("Connection closed by server");
			string code = line.Substring(0, 3);
			StringBuilder message = new StringBuilder(line.Length > 4 ? line.Substring(4) : "");
			if (line.Length > 3 && line[3] == '-')
			{
				do
				{
					line = m_Reader.ReadLine();
					if (line == null)
						throw new IOException("Connection closed by server");
					message.Append("\r\n").Append(line);
				} while (!(line.Length > 3 && line.StartsWith(code) && line[3] == ' '));
			}
			Log(MessageState.Received, code + " " + message);
			return new FtpReply((FtpCodes)int.Parse(code), message.ToString());
		}

		/// <summary>
		/// Runs a data command: opens the data connection (PASV, or PORT in active mode), sends the
		/// command, copies the data from/to a_Data and reads the closing reply.
		/// </summary>
		private bool Transfer(FtpDataCommand a_Command, Stream a_Data)
		{
			TcpListener listener = null;
			Stream data = null;
			try
			{
				if (m_Settings.UseActiveMode)
				{
					// The server connects back to the address this end of the control connection has.
					IPAddress local = ((IPEndPoint)m_Socket.LocalEndPoint).Address;
					listener = new TcpListener(local, m_Settings.ActiveModePort);
					listener.Start();
					if (!Execute(new PORT(new IPEndPoint(local, ((IPEndPoint)listener.LocalEndpoint).Port))))
						return false;
				}
				else
				{
					PASV pasv = new PASV();
					if (!Execute(pasv))
						return false;
					data = new NetworkStream(OpenConnection(pasv.DataConnection.Address.ToString(), pasv.DataConnection.Port), true);
				}
				if (!Execute(a_Command))
					return false;
				if (listener != null)
				{
					if (!listener.Server.Poll(IoTimeout * 1000, SelectMode.SelectRead))
						throw new TimeoutException("No data connection from the server");
					TcpClient accepted = listener.AcceptTcpClient();
					accepted.ReceiveTimeout = accepted.SendTimeout = IoTimeout;
					data = accepted.GetStream();
				}
				if (a_Command.DataDirection == FtpDataType.Write)
					a_Data.CopyTo(data);
				else
					data.CopyTo(a_Data);
				data.Close();
				data = null;
				FtpReply done = ReadReply();
				if (done.Code == FtpCodes.ClosingDataConnection || done.Code == FtpCodes.RequestedFileActionOK)
					return true;
				Fail(new CommandFailedException(done));
				return false;
			}
			finally
			{
				if (data != null)
					data.Close();
				if (listener != null)
					listener.Stop();
			}
		}

		#endregion Protected and Private Methods
	}
}
