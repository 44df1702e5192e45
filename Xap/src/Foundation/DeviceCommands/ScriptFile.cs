/*
 * Holds a script file's text in a string field that Text reads at index 1, after the field the
 * base class uses at index 0. AppendLine ends each added line with "$>". GetWriteCommand joins
 * field 0 and the text with a comma and adds a trailing "$>". GetFileContents instead encodes
 * every field after the first, joined by CRLF.
 */
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Xap.Foundation.Commands;
using Xap.Foundation.Communications;

namespace Xap.Foundation.DeviceCommands
{
    public class ScriptFile : FileBase
    {
        public Commands.Fields.FieldString Text
        {
            get { return (Commands.Fields.FieldString)Fields[1]; }
        }

        Commands.Fields.FieldString m_Text = new Commands.Fields.FieldString("");

        public ScriptFile(string fileName)
            : base(fileName)
        {
            
            Fields.Add(m_Text);
        }

        public void AppendLine(string s)
        {
            // For example, appending "a" and then "b" gives "a$>b$>".
            m_Text.Value = m_Text.Value + s + "$>";
        }

        public void Clear()
        {
            m_Text.Value = string.Empty;
        }

        public override bool ParseContent(string content)
        {
            // Only the text field is parsed, so field 0 keeps its value.
            return Fields[1].Parse(content);
        }

        protected override string GetWriteCommand()
        {
           
            return Fields[0].ToString() + "," + Fields[1].Value.ToString() + "$>";

        }

        public override byte[] GetFileContents()
        {
            // Skip(1) leaves out field 0, so the bytes contain only the script text, encoded with
            // USBDevice.Encoding.
            return USBDevice.Encoding.GetBytes(string.Join("\r\n", Fields.Skip(1).Select(p => p.ToString()).ToArray()));
        }


        public string FilePath { get { return base.FilePath.Value; } }
    }
}
