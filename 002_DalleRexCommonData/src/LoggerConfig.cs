using System.Xml;

namespace DalleRex.CommonData
{
	/// <summary>
	/// Common logger configuration. Each logger family writes its own section (named by
	/// GetCustomSectionName) under the element it is saved into.
	/// </summary>
	public abstract class LoggerConfig
	{
		public string SiteName = "";

		public abstract string GetCustomSectionName();

		protected abstract void SaveXMLLoggerConfigSection(XmlElement objXMLElement);

		protected abstract void LoadXMLLoggerConfigSection(XmlElement objXMLElement);

		public void SaveXML(XmlElement objParentElement)
		{
			XmlElement section = objParentElement.OwnerDocument.CreateElement(GetCustomSectionName());
			section.SetAttribute("SiteName", SiteName);
			SaveXMLLoggerConfigSection(section);
			objParentElement.AppendChild(section);
		}

		/// <summary>
		/// Returns false, leaving the configuration as it was, when the element holds no section
		/// for this logger family.
		/// </summary>
		public bool LoadXML(XmlElement objParentElement)
		{
			XmlElement section = objParentElement[GetCustomSectionName()];
			if (section == null)
				return false;
			SiteName = GetXMLAttributeString(section, "SiteName", "");
			LoadXMLLoggerConfigSection(section);
			return true;
		}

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
		private readonly LoggerConfig m_LoggerConfig;

		public ChannelConfig(LoggerConfig objLoggerConfig)
		{
			m_LoggerConfig = objLoggerConfig;
		}

		public LoggerConfig LoggerConfig
		{
			get { return m_LoggerConfig; }
		}
	}

	/// <summary>
	/// One logging function of a channel.
	/// </summary>
	public class LoggingFunctionConfig
	{
		private readonly ChannelConfig m_ChannelConfig;

		public LoggingFunctionConfig(ChannelConfig objChannelConfig)
		{
			m_ChannelConfig = objChannelConfig;
		}

		public ChannelConfig ChannelConfig
		{
			get { return m_ChannelConfig; }
		}
	}
}
