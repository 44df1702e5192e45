using System;
using System.Diagnostics;

namespace Valmebex.ATSMS.Remote
{
	/// <summary>
	/// The one place in the process where the remote side reports its errors; they go to the
	/// trace listeners.
	/// </summary>
	public class ServerPortal
	{
		private static readonly ServerPortal m_Instance = new ServerPortal();

		public static ServerPortal Instance
		{
			get { return m_Instance; }
		}

		private ServerPortal()
		{
		}

		public void Error(ServerMessage.SourceType source, Exception ex)
		{
			Trace.TraceError(new ServerMessage(source, ex.ToString()).ToString());
		}
	}
}
