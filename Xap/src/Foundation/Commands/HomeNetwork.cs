/*
 * Reads the device file activity\Network.TXT through an inner FileRead command and exposes its
 * first line as Name. Building the command text, checking responses and checking prefixes are all
 * handed to that FileRead. OnParse passes the reply to it and copies the first data line into
 * Name.
 */
using System;
using Xap.Foundation.Commands.Fields;

namespace Xap.Foundation.Commands
{
    public class HomeNetwork : XapCommand
    {
        const string m_filename = "activity\\Network.TXT";
        private FileRead m_readfile;

        public FieldString Name { get { return Fields[0] as FieldString; } }

        public HomeNetwork(string strSendPrefix, string strReceivePrefix) :
        base("activity\\Network.TXT", strSendPrefix, strReceivePrefix)
        {
            IsVolatile = false;
            m_readfile = new FileRead(m_filename);
            // The FileRead's path is set from CommandPrefix, and AcceptChanges follows so this
            // setting is the field's accepted state.
            m_readfile.FilePath.Value = CommandPrefix;
            m_readfile.AcceptChanges();

            Fields.Add(new FieldString());
        }

        protected override bool OnParse(string strCommand)
        {
            try
            {
                if (m_readfile.TryParse(strCommand, true))
                {
                    // If the reply parses but has no data line, Name keeps its previous value and
                    // the parse still counts as a success.
                    if (m_readfile.Lines.Count >= 1)
                    {
                        Name.Parse(m_readfile.Lines[0]);
                    }
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }

            return true;
        }
        public override string ToString(CommandFormat format)
        {
            return m_readfile.ToString(format);
        }

        public override bool VerifyResponse(string a_Data)
        {
            // The reply must also name this file, compared without case, so a FileRead reply for
            // another file is rejected.
            return (m_readfile.VerifyResponse(a_Data) && a_Data.ToLower().Contains(m_filename.ToLower()));
        }

        public override bool VerifyPrefix(string prefixToCheck)
        {
            return m_readfile.VerifyPrefix(prefixToCheck);
        }
    }

}
