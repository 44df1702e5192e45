using System;

namespace Valmebex.ATSMS.Remote
{
	/// <summary>
	/// A report from one side of the gateway, such as a failed remoting call.
	/// </summary>
	[Serializable]
	public class ServerMessage
	{
		public enum SourceType
		{
			Remoting
		}

		private SourceType m_Source;
		private string m_Text;

		public ServerMessage(SourceType source, string text)
		{
			m_Source = source;
			m_Text = text;
		}

		public override string ToString()
		{
			return string.Format("{0}: {1}", m_Source, m_Text);
		}
	}
}
