/*
 * Keeps the HOST.TXT file's four values as fields after the base class's first field: phone
 * number, a last-read date with slashed date display, notes, and an FTP password string. Content
 * is parsed line by line into Fields[1] to Fields[4]. GetWriteCommand builds the device command
 * string, and GetFileContents gives the four values joined by CRLF.
 */
using System;
using System.Linq;
using System.Text;
using Xap.Foundation.Commands.Fields;

namespace Xap.Foundation.Commands
{
    public class HostBlock : FileBase
    {
        private const string FILENAME = "HOST.TXT";
     
        public FieldString PhoneNumber
        {
            get { return Fields[1] as FieldString; }
        }
        public FieldDateTime LastRead
        {
            get { return Fields[2] as FieldDateTime; }
        }
        public FieldString Notes
        {
            get { return Fields[3] as FieldString; }
        }
        public FieldString FTPPW
        {
            get { return Fields[4] as FieldString; }
        }
        public HostBlock() : base(FILENAME)
        {
            Fields.Add(new FieldString());
            Fields.Add(new FieldDateTime(FieldDateTime.DisplayType.DateSlashed));
            Fields.Add(new FieldString());
            Fields.Add(new FieldString());
            IsVolatile = false;
        }

        public override bool ParseContent(string content)
        {
            string[] strFields = content.Split(new char[] { '\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);

            // Process all parameters.
			if (strFields.Length == 4) {
                // Only exactly four non-empty lines are parsed, line i into Fields[i + 1]. Any
                // other count skips parsing and still returns true, and the first field that fails
                // to parse returns false at once.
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
        /// An empty field writes $0&gt;, and a field printing $0 (such as a null or empty
        /// FieldString) writes 0$&gt;. Neither takes a comma or uses up the first-field flag.
        /// Example: fields P, empty phone, D, N, empty password give P,0$&gt;D$&gt;N$&gt;0$&gt;.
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
                    strWriteCommand += "$0>";
                }
                else if (fieldString == "$0")
                {
                    strWriteCommand += "0$>";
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
            // The four values are written one per line, and a null or empty string field shows as
            // $0.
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
