using System.Xml;

namespace DalleRex.CommonData
{
	/// <summary>
	/// Common logger configuration. Each logger family names its own section
	/// (GetCustomSectionName) and writes and reads that section's attributes.
	/// </summary>
	public abstract class LoggerConfig
	{
		public string SiteName = "";

		public abstract string GetCustomSectionName();

		protected abstract void SaveXMLLoggerConfigSection(XmlElement objXMLElement);

		protected abstract void LoadXMLLoggerConfigSection(XmlElement objXMLElement);

		public static string GetXMLAttributeString(XmlElement objXMLElement, string strName, string strDefault)
		{
			return objXMLElement.HasAttribute(strName) ? objXMLElement.GetAttribute(strName) : strDefault;
		}
	}

	/// <summary>
	/// One channel of a logger configuration.
	/// </summary>
	public class ChannelConfig
	{
		public ChannelConfig(LoggerConfig objLoggerConfig)
		{
		}
	}

	/// <summary>
	/// One logging function of a channel.
	/// </summary>
	public class LoggingFunctionConfig
	{
		public LoggingFunctionConfig(ChannelConfig objChannelConfig)
		{
		}
	}
}
