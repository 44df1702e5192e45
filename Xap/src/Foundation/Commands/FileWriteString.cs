using System;
using Xap.Foundation.Commands.Fields;

//public name space Xap.Foundation.Commands
namespace Xap.Foundation.Commands {
    // ==============================================================================================
    // Write file contents
    // ==============================================================================================

    //public class name FileWriteString
    public class FileWriteString : XapCommand
    {

        // Board Command String start of command 
        //
        //>remote
        //>command FWS:xxxx.txt
        //xxxx,xxxx
        //xxxx$0$>
        //xxxx
        //<cr>

        // Board Command String examples
        //
        //>remote
        //>command FWS:CONFIG\HOST.TXT
        //HostPhNum,XXXXXXXXXXX$>
        //LastRead,DD/MM/YY-HH:MM:SS$>
        //Notes,XXXXXXX
        //<cr>

        public FileWriteString(string strFilePath) :
            base("FWS", "#", "d") {
            // Field 0 is the path and field 1 the whole body. The body lines use "$>" as
            // separators, as in the examples above.
            Fields.Add(new FieldString(strFilePath));
            Fields.Add(new FieldString()); 
            // Ensure that command is always sent.
            FilePath.Priority = FieldPriority.Always;
        }

        public FieldString FilePath { get { return Fields[0] as FieldString; } set { Fields[0] = value; } }
        public FieldString Lines { get { return Fields[1] as FieldString; } set { Fields[1] = value; } }
    }
}
