using System;
using System.Net;

namespace Valmebex.Communications.FTP
{
	/// <summary>
	/// Where and how to reach one FTP server. ServerName is the address as given, either
	/// "ftp://host:port/" or a bare host name (port 21).
	/// </summary>
	public class FtpClientSettings
	{
		public string ServerName { get; set; }

		public NetworkCredential Credentials { get; set; }

		/// <summary>
		/// Active mode lets the server connect back to ActiveModePort (PORT); otherwise the client
		/// connects to the server (PASV).
		/// </summary>
		public bool UseActiveMode { get; set; }

		public int ActiveModePort { get; set; }

		public FtpClientSettings(string a_strAddress, NetworkCredential a_Credentials)
		{
			ServerName = a_strAddress;
			Credentials = a_Credentials;
		}

		public FtpClientSettings(Uri a_Address, NetworkCredential a_Credentials)
			: this(a_Address.ToString(), a_Credentials)
		{
		}

		public virtual void Copy(FtpClientSettings a_CopyFrom)
		{
			ServerName = a_CopyFrom.ServerName;
			Credentials = new NetworkCredential(a_CopyFrom.Credentials.UserName, a_CopyFrom.Credentials.Password, a_CopyFrom.Credentials.Domain);
			UseActiveMode = a_CopyFrom.UseActiveMode;
			ActiveModePort = a_CopyFrom.ActiveModePort;
		}

		public override bool Equals(object obj)
		{
			FtpClientSettings other = obj as FtpClientSettings;
			return other != null && other.ServerName == ServerName &&
				other.Credentials.UserName == Credentials.UserName && other.Credentials.Password == Credentials.Password &&
				other.UseActiveMode == UseActiveMode && other.ActiveModePort == ActiveModePort;
		}

		public override int GetHashCode()
		{
			return (ServerName + "|" + Credentials.UserName).GetHashCode();
		}
	}
}
