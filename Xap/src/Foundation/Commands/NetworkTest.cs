/*
 * NWTST command with one 16-bit field, exposed as Delay. Having no access modifier, the class is
 * internal to its assembly.
 */
using Xap.Foundation.Commands.Fields;

namespace Xap.Foundation.Commands {
    class NetworkTest : XapCommand {

        public NetworkTest()
            : base("NWTST", "#", "d") {
            Fields.Add(new FieldInt16());
        }

        public FieldInt16 Delay { get { return Fields[0] as FieldInt16; } }
           
   
    }
}
