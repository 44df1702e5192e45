/*
 * Builds the FTPC device command with three fields: FTP server URL, username and password. The
 * accessor properties reach them by index, so the order of the Fields.Add calls must match those
 * properties.
 */
using Xap.Foundation.Commands.Fields;

namespace Xap.Foundation.Commands {
    public class FTPConfigure : XapCommand {

        public FTPConfigure()
            : base("FTPC", "#", "d") {
            Fields.Add(new FieldString());
            Fields.Add(new FieldString());
            Fields.Add(new FieldPassword());
            // Password reads Fields[2], so this line only works after the third field has been
            // added.
            Password.Priority = FieldPriority.OnlyWhenChanged;
            IsVolatile = false;
        }

        public FieldString FTPServerUrl { get { return Fields[0] as FieldString; } }
        public FieldString Username { get { return Fields[1] as FieldString; } }
        public FieldPassword Password { get { return Fields[2] as FieldPassword; } }

        protected override bool OnParse(string strCommand) {
            return base.OnParse(strCommand);
        }
    }
}
