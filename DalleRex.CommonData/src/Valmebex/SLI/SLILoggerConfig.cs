/*
 * SLI logger configuration that adds a SiteID, written as an attribute of the section named "SLI"
 * and read back from it.
 */
using System;
using System.Xml;
using System.IO.Ports;


using DalleRex.CommonData;

namespace Valmebex.SLI
{
	public class SLILoggerConfig : LoggerConfig
	{
		public string SiteID = "";
		
		public SLILoggerConfig()
		{
		}

		/// <summary>
		/// Only an object whose type equals ObjectType.Site exactly is accepted; a combined flag
		/// value that includes Site also fails and throws.
		/// </summary>
		public SLILoggerConfig(PWObject objPWObject)
		{
			if (objPWObject.DataObjectType == ObjectType.Site)
			{
				this.SiteName = objPWObject.Name;
			}
			else
			{
				throw new Exception("Not a site object");
			}
		}

		#region  Public Functions
		public override string GetCustomSectionName()
		{
			return "SLI";
		}
		#endregion
		#region  Protected Functions

		protected override void SaveXMLLoggerConfigSection(System.Xml.XmlElement objSLIXMLElement)
		{
			objSLIXMLElement.SetAttribute("SiteID", this.SiteID);
		}

		protected override void LoadXMLLoggerConfigSection(XmlElement objSLIXMLElement)
		{
			// A missing SiteID attribute yields the empty default passed here.
			this.SiteID = DalleRex.CommonData.LoggerConfig.GetXMLAttributeString(objSLIXMLElement, "SiteID", "");
		}
		#endregion //Protected Functions
	}
}
