/*
 * Keeps the CONFIG\GPS.TXT file's latitude and longitude as two double fields after the base
 * class's first field, at indices 1 and 2. ParseContent reads file text line by line into them.
 * GetWriteCommand builds the device command string from all fields. GetFileContents gives the two
 * values joined by CRLF.
 */
using System;
using System.Linq;
using System.Text;
using Xap.Foundation.Commands.Fields;

namespace Xap.Foundation.Commands
{
    public class GPS : FileBase
    {
        private const string FILENAME = "CONFIG\\GPS.TXT";
     
        public FieldDouble Latitude
        {
            get { return (FieldDouble)Fields[1]; }
        }

        public FieldDouble Longitude
        {
            get { return (FieldDouble)Fields[2]; }
        }

        public GPS() : base(FILENAME)
        {
            Fields.Add(new FieldDouble(0));
            Fields.Add(new FieldDouble(0));
            IsVolatile = false;
        }

        public override bool ParseContent(string content)
        {
            // Splitting on both CR and LF and dropping empty entries lets CRLF, LF or extra blank
            // lines all separate the values.
            string[] strFields = content.Split(new char[] { '\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);

            // Process all parameters.
			if (strFields.Length == 2) {
                // Line i goes into Fields[i + 1], skipping the first field. Content with other
                // than two lines is not parsed at all and still returns true.
                for (int i = 0; i < strFields.Length; i++)
                {
                    bool parseStatus = false;

                    parseStatus = Fields[i + 1].Parse(strFields[i]);
                    
                    if (parseStatus == false)
                    {
                        // Fail to parse a field. Return the failed status immediately.
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Example: fields printing as P, 1.5 and 2.5 give P,1.5$&gt;2.5$&gt;. The first non-empty
        /// field gets a comma and each later one gets $&gt;, while an empty field adds $0 with no
        /// separator.
        /// </summary>
        protected override string GetWriteCommand()
        {
            string strWriteCommand = string.Empty;

            bool isFiredTime = true;
            foreach (FieldBase field in Fields)
            {
                string fieldString = field.ToString();
                if (fieldString == string.Empty)
                {
                    strWriteCommand += "$0";
                }
                else
                {
                    strWriteCommand += field.ToString();
                    if (isFiredTime) 
                    {
                        strWriteCommand += ",";
                        isFiredTime = false;
                    }
                    else 
                    {
                        strWriteCommand += "$>";
                    }
                }
            }
            return strWriteCommand;
        }

        public override byte[] GetFileContents()
        {
            // Only the coordinates, one per line, go into the file; the first field is left out.
            return Communications.USBDevice.Encoding.GetBytes(
                string.Join("\r\n", Fields.Skip(1).Select(p => p.ToString())));
        }
        #region Properties
        public string FilePath
        {
            get { return base.FilePath.Value; }
        }
        #endregion
    }
}
