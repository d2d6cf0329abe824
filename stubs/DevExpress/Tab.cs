// Stand-in for the DevExpress XtraTab control: a TabControl that draws each header in its page's
// colour and a close mark on pages that show one.
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraTab.ViewInfo;

namespace DevExpress.XtraTab
{
    public class XtraTabControl : TabControl
    {
        private const int CloseMarkSize = 12;

        public XtraTabControl()
        {
            DrawMode = TabDrawMode.OwnerDrawFixed;
            ShowToolTips = true;
            Padding = new Point(18, 4);
        }

        public event EventHandler CloseButtonClick;

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            var page = (XtraTabPage)TabPages[e.Index];
            var active = e.Index == SelectedIndex;
            var back = active ? page.Appearance.HeaderActive.BackColor : page.Appearance.Header.BackColor;
            using (var brush = new SolidBrush(back.IsEmpty ? SystemColors.Control : back))
            {
                e.Graphics.FillRectangle(brush, e.Bounds);
            }

            TextRenderer.DrawText(e.Graphics, page.Text, Font, e.Bounds, SystemColors.ControlText,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            if (page.ShowCloseButton == DefaultBoolean.True)
            {
                var mark = CloseMark(e.Bounds);
                using (var pen = new Pen(SystemColors.ControlText, 2))
                {
                    e.Graphics.DrawLine(pen, mark.Left + 2, mark.Top + 2, mark.Right - 2, mark.Bottom - 2);
                    e.Graphics.DrawLine(pen, mark.Left + 2, mark.Bottom - 2, mark.Right - 2, mark.Top + 2);
                }
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            for (var i = 0; i < TabPages.Count; i++)
            {
                var page = (XtraTabPage)TabPages[i];
                if (page.ShowCloseButton == DefaultBoolean.True && CloseMark(GetTabRect(i)).Contains(e.Location))
                {
                    CloseButtonClick?.Invoke(this, new ClosePageButtonEventArgs(page));
                    return;
                }
            }

            base.OnMouseDown(e);
        }

        private static Rectangle CloseMark(Rectangle tab)
        {
            return new Rectangle(tab.Right - CloseMarkSize - 4, tab.Top + (tab.Height - CloseMarkSize) / 2, CloseMarkSize, CloseMarkSize);
        }
    }

    public class XtraTabPage : TabPage
    {
        private bool _hidden;

        public XtraTabPage()
        {
            UseVisualStyleBackColor = true;
        }

        public DefaultBoolean ShowCloseButton { get; set; } = DefaultBoolean.Default;

        public TabAppearance Appearance { get; } = new TabAppearance();

        public string Tooltip
        {
            get { return ToolTipText; }
            set { ToolTipText = value; }
        }

        public bool PageEnabled
        {
            get { return Enabled; }
            set { Enabled = value; }
        }

        /// <summary>
        /// A hidden page leaves its tab control.
        /// </summary>
        public bool PageVisible
        {
            get { return !_hidden; }
            // Hiding removes the page from its control's TabPages, and setting the property to
            // true again is ignored. In DevExpress, a hidden page stays in TabPages and showing it
            // brings its header back.
            set
            {
                if (!value && !_hidden && Parent is XtraTabControl control)
                {
                    _hidden = true;
                    control.TabPages.Remove(this);
                }
            }
        }
    }

    public class TabAppearance
    {
        public HeaderAppearance Header { get; } = new HeaderAppearance();

        public HeaderAppearance HeaderActive { get; } = new HeaderAppearance();
    }

    public class HeaderAppearance
    {
        public Color BackColor { get; set; }
    }
}

namespace DevExpress.XtraTab.ViewInfo
{
    public class ClosePageButtonEventArgs : EventArgs
    {
        public ClosePageButtonEventArgs(TabPage page)
        {
            Page = page;
        }

        public TabPage Page { get; }
    }
}

namespace DevExpress.Utils
{
    public enum DefaultBoolean
    {
        True,
        False,
        Default
    }
}
