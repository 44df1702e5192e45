/*
 * Turns an FTP listing entry into a destination layout and a list of details taken from its name.
 * Parse runs the base parser, then copies the parenthesised section of the name into Details, and
 * AddDetails does the same from the bytes of a detail file. With the details removed, the name is
 * split on underscores: every part but the last becomes a folder and the last becomes the file
 * name. GetData reads the cached stream into a byte array and restores its position.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Valmebex.Communications.FTP;
using Valmebex.Communications.FTP.Storage;
using System.Text.RegularExpressions;
using System.IO;
namespace Valmebex.Communications.FTP {
    public class ZallaTixStorage : FtpStorage {
        public List<string> Details { get; private set; }
        public string DetailsPath {
            get {
                string strDetailsPath = "";
                if (!IsDirectory) {
                    // For example, logger folder TYPE and serial folder 123 give "/TYPE/123", and
                    // DetailsFullPath then becomes "/TYPE/123/Details.txt".
                    strDetailsPath += "/" + this.LoggerTypeFolder;
                    strDetailsPath += "/" + this.SerialNumberFolder;
                }
                return strDetailsPath;
            }
        }
        public string DetailsFullPath {
            get {
                return string.Format("{0}/{1}", DetailsPath, DetailsName);
            }
        }
        public string DetailsName {
            get {
                return "Details.txt";
            }
        }
        public bool HasDetails {
            get {
                return Details.Count > 0 ? true : false;
            }
        }
        public string DestinationFileName {
            get {
                if (!this.IsDirectory) {
                    // A name with no underscore splits into a single part, so the whole name
                    // without its details becomes the file name.
                    return this.DestinationFolders[DestinationFolders.Length - 1];
                }
                return "";
            }
        }
        string[] DestinationFolders {
            get {
                if (!this.IsDirectory) {
                    string trimmedName = RemoveDetails(Name);
                    // For example, "TYPE_123_file.TXT" splits into TYPE, 123 and file.TXT.
                    return trimmedName.Split(new char[] { '_' });
                }
                return new string[0];
            }
        }
        public string DestinationPath {
            get {
                string path = "";
                if (!this.IsDirectory) {
                    // All parts except the last become folders, so the example above gives
                    // "/TYPE/123". The property re-splits the name on every access.
                    for (int n = 0; n < DestinationFolders.Length - 1; n++) {
                        path += "/" + DestinationFolders[n];
                    }
                }
                return path;
            }
        }
        public string DestinationFullPath {
            get {
                return string.Format("{0}/{1}", DestinationPath, DestinationFileName);
            }
        }
        public string LoggerTypeFolder {
            get {
                if (!this.IsDirectory) {
                    // Manual downloads take the first non-empty segment of FullPath instead of the
                    // name; for example, "/TYPE/123/x" gives TYPE.
                    if (IsManualDownload) return this.FullPath.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries)[0];
                    return DestinationFolders[0];
                }
                return "";
            }
        }
        public string SerialNumberFolder {
            get {
                if (!this.IsDirectory) {
                    if (IsManualDownload) return this.FullPath.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries)[1];
                    // A name with no underscore has a single part, so there is no serial folder.
                    if (DestinationFolders.Length < 2) return "";
                    return DestinationFolders[1];
                }
                return "";
            }
        }
        public bool IsManualDownload { get; set; }


        private static Regex detailsSectionRegex;
        private static Regex detailsFullRegex;
        delegate string ManageStringDelegate(string strName, int startindex, int endindex);

        static ZallaTixStorage() {
            detailsFullRegex = new Regex(@"(?<sitename>.+)\((?:(?<detail>(?<name>..)='(?<content>.+?)'),?)+\)");
            // The greedy pattern captures everything from the first opening parenthesis to the
            // last closing one.
            detailsSectionRegex = new Regex(@"\((?<details>.+)\)");
        }
        public ZallaTixStorage(FtpClientSettings a_ftpClient)
            : base(a_ftpClient) {
            this.Details = new List<string>();
        }
        protected virtual void DetailsFromString(string strName) {
            Match matchfull = detailsFullRegex.Match(strName);

            // When the name has no parentheses, the group value is empty, so Details ends up
            // cleared.
            Match matchDetailsSection = detailsSectionRegex.Match(strName);
            string strDetails = matchDetailsSection.Groups["details"].Value;
            // For example, "(a='1',b='2')" yields the entries a='1' and b='2', and the empty
            // entries from doubled commas are dropped.
            string[] newDetails = strDetails.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            this.Details.Clear();
            this.Details.AddRange(newDetails);

        }
        protected virtual string RemoveDetails(string a_strName) {
            // When nothing matches, the failed match has index 0 and length 0, so the name comes
            // back unchanged.
            Match matchDetailsSection = Regex.Match(a_strName, @"\((?<details>.+)\)");
            return a_strName.Remove(matchDetailsSection.Index, matchDetailsSection.Length);
        }
        public override bool Parse(string a_strLine, string a_strLocation, ParseType parseType = ParseType.Unix) {
            // Details are refreshed only after a successful parse; a failed parse leaves the
            // previous list in place.
            bool success = base.Parse(a_strLine, a_strLocation, parseType);
            if (success) {
                DetailsFromString(this.Name);
            }
            return success;

        }

        public void AddDetails(byte[] detailbytes) {
            string strContentDetail = Encoding.GetEncoding(1252).GetString(detailbytes);
            // The detail file is reshaped into the same form as a name, so one parser serves both;
            // for example, "a='1'\r\nb='2'\r\n" becomes "(a='1',b='2')".
            string strDetails = string.Format("({0})", strContentDetail.Trim(new char[] { '\r', '\n' }).Replace("\r\n", ","));
            DetailsFromString(strDetails);
        }

        public override bool Equals(object obj) {
            ZallaTixStorage compareTo = (ZallaTixStorage)obj;
            // Two entries are equal when their path, name and size all match.
            return compareTo.Path == this.Path && compareTo.Name == this.Name && compareTo.Size == this.Size;
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

        public byte[] GetData() {
            byte[] fileContents = new byte[1024]; // a buffer for holding the file's contents
            MemoryStream memoryStream = new MemoryStream();
            int readBytes = 0;
            // Only a seekable cache is rewound and later restored; otherwise reading starts
            // wherever the stream already is.
            long previousLocation = Cache.CanSeek ? Cache.Position : 0;
            long totalReadBytes = 0;
            if (Cache.CanSeek)
                Cache.Seek(0, SeekOrigin.Begin);
            // The loop reads 1 KB chunks until Read returns 0, and writes only the bytes each call
            // actually returned.
            do {
                readBytes = Cache.Read(fileContents, 0, 1024);
                totalReadBytes += readBytes;
                memoryStream.Write(fileContents, 0, readBytes);
            } while (readBytes > 0);
            if (Cache.CanSeek)
                Cache.Seek(previousLocation, SeekOrigin.Begin);
            return memoryStream.ToArray();
        }
    }
}
