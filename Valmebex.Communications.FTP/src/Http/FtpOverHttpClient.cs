using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Valmebex.Communications.FTP.Http
{
	/// <summary>
	/// An FtpClient that, when the settings say UseHttp, reaches the FTP server through the HTTP
	/// gateway at HttpUri: each connection (control and passive data) is an HTTP CONNECT tunnel.
	/// Without UseHttp it is a plain FtpClient.
	/// </summary>
	public class FtpOverHttpClient : FtpClient
	{
		private HttpFtpClientSettings m_HttpSettings;

		public FtpOverHttpClient(HttpFtpClientSettings a_Settings)
			: base(a_Settings)
		{
			m_HttpSettings = a_Settings;
		}

		protected override Socket OpenConnection(string a_strHost, int a_nPort)
		{
			if (!m_HttpSettings.UseHttp)
				return base.OpenConnection(a_strHost, a_nPort);

			Socket socket = base.OpenConnection(m_HttpSettings.HttpUri.Host, m_HttpSettings.HttpUri.Port);
			string target = string.Format("{0}:{1}", a_strHost, a_nPort);
			socket.Send(Encoding.ASCII.GetBytes(string.Format("CONNECT {0} HTTP/1.1\r\nHost: {0}\r\n\r\n", target)));
			// The answer's head is read a byte at a time so nothing of the tunnelled data is taken.
			StringBuilder head = new StringBuilder();
			byte[] one = new byte[1];
			while (!head.ToString().EndsWith("\r\n\r\n"))
			{
				if (socket.Receive(one) == 0)
					throw new IOException("HTTP gateway closed the connection");
				head.Append((char)one[0]);
			}
			string status = head.ToString().Split(' ')[1];
			if (status != "200")
			{
				socket.Close();
				throw new IOException(string.Format("HTTP gateway {0}: {1}", m_HttpSettings.HttpUri, head.ToString().Split('\r')[0]));
			}
			return socket;
		}
	}
}
