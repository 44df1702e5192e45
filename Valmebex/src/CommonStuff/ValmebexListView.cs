/*
 * A list view that raises one Selected event from both clicks and selection changes, and shows a
 * hovered item's ToolTipText as a tooltip. Clicks are dropped from Selected when more than one
 * item is selected, while selection changes always pass through. All handlers are hooked in the
 * constructor and, apart from Disposed, unhooked when the control is disposed.
 */
using System;

namespace Valmebex.CommonStuff
{
    public class ValmebexListView : System.Windows.Forms.ListView
    {
        public delegate void SelectedDelegate(object sender, EventArgs e);
        /// <summary>
        /// Fed by both the click and the selection-change handlers, so one user action can raise it
        /// more than once with the same sender and args.
        /// </summary>
        public event SelectedDelegate Selected;
        private System.Windows.Forms.ToolTip m_ToolTip = new System.Windows.Forms.ToolTip();

        public ValmebexListView()
        {
            this.Click += new EventHandler(OnClick);
            this.SelectedIndexChanged += new EventHandler(OnSelectedIndexChanged);
            this.Disposed += new EventHandler(OnDispose);
            this.ItemMouseHover += new System.Windows.Forms.ListViewItemMouseHoverEventHandler(OnMouseHover);
        }

        private void OnDispose(object sender, EventArgs e)
        {
            this.Click -= new EventHandler(OnClick);
            this.SelectedIndexChanged -= new EventHandler(OnSelectedIndexChanged);
            this.ItemMouseHover -= new System.Windows.Forms.ListViewItemMouseHoverEventHandler(OnMouseHover);
        }

        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            OnSelection(sender, e, false);
        }

        private void OnClick(object sender, EventArgs e)
        {
            OnSelection(sender, e, true);
        }

        private void OnMouseHover(object sender, System.Windows.Forms.ListViewItemMouseHoverEventArgs e)
        {
            if (e.Item.ToolTipText != null)
            {
                // The tooltip is set on the list itself, so its text is swapped for whichever item
                // was hovered last.
                m_ToolTip.SetToolTip(this, e.Item.ToolTipText);
            }
        }

        /// <summary>
        /// bOnClick is true only when called from OnClick. For example, with three items selected a
        /// click raises nothing, but the selection change it caused still raises Selected.
        /// </summary>
        private void OnSelection(object sender,EventArgs e,bool bOnClick)
        {
            if (bOnClick && this.SelectedItems.Count > 1)
                return;

            if (Selected != null)
            {
                Selected(sender, e);
            }
        }
    }
}
