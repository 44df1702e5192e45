using System;
using System.Collections.Generic;
using System.Linq;
using Xap.Foundation.Commands.Fields;

//public name space Xap.Foundation.Commands
namespace Xap.Foundation.Commands
{
    // ==============================================================================================
    // Read and Write of file contents
    // ==============================================================================================

    // Command constructed specifically to read a file and save the contents into List<string>

    //public class name FileRead
    public class FileRead : XapCommand
    {

        // Board Command String start of command 
        //
        //>remote
        //>command FRD:xxxx.txt    <cr>

        public FieldString FilePath { get { return Fields[0] as FieldString; } }
        public FieldUInt32 FileSize { get { return Fields[1] as FieldUInt32; } }

        /// <summary>
        /// Field 0 is the file path and field 1 the size. The path has Always priority so it is
        /// sent even when unchanged.
        /// </summary>
        public FileRead(string strFilePath) :
            base(FILEREAD_PREFIX, "#", "d")
        {
            Fields.Add(new FieldString(strFilePath));
            Fields.Add(new FieldUInt32());
            // Ensure that command is always sent.
            FilePath.Priority = FieldPriority.Always;
        }

        /// <summary>
        /// Line endings are normalised to LF. The first line is the response header and the rest is
        /// file data.
        /// </summary>
        protected override bool OnParse(string strCommand)
        {
            bool bSuccessful = true;
            // Split data into seperate lines
            try {
                string[] strLines = strCommand.Replace("\r", "").Split(new string[] { "\n" }, StringSplitOptions.None);

                // Data from file begins on second line.
                bSuccessful = base.OnParse(strLines[0]);

                if (bSuccessful) {

                    // Split off data
                    Lines.Clear();
                    for (int i = 1; i < strLines.Length; i++) {
                        // "$0" markers are removed from each data line, so a line sent as only
                        // "$0" becomes an empty string.
                        Lines.Add(strLines[i].Replace("$0", ""));
                    }
                }
            } catch (Exception) {
                // Any exception, such as a null command, counts as a failed parse and is not
                // thrown.
                bSuccessful = false;
            }
			return bSuccessful;
        }

        public override string ToString(CommandFormat format)
        {
            return base.ToString(format);
        }

        public static string FILEREAD_PREFIX = "FRD";
        public List<string> Lines { get { return m_lines; } set { m_lines = value; } }
        private List<string> m_lines = new List<string>();

    }
}
