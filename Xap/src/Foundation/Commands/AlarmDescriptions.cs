using System;
using System.Linq;
using System.Text;
using Xap.Foundation.Commands.Fields;
using Xap.Foundation.Communications;

//The "Usage" paragraphs in the comments in this file reflect how commands should be used as of the date
//indicated by the main XAP version number for this Xap firmware file, so if you want to change usages in any of them,
//please check the most recent main XAP version in Changelog.txt and verify that it has not changed.
//If it has then please consider whether to alter the appropriate "Vn.n.nn->" comment to reflect the new date.

namespace Xap.Foundation.Commands
{
    //V3.28.03->F,T     Analogue Alarm Descriptions
    public class AlarmDescriptions : FileBase
    {
        public FieldString ChannelDescription { get { return Fields[1] as FieldString; } }
        public FieldString HighStateDescription { get { return Fields[2] as FieldString; } }
        public FieldString LowStateDescription { get { return Fields[3] as FieldString; } }

        /// <summary>
        /// Writes the three description lines joined by CRLF, skipping Fields[0], which holds none
        /// of the descriptions.
        /// </summary>
        public override byte[] GetFileContents()
        {
            return USBDevice.Encoding.GetBytes(string.Join("\r\n", from p in Fields.Skip(1)
                                                                   select p.ToString()));
        }


        ChannelIndex m_ChannelIndex;
        /// <summary>
        /// The file path is built from the channel index, so each channel has its own ALM file
        /// under \Config.
        /// </summary>
        public AlarmDescriptions(ChannelIndex index)
            : base(string.Format(@"\Config\ALM{0}.TXT", index))
        {
            m_ChannelIndex = index;
            Fields.Add(new FieldString());
            Fields.Add(new FieldString());
            Fields.Add(new FieldString());
            IsVolatile = false;
        }

        /// <summary>
        /// An empty field is written as "$0" so the later fields keep their positions; the first
        /// non-empty field ends with "," and each one after it with "$&gt;".
        /// </summary>
        protected override string GetWriteCommand()
        {
            string strOutput = string.Empty;

            bool isFirst = true;
            foreach (var field in Fields)
            {
                // For example, fields "A", "", "H", "L" give "A,$0H$>L$>".
                var strFld = field.ToString();

                if (strFld == string.Empty) // We need the two streams to be related properly
                {
                    strOutput += "$0";
                }
                else
                {
                    strOutput += field.ToString();
                    if (isFirst)
                    {
                        strOutput += ",";
                        isFirst = false;
                    }
                    else
                    {
                        strOutput += "$>";
                    }
                }
            }

            return strOutput;
        }


        /// <summary>
        /// Only content with exactly three non-empty lines is parsed, filling Fields[1] to
        /// Fields[3]; any other line count is accepted unchanged and returns true.
        /// </summary>
        public override bool ParseContent(string content)
        {
            // Splitting on both CR and LF and dropping empties lets CRLF, LF or blank lines all
            // count as line breaks.
            var allLines = content.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            if (allLines.Length == 3)
            {

                for (int i = 0; i < allLines.Length; i++)
                {
                    bool parseResult = false;
                    parseResult = Fields[i + 1].Parse(allLines[i]);
                    if (parseResult == false)
                    {
                        return false;
                    }
                }
            }
            
            return true;
        }



        public string FilePath
        {
            get
            {
                return base.FilePath.Value;
            }
        }
    }
}
