using System;
using System.Net;

namespace Valmebex.Communications.FTP.Http
{
	/// <summary>
	/// FTP server settings plus an HTTP gateway: with UseHttp the connections to the FTP server are
	/// tunnelled through the HTTP server at HttpUri (HTTP CONNECT). HttpUri may be null when
	/// UseHttp is false.
	/// </summary>
	public class HttpFtpClientSettings : FtpClientSettings
	{
		public Uri HttpUri { get; set; }

		public bool UseHttp { get; set; }

		public HttpFtpClientSettings(string a_strFtpAddress, Uri a_HttpAddress, NetworkCredential a_Credentials)
			: base(a_strFtpAddress, a_Credentials)
		{
			HttpUri = a_HttpAddress;
		}

		public HttpFtpClientSettings(Uri a_FtpAddress, Uri a_HttpAddress, NetworkCredential a_Credentials)
			: base(a_FtpAddress, a_Credentials)
		{
			HttpUri = a_HttpAddress;
		}
	}
}
