/*
 * Keeps settings in one XML file under the machine-wide application data folder, reached through a
 * single lazily created instance. Typed Write and Get overloads convert values to text and call
 * the string overloads, which address elements under the settings root by slash-separated paths.
 * The file is read on the first Get or Write, or whenever AppName is set. Every Write saves the
 * whole document back.
 */
using System;
using System.Xml;
using System.IO;
using System.Drawing;
using System.Globalization;

namespace Valmebex.ATSMS.Remote.Common
{
    public class Settings
    {
        /// <summary>
        /// In-memory copy of the settings file; Get reads from it and Write changes it before
        /// saving.
        /// </summary>
        private XmlDocument m_XMLDocument = new XmlDocument();

        private string m_DocumentPath = "\\Settings.xml";

        private static Settings m_Instance = null;

        private string m_AppName = "SMSService";
        
        private static object m_SyncRoot = new object();

        /// <summary>
        /// Becomes true only after a successful load, so after a failed load the next Get or Write
        /// tries the disk again.
        /// </summary>
        private bool m_Loaded = false;

        /// <summary>
        /// The lock is taken only while no instance exists, and the second null test stops two
        /// racing threads from each creating one.
        /// </summary>
        public static Settings Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    lock (m_SyncRoot)
                    {
                        if (m_Instance == null)
                            m_Instance = new Settings();
                    }
                }
                return m_Instance;
            }
        }

        /// <summary>
        /// Setting the name reloads at once from that application's folder, replacing any settings
        /// held in memory.
        /// </summary>
        public string AppName
        {
            get { return m_AppName; }
            set 
            { 
                m_AppName = value;
                Load();
            }
        }

        private Settings()
        {
        }

        private void Load()
        {
            try
            {
                m_XMLDocument.XmlResolver = null;
                string appDataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                // For "SMSService" this is Valmebex\SMSService inside CommonApplicationData,
                // created here so later saves have a folder to write to.
                appDataFolderPath = Path.Combine(appDataFolderPath, "Valmebex\\" + m_AppName);
                if (!Directory.Exists(appDataFolderPath))
                {
                    Directory.CreateDirectory(appDataFolderPath);
                }

                m_DocumentPath = Path.Combine(appDataFolderPath, "Settings.xml");
                if (File.Exists(m_DocumentPath))
                {
                    m_XMLDocument.Load(m_DocumentPath);
                }
                else
                {
                    m_XMLDocument.LoadXml("<settings></settings>");
                }

                m_Loaded = true;
            }
            catch(Exception ex)
            {
                // An empty root makes every Get return its default, and the error goes to the
                // server portal rather than to the caller.
                m_XMLDocument.LoadXml("<settings></settings>");
                ServerPortal.Instance.Error(ServerMessage.SourceType.Remoting, ex);
            }
        }

        public void Write(string xPath, int value)
        {
            this.Write(xPath,Convert.ToString(value));
        }
         
        public void Write(string xPath, float value)
        {
            // A fixed culture keeps the stored number format the same on every machine, matching
            // the float Get.
            this.Write(xPath, Convert.ToString(value,new CultureInfo("en-GB")));
        }

        public void Write(string xPath, System.Drawing.Size value)
        {
            CultureInfo culture = new CultureInfo("en-GB");
            // Stored as "width|height", so 800 by 600 becomes "800|600", which the Size Get splits
            // on the same bar.
            string settings = string.Format("{0}|{1}",
                value.Width.ToString(culture),
                value.Height.ToString(culture));
            this.Write(xPath, settings);
        }

        public void Write(string xPath, System.Drawing.Point value)
        {
            CultureInfo culture = new CultureInfo("en-GB");
            string settings = string.Format("{0}|{1}",
                value.X.ToString(culture),
                value.Y.ToString(culture));
            this.Write(xPath, settings);
        }

        public void Write(string xPath, bool value)
        {
            this.Write(xPath, Convert.ToString(value));
        }

        public void Write(string xPath,string value)
        {
            // Like Get, Write reads the file first if nothing has loaded yet, so saving keeps the
            // stored settings and uses the application folder.
            if (!m_Loaded)
            {
                Load();
            }
            XmlNode node = m_XMLDocument.SelectSingleNode("settings/" + xPath);
            if (node == null)
            {
                node = CreateMissingNode("settings/" + xPath);
            }
            node.InnerText = value;
            // Saving on every call means several writes in a row each rewrite the whole file.
            m_XMLDocument.Save(m_DocumentPath);
        }

        public int Get(string xPath,int defaultValue)
        {
            // The default travels through the string Get as text; stored text that is not a number
            // makes Convert.ToInt32 throw.
            return Convert.ToInt32(this.Get(xPath, Convert.ToString(defaultValue)));
        }

        public System.Drawing.Size Get(string xPath, System.Drawing.Size defaultValue)
        {
            string setting = this.Get(xPath, "");
            if(setting.Length == 0)
            {
                return defaultValue;
            }

            try
            {
                string[] values = setting.Split('|');
                // "800" or "1|2|3" falls through to the default, and so does a part int.Parse
                // rejects, because the catch swallows it.
                if (values.Length == 2)
                {
                    CultureInfo culture = new CultureInfo("en-GB");
                    return new System.Drawing.Size(
                        int.Parse(values[0], culture),
                        int.Parse(values[1], culture));
                }
            }
            catch
            {
            }

            return defaultValue;
            
        }

        public System.Drawing.Point Get(string xPath, System.Drawing.Point defaultValue)
        {
            string setting = this.Get(xPath, "");
            if (setting.Length == 0)
            {
                return defaultValue;
            }

            try
            {
                string[] values = setting.Split('|');
                if (values.Length == 2)
                {
                    CultureInfo culture = new CultureInfo("en-GB");
                    return new System.Drawing.Point(
                        int.Parse(values[0], culture),
                        int.Parse(values[1], culture));
                }
            }
            catch
            {
            }

            return defaultValue;

        }
       
        public bool Get(string xPath,bool defaultValue)
        {
            return Convert.ToBoolean(this.Get(xPath, Convert.ToString(defaultValue)));
        }
        
        public float Get(string xPath,float defaultValue)
        {
            CultureInfo culture = new CultureInfo("en-GB");
            return Convert.ToSingle(this.Get(xPath, Convert.ToString(defaultValue, culture)), culture);
        }

        public string Get(string xPath, string defaultValue)
        {
            if (!m_Loaded)
            {
                Load();
            }

            XmlNode node = m_XMLDocument.SelectSingleNode("settings/" + xPath);
            if (node != null)
            {
                return node.InnerText;
            }

          
            // Only a missing element gives the default; an element that exists but is empty
            // returns an empty string.
            return defaultValue;
        }

        private XmlNode CreateMissingNode(string xPath)
        {
            // Given "settings/Window/Size", the steps are settings, Window and Size, with the root
            // checked first.
            string[] settings = xPath.Split('/');
            string query = "";
            XmlNode finalNode = null;
            XmlNode currentNode = m_XMLDocument.SelectSingleNode("settings");
            foreach(string setting in settings)
            {
                query += setting;
                finalNode = m_XMLDocument.SelectSingleNode(query);
                if (finalNode == null)
                {
                    // With nothing yet stored, this adds Window under the root, then Size under
                    // Window; appending to InnerXml re-parses the existing children too.
                    currentNode.InnerXml += "<" + setting + "></" + setting + ">";
                }
                // Re-selecting by the longer query moves down into the node, whether it was found
                // or just created.
                currentNode = m_XMLDocument.SelectSingleNode(query);
                query += "/";

            }
            return currentNode;
        }
    }
}
