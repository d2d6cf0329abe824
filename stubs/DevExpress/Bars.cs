// Stand-in for the DevExpress XtraBars menu: a Bar is a MenuStrip, its items are menu items.
using System;
using System.Windows.Forms;

namespace DevExpress.XtraBars
{
    public class Bar : MenuStrip
    {
    }

    public class BarSubItem : ToolStripMenuItem
    {
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class BarButtonItem : ToolStripMenuItem
    {
        public event ItemClickEventHandler ItemClick;

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            ItemClick?.Invoke(this, new ItemClickEventArgs());
        }
    }

    public class ItemClickEventArgs : EventArgs
    {
    }
}
