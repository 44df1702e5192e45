using System;
using System.Collections.Generic;
using System.Xml;

namespace DalleRex.CommonData
{
	/// <summary>
	/// A site-tree object held locally, in a pdapw xml document. Its named property sections
	/// (e.g. Coordinates) sit directly under the document element.
	/// </summary>
	[Serializable()]
	public class PWObject : BasePWObject
	{
		private DateTime m_SelectedDataStart;
		private DateTime m_SelectedDataEnd;

		public PWObject(ObjectType type, string strName, PWObject parent)
			: base(type, strName, parent)
		{
			if (parent != null)
				parent.m_Children.Add(this);
		}

		public override DateTime SelectedDataStart
		{
			get { return m_SelectedDataStart; }
			set { m_SelectedDataStart = value; }
		}

		public override DateTime SelectedDataEnd
		{
			get { return m_SelectedDataEnd; }
			set { m_SelectedDataEnd = value; }
		}

		/// <summary>
		/// Reads the section named strSection under the document element into a dictionary: each
		/// attribute (bAttributes) or each child element's text is one entry. Returns null when the
		/// document has no such section.
		/// </summary>
		public static Dictionary<string, string> LoadProperties(XmlDocument xmlDocument, string strSection, bool bAttributes)
		{
			XmlElement section = (xmlDocument.DocumentElement == null) ? null : xmlDocument.DocumentElement[strSection];
			if (section == null)
				return null;

			Dictionary<string, string> ret = new Dictionary<string, string>();
			if (bAttributes)
			{
				foreach (XmlAttribute attribute in section.Attributes)
					ret[attribute.Name] = attribute.Value;
			}
			else
			{
				foreach (XmlNode node in section.ChildNodes)
				{
					if (node is XmlElement)
						ret[node.Name] = node.InnerText;
				}
			}
			return ret;
		}

		/// <summary>
		/// Writes the dictionary as the section named strSection under the document element (made
		/// as "Site" if the document has none), replacing what the section held before.
		/// </summary>
		public static void SaveSiteProperties(XmlDocument xmlDocument, Dictionary<string, string> properties, string strSection, bool bAttributes)
		{
			if (xmlDocument.DocumentElement == null)
				xmlDocument.AppendChild(xmlDocument.CreateElement(ObjectType.Site.ToString()));

			XmlElement section = xmlDocument.DocumentElement[strSection];
			if (section == null)
				section = (XmlElement)xmlDocument.DocumentElement.AppendChild(xmlDocument.CreateElement(strSection));
			section.RemoveAll();

			foreach (KeyValuePair<string, string> property in properties)
			{
				if (bAttributes)
					section.SetAttribute(property.Key, property.Value);
				else
					section.AppendChild(xmlDocument.CreateElement(property.Key)).InnerText = property.Value;
			}
		}
	}
}
