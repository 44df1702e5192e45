/*
 * Keeps a device details file as labelled string entries (SN and ID) and renders them as text such
 * as SN='a'$,ID='b'. Each entry is an FTPDetailsEntry placed in the inherited Fields list.
 * GetEntries picks the entries back out by type, so any non-entry field in the list is skipped.
 * When an entry parses, it pulls its own value out of the whole input by searching for its label.
 * GetDetailsString feeds both the write command and GetFileContents, so both carry the same
 * details text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xap.Foundation.Commands.Fields;

namespace Xap.Foundation.Commands
{
    public sealed class FTPFileDetails : FileBase
    {
        /// <summary>
        /// A FieldString that also carries a label, which names the entry in the details text and
        /// keys it in Details.
        /// </summary>
        private class FTPDetailsEntry : FieldString
        {
            public string Label
            {
                get { return m_Label; }
                set
                {
                    m_Label = value;
                    NotifyPropertyChanged("Label");
                }
            }
            private string m_Label = string.Empty;

            public FTPDetailsEntry(string Label, string value)
            {
                m_Label = Label;
                Value = value;
            }
            //Try to Match the string Label = 'Value'. If Succesful, change Value and Return true, otherwise
            //return False. Doesn't change if Regex matches but no value is present.
            private bool FindInString(string input)
            {
                // The label is escaped so it matches literally. The lazy group stops at the first
                // quote that ends an entry, so "SN='a'$,ID='b'" gives a value of "a" and a quote
                // inside a value stays.
                Regex r = new Regex(string.Format("{0}='(?<Value>.*?)'(?=\\$?,|$)", Regex.Escape(Label)));
                Match m = r.Match(input);
                if (m.Success && m.Groups["Value"] != null)
                {
                    Value = m.Groups["Value"].Value;
                    NotifyPropertyChanged("Value");
                }
                // Reports whether the label was found, though OnParse does not use this result.
                return m.Success;
            }

            protected override bool OnParse(string strField)
            {
                // FieldString's parse always succeeds and stores the whole unescaped, NUL-trimmed
                // text. The label search then runs on the raw, still-escaped text and overwrites
                // Value with just this entry's part. If the label is absent, the whole text is
                // kept.
                bool parseSucceess = base.OnParse(strField);
                if (parseSucceess)
                {
                    FindInString(strField);     
                }
                return parseSucceess;              
            }

        }

        /// <summary>
        /// Builds a new dictionary keyed by label on every read. It first turns any null entry
        /// value into an empty string on the entry itself. Two entries with the same label would
        /// make Add throw.
        /// </summary>
        private Dictionary<string, FieldString> Details
        {
            get
            {
                Dictionary<string, FieldString> returnDictionary = new Dictionary<string, FieldString>();
                foreach (FTPDetailsEntry entry in GetEntries())
                {
                    if (entry.Value == null)
                    {
                        entry.Value = "";
                    }
                    returnDictionary.Add(entry.Label, entry);
                }
                return returnDictionary;
            }
        }

        public FieldString SiteName
        {
            // Throws KeyNotFoundException if the SN entry has been removed.
            get { return Details["SN"]; }
            set { Details["SN"] = value; }
        }

        public FieldString SiteID
        {
            get { return Details["ID"]; }
            set { Details["ID"] = value; }
        }

        /// <summary>
        /// The base receives the file's path, and the SN and ID entries start with empty values.
        /// </summary>
        public FTPFileDetails()
            : base("config\\details.txt")
        {
            AddDetailsEntry("SN", "");
            AddDetailsEntry("ID", "");
        }

        protected override string GetWriteCommand()
        {
            // Example: with SN 'A' and ID 'B' this gives the first field's text, a comma,
            // SN='A'$,ID='B', then a closing $>.
            return Fields[0].ToString() + "," + GetDetailsString() + "$>";
        }

        private void AddDetailsEntry(string Label, string Value)
        {
            FTPDetailsEntry newEntry = new FTPDetailsEntry(Label, Value);
            Fields.Add(newEntry);
            NotifyPropertyChanged("Details");
        }

        /// <summary>
        /// Removes only the first entry with a matching label and returns false when none matches.
        /// Returning right after Remove stops the lazy enumeration over Fields before it can
        /// continue over the changed list.
        /// </summary>
        private bool RemoveDetailsEntry(string Label)
        {
            foreach (FTPDetailsEntry existingEntry in GetEntries())
            {
                if (existingEntry.Label == Label)
                {
                    Fields.Remove(existingEntry);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Puts $, between entries and nothing after the last one. Values are written as they are,
        /// without the escaping FieldString.OnToString adds.
        /// </summary>
        private string GetDetailsString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            bool isSubsequent = false;
            foreach (FTPDetailsEntry details in GetEntries())
            {
                if (isSubsequent)
                {
                    stringBuilder.Append("$,");
                }
                stringBuilder.Append(string.Format("{0}='{1}'", details.Label, details.Value));
                isSubsequent = true;
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// A lazy filter over Fields, so it reflects later additions and removals and keeps their
        /// order in Fields.
        /// </summary>
        private IEnumerable<FTPDetailsEntry> GetEntries()
        {
            return Fields.OfType<FTPDetailsEntry>();
        }

        /// <summary>
        /// Holds only the details text, without the first field or the trailing $&gt;, encoded with
        /// the USB device's encoding.
        /// </summary>
        public override byte[] GetFileContents()
        {
            string strDetailsString = GetDetailsString();
            return Communications.USBDevice.Encoding.GetBytes(strDetailsString);
        }

        #region properties

        /// <summary>
        /// Hides the inherited FilePath and returns its string value.
        /// </summary>
        public string FilePath
        {
            get { return base.FilePath.Value; }
        }
        #endregion
    }
}
