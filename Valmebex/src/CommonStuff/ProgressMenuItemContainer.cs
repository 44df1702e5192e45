/*
 * Hosts a ProgressMenuItem control in a tool strip and gives that control the host item's
 * background color.
 */
namespace Valmebex.CommonStuff
{
    public class ProgressMenuItemContainer : System.Windows.Forms.ToolStripControlHost
    {
        public ProgressMenuItemContainer()
            : base(new ProgressMenuItem())
        {
            this.Control.BackColor = this.BackColor;
        }


    }
}
