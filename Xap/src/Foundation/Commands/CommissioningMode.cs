using Xap.Foundation.Commands.Fields;

//The "Usage" paragraphs in the comments in this file reflect how commands should be used as of the date
//indicated by the main XAP version number for this Xap firmware file, so if you want to change usages in any of them,
//please check the most recent main XAP version in Changelog.txt and verify that it has not changed.
//If it has then please consider whether to alter the appropriate "Vn.n.nn->" comment to reflect the new date.

namespace Xap.Foundation.Commands
{
    //V3.23.05->G,T     Commisioning Mode (Controls whether to search for, and notify the currently commissioned RadioNode or not): CM#d(CM) 11/09/2012 06:43:54 1 
    public class CommissioningMode : XapCommand
    {
        public FieldFlag CommisioningModeFlag { get { return Fields[0] as FieldFlag; } }

        public CommissioningMode()
            : base("CM", "#", "d")
        {
            Fields.Add(new FieldFlag() { Priority = FieldPriority.AlwaysNeverQuery }); // 0 Commissioning Flag
        }

    }
}
