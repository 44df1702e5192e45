/*
 * A label that shows its own text as a tooltip when the mouse hovers over it. Each label holds its
 * own ToolTip instance.
 */
using System;

namespace Valmebex.CommonStuff
{
    public class ValmebexLabel:System.Windows.Forms.Label
    {
        System.Windows.Forms.ToolTip toolTip1 = new System.Windows.Forms.ToolTip();

        public ValmebexLabel()
        {
            this.MouseHover += new EventHandler(OnMouseHover);
            this.Disposed += new EventHandler(OnDispose);
        }

        /// <summary>
        /// Detaches the hover handler once the label is disposed.
        /// </summary>
        private void OnDispose(object sender, EventArgs e)
        {
            this.MouseHover -= new EventHandler(OnMouseHover);
        }

        private void OnMouseHover(object sender, EventArgs e)
        {
            if (this.Text != null)
            {
                toolTip1.SetToolTip(this, this.Text);
            }
        }
    }
}
