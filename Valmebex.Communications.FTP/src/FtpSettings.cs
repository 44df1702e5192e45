/*
 * Holds the FTP monitoring configuration: an enabled flag, a check interval, a view name and the
 * list of server connection settings. The constructor calls Load, which reads the "FTP" section
 * through ConfigFile and builds one ConnectionSettings per child XML element, filling in defaults
 * for optional attributes. Save writes the same values back, encrypts the password, and reports
 * failure as false instead of throwing. Clone gives the copy its own cloned server entries, and
 * Equals compares the flag, the interval and the servers in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using Valmebex.Communications.FTP.Http;
using Valmebex.Utilities;
using Valmebex.Communications.FTP;

namespace Valmebex.Communications.FTP {
    public class FtpSettings {
        bool m_blnIsEnabled;
        /// <summary>
        /// A 15-minute default stays in place when the configuration has no Interval entry.
        /// </summary>
        TimeSpan m_tsCheckInterval = new TimeSpan(0, 15, 0);
        object lockIO = new object();
        string m_strView = "Details";
        List<ConnectionSettings> m_ClientSettings = new List<ConnectionSettings>();

        public string View {
            get { return m_strView; }
            set { m_strView = value; }
        }

        public bool IsEnabled {
            get { return m_blnIsEnabled; }
            set { m_blnIsEnabled = value; }
        }

        public TimeSpan Interval {
            get { return m_tsCheckInterval; }
            set { m_tsCheckInterval = value; }
        }

        /// <summary>
        /// The lock covers only reading or swapping the list reference, so changes callers make to
        /// the returned list happen outside it.
        /// </summary>
        public List<ConnectionSettings> ClientSettings {
            get {
                lock (lockIO) {
                    return m_ClientSettings;
                }
            }
            set {
                lock (lockIO) {
                    m_ClientSettings = value;
                }
            }
        }

        public FtpSettings() {
            Load();
        }

        public void Load() {
            lock (lockIO) {
                // The list is cleared first so that a reload replaces the servers instead of
                // appending duplicates.
                m_ClientSettings.Clear();

                ConfigFile ini = new ConfigFile();
                // Each current field value is passed as the fallback, so missing keys keep what
                // the object already had.
                m_blnIsEnabled = ini.GetBoolean("FTP", "Enabled", m_blnIsEnabled);
                m_tsCheckInterval = ini.GetTime("FTP", "Interval", m_tsCheckInterval);
                m_strView = ini.GetString("FTP", "View", m_strView);
                XmlNodeList ftpServers = ini.GetXMLChildNodes("FTP");
                if (ftpServers != null) {
                    foreach (XmlElement item in ftpServers) {
                        // Address, Username and Password are required, because GetNamedItem
                        // returns null for a missing attribute and reading Value then throws.
                        string ftpAddress = item.Attributes.GetNamedItem("Address").Value;
                        // This HTTP address is used whenever the element has no HttpAddress
                        // attribute.
                        string httpAddress = "http://localhost/ftp";
                        string username = item.Attributes.GetNamedItem("Username").Value;
                        string password = ConfigFile.Decrypt(item.Attributes.GetNamedItem("Password").Value);
                        int children = 0;
                        int number = 0;
                        // The defaults give a parent entry with no children, child ID 0, FTP
                        // rather than HTTP, passive mode and port 1.
                        bool isParent = true;
                        bool useHttp = false;
                        bool useActiveMode = false;
                        int activeModePort = 1;

                        XmlNode node = item.Attributes.GetNamedItem("UseActiveMode");
                        // TryParse writes false or 0 on unparsable text rather than keeping the
                        // default, so IsParent="x" gives false and ActiveModePort="abc" gives 0.
                        if (node != null)
                            bool.TryParse(node.Value, out useActiveMode);
                        node = item.Attributes.GetNamedItem("ActiveModePort");
                        if (node != null)
                            int.TryParse(node.Value, out activeModePort);
                        node = item.Attributes.GetNamedItem("NumberOfChildren");
                        if (node != null)
                            int.TryParse(node.Value, out children);
                        node = item.Attributes.GetNamedItem("ChildID");
                        if (node != null)
                            int.TryParse(node.Value, out number);
                        node = item.Attributes.GetNamedItem("IsParent");
                        if (node != null)
                            bool.TryParse(node.Value, out isParent);
                        node = item.Attributes.GetNamedItem("UseHttp");
                        if (node != null)
                            bool.TryParse(node.Value, out useHttp);
                        node = item.Attributes.GetNamedItem("HttpAddress");
                        if (node != null)
                            httpAddress = node.Value;
                        // new Uri throws on a malformed HttpAddress, which stops the load and
                        // leaves only the servers read so far.
                        ConnectionSettings cs = new ConnectionSettings(ftpAddress, new Uri(httpAddress), new NetworkCredential(username, password)) { UseActiveMode = useActiveMode, ActiveModePort = activeModePort, ChildID = number, IsParent = isParent, NumberOfChildren = children, UseHttp = useHttp };
                        m_ClientSettings.Add(cs);
                    }
                }
            }
        }
        public bool Save() {
            lock (lockIO) {
                bool success = true;
                try {
                    ConfigFile ini = new ConfigFile();

                    XmlElement xmlServers = ini.CreateElement("FTP");
                    // Removing every child and attribute first makes the written server list match
                    // m_ClientSettings exactly.
                    xmlServers.RemoveAll();
                    foreach (FtpClientSettings item in m_ClientSettings) {
                        XmlElement xmlServer = xmlServers.OwnerDocument.CreateElement("Server");
                        xmlServer.SetAttribute("Address", item.ServerName);
                        xmlServer.SetAttribute("Username", item.Credentials.UserName);
                        xmlServer.SetAttribute("Password", ConfigFile.Encrypt(item.Credentials.Password));
                        xmlServer.SetAttribute("UseActiveMode", item.UseActiveMode.ToString());
                        xmlServer.SetAttribute("ActiveModePort", item.ActiveModePort.ToString());
                        // Entries of the base type get only the common attributes, so Load
                        // supplies defaults for the rest when they are read back.
                        if (item is ConnectionSettings) {
                            xmlServer.SetAttribute("ChildID", (item as ConnectionSettings).ChildID.ToString());
                            xmlServer.SetAttribute("IsParent", (item as ConnectionSettings).IsParent.ToString());
                            xmlServer.SetAttribute("NumberOfChildren", (item as ConnectionSettings).NumberOfChildren.ToString());
                            xmlServer.SetAttribute("UseHttp", (item as ConnectionSettings).UseHttp.ToString());
                            xmlServer.SetAttribute("HttpAddress", (item as ConnectionSettings).HttpUri.ToString());
                        }
                        xmlServers.AppendChild(xmlServer);
                    }
                    ini.SetXMLElement(xmlServers);
                    ini.SetTime("FTP", "Interval", m_tsCheckInterval);
                    ini.SetBoolean("FTP", "Enabled", m_blnIsEnabled);
                    ini.SetString("FTP", "View", m_strView);
                }
                catch {
                    success = false;
                }
                return success;
            }
        }
        public FtpSettings Clone() {
            // The memberwise copy shares lockIO and, until the next line, the server list with the
            // original.
            FtpSettings copy = this.MemberwiseClone() as FtpSettings;
            // Cloning each entry gives the copy its own settings and credentials, so edits to it
            // do not reach the original.
            copy.ClientSettings = this.ClientSettings.ConvertAll<ConnectionSettings>(p => p.Clone());
            return copy;
        }
        public override bool Equals(object obj) {
            FtpSettings settings = (FtpSettings)obj;
            bool bReturn = true;
            // View is not compared, so two settings that differ only in view count as equal.
            if (this.IsEnabled != settings.IsEnabled) bReturn = false;
            if (this.Interval != settings.Interval) bReturn = false;
            // The count check comes first so that SequenceEqual, which is order-sensitive, runs
            // only on lists of equal length.
            if (this.ClientSettings.Count != settings.ClientSettings.Count) bReturn = false;
            if (bReturn)
                bReturn = settings.ClientSettings.SequenceEqual(this.ClientSettings, new ConnectionSettingsComparer());
            return bReturn;
        }
        public override int GetHashCode() {
            return base.GetHashCode();
        }
    }
}
