/*
 * Holds the settings file as one in-memory XmlDocument, loaded when the object is built, and
 * writes the whole document back after every setter. Reads and writes both go through FindSection,
 * which walks a slash-separated path of child elements and creates missing ones only when writing.
 * The typed getters parse the stored attribute text with the invariant culture and fall back to
 * the caller's default. The static Encrypt and Decrypt turn a string into Base64 AES cipher text
 * and back.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Valmebex.Utilities
{
    /// <summary>
    /// The program's settings file, Config.xml in its shared data folder. A section is an element
    /// under the root ("Network/Network1" nests), a key an attribute of it. Each change is saved
    /// at once.
    /// </summary>
    public class ConfigFile
    {
        private const string RootName = "Config";
        /// <summary>
        /// Static, so one lock covers file loading and saving for every instance, while each
        /// instance keeps its own copy of the document and a Save writes that whole copy over the
        /// file.
        /// </summary>
        private static readonly object m_Lock = new object();
        private readonly string m_FileName;
        private readonly XmlDocument m_Document = new XmlDocument();

        public ConfigFile()
        {
            m_FileName = Path.Combine(DataLocation.GetSharedDataLocation().FullName, "Config.xml");
            lock (m_Lock)
            {
                try
                {
                    if (File.Exists(m_FileName))
                        m_Document.Load(m_FileName);
                }
                catch (XmlException ex)
                {
                    // A file that does not parse is logged and the document emptied, so the next
                    // Save replaces it with a fresh root.
                    Log.Error("ConfigFile", "Unreadable " + m_FileName, ex);
                    m_Document.RemoveAll();
                }
            }
            // The root must exist whether the file was missing, empty or unreadable, since
            // FindSection starts every walk from DocumentElement.
            if (m_Document.DocumentElement == null)
                m_Document.AppendChild(m_Document.CreateElement(RootName));
        }

        public string GetString(string section, string key, string defaultValue)
        {
            var element = FindSection(section, false);
            // A missing section and a missing key both give the default; a key present with an
            // empty value gives "" rather than the default.
            return element != null && element.HasAttribute(key) ? element.GetAttribute(key) : defaultValue;
        }

        public int GetInteger(string section, string key, int defaultValue)
        {
            int result;
            // A missing key reaches TryParse as null, which fails and yields the default. For
            // example "42" gives 42, while "4.2" or "" gives defaultValue.
            return int.TryParse(GetString(section, key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        public bool GetBoolean(string section, string key, bool defaultValue)
        {
            bool result;
            // bool.TryParse ignores case, so it reads back the "True" or "False" that SetBoolean
            // stores.
            return bool.TryParse(GetString(section, key, null), out result) ? result : defaultValue;
        }

        public TimeSpan GetTime(string section, string key, TimeSpan defaultValue)
        {
            TimeSpan result;
            // Reads SetTime's "c" format, e.g. one day, two hours and thirty minutes stored as
            // "1.02:30:00".
            return TimeSpan.TryParse(GetString(section, key, null), CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        public void SetString(string section, string key, string value)
        {
            FindSection(section, true).SetAttribute(key, value);
            Save();
        }

        public void SetBoolean(string section, string key, bool value)
        {
            SetString(section, key, value.ToString());
        }

        public void SetTime(string section, string key, TimeSpan value)
        {
            SetString(section, key, value.ToString("c", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The elements inside a section, or null when there is no such section.
        /// </summary>
        public XmlNodeList GetXMLChildNodes(string section)
        {
            var element = FindSection(section, false);
            return element == null ? null : element.ChildNodes;
        }

        /// <summary>
        /// The section's element, made when missing; change it and hand it to SetXMLElement.
        /// </summary>
        public XmlElement CreateElement(string section)
        {
            return FindSection(section, true);
        }

        /// <summary>
        /// Stores a section element got from CreateElement.
        /// </summary>
        public void SetXMLElement(XmlElement element)
        {
            // An element from another document cannot be inserted here, so it is copied in. The
            // copy has no parent and is placed below.
            if (element.OwnerDocument != m_Document)
                element = (XmlElement)m_Document.ImportNode(element, true);
            if (element.ParentNode == null)
            {
                // Only children of the root are searched, so a parentless element replaces the
                // first top-level element of the same name or is appended. An element from
                // CreateElement is already attached and is only saved.
                var old = m_Document.DocumentElement[element.Name];
                if (old != null)
                    m_Document.DocumentElement.ReplaceChild(element, old);
                else
                    m_Document.DocumentElement.AppendChild(element);
            }
            Save();
        }

        public static string Encrypt(string text)
        {
            // Null and empty both map to empty, and Decrypt maps empty back to empty, so an unset
            // value round-trips without touching the cipher.
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            using (var aes = CreateCipher())
            using (var encryptor = aes.CreateEncryptor())
            {
                var plain = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        public static string Decrypt(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            using (var aes = CreateCipher())
            using (var decryptor = aes.CreateDecryptor())
            {
                var cipher = Convert.FromBase64String(text);
                // Expects text made by Encrypt; input that is not Base64 throws FormatException,
                // and cipher text made with another key throws in TransformFinalBlock.
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        private static Aes CreateCipher()
        {
            var aes = Aes.Create();
            // Derives the key and IV from a fixed passphrase and salt with 1000 PBKDF2 iterations
            // on every call. Successive GetBytes calls continue one stream (the first 32 bytes
            // become the key, the next 16 the IV), so every call yields the same pair and Decrypt
            // reverses Encrypt.
            using (var key = new Rfc2898DeriveBytes("Valmebex.ConfigFile", Encoding.ASCII.GetBytes("VlmbxCfg"), 1000))
            {
                aes.Key = key.GetBytes(32);
                aes.IV = key.GetBytes(16);
            }
            return aes;
        }

        private XmlElement FindSection(string section, bool create)
        {
            XmlElement element = m_Document.DocumentElement;
            // "Network/Network1" first takes the root's first child element named Network, then
            // that element's first child named Network1.
            foreach (var name in section.Split('/'))
            {
                var child = element[name];
                if (child == null)
                {
                    // Reads stop at the first missing level and return null, so they never add
                    // elements to the document.
                    if (!create)
                        return null;
                    child = m_Document.CreateElement(name);
                    element.AppendChild(child);
                }
                element = child;
            }
            return element;
        }

        private void Save()
        {
            lock (m_Lock)
            {
                // The shared data folder may not exist yet on first use; CreateDirectory does
                // nothing when it is already there.
                Directory.CreateDirectory(Path.GetDirectoryName(m_FileName));
                m_Document.Save(m_FileName);
            }
        }
    }
}
