/*
 * Defines a read-only numbered command whose prefix is ACAL plus its number, such as ACAL2,
 * holding one float field read back through AutoCalOffset.
 */
using Xap.Foundation.Commands;
using Xap.Foundation.Commands.Fields;

namespace Xap.Foundation.Commands
{
    public class AutoCal : NumberedCommand
    {
        public AutoCal(int commandNumber)
            : base("ACAL", commandNumber)
        {
            this.IsReadOnly = true;
            this.Fields.Add(new FieldFloat(0));
        }

        public FieldFloat AutoCalOffset
        {
            get
            {
                return ((FieldFloat)(Fields[0]));
            }
        }
    }
}
