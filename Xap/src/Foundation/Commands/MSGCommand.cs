/*
 * Wraps a text message in a "msg" command with send prefix "#" and receive prefix "d"; the message
 * is its only field.
 */
using Xap.Foundation.Commands.Fields;

namespace Xap.Foundation.Commands
{
    public class MSGCommand : XapCommand
    {
        public FieldString Message
        {
            get { return (FieldString)Fields[0]; }
        }

       public MSGCommand(string message)
            : base("msg", "#", "d")
        {
            Fields.Add(new FieldString(message));
        }
    }
}
