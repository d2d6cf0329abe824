// Stand-in for the DevExpress XtraEditors controls: each builds on the plain Windows Forms control
// of the same role.
using System;
using System.Collections;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    public class XtraForm : Form
    {
    }

    public static class XtraMessageBox
    {
        /// <summary>
        /// Lets a test answer in place of the user; null shows the real message box.
        /// </summary>
        internal static Func<string, string, MessageBoxButtons, DialogResult> Answer;

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons)
        {
            return Answer != null ? Answer(text, caption, buttons) : MessageBox.Show(text, caption, buttons);
        }
    }

    public static class WindowsFormsSettings
    {
        /// <summary>
        /// The stand-in paints with GDI+ only, so there is no DirectX mode to choose.
        /// </summary>
        public static void ForceDirectXPaint()
        {
        }
    }

    public class SimpleButton : Button
    {
    }

    public class LabelControl : Label
    {
    }

    public class PanelControl : Panel
    {
    }

    public class GroupControl : GroupBox
    {
    }

    public class SplitContainerControl : SplitContainer
    {
    }

    /// <summary>
    /// A drop-down list of Properties.DataSource; Properties.NullText is shown while nothing is picked.
    /// </summary>
    public class LookUpEdit : ComboBox
    {
        public LookUpEdit()
        {
            Properties = new RepositoryItemLookUpEdit(this);
            DropDownStyle = ComboBoxStyle.DropDownList;
            DrawMode = DrawMode.OwnerDrawFixed;
            SelectedIndexChanged += (s, e) => EditValueChanged?.Invoke(this, EventArgs.Empty);
            DropDownClosed += (s, e) => Properties.RaiseClosed(this);
        }

        public RepositoryItemLookUpEdit Properties { get; }

        public event EventHandler EditValueChanged;

        /// <summary>
        /// No DisplayMember or ValueMember exist in this stub: EditValue is the list item itself
        /// and items are drawn with Convert.ToString, where DevExpress takes the value and the text
        /// from named fields.
        /// </summary>
        public object EditValue
        {
            get { return SelectedItem; }
            set
            {
                SelectedItem = value;
                Invalidate();
            }
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            var text = e.Index < 0 ? Properties.NullText : Convert.ToString(Items[e.Index]);
            TextRenderer.DrawText(e.Graphics, text, Font, e.Bounds, ForeColor, TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
        }

        internal void Reload()
        {
            Items.Clear();
            if (Properties.DataSource is IEnumerable items)
            {
                foreach (var item in items)
                {
                    Items.Add(item);
                }
            }

            Invalidate();
        }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItemLookUpEdit
    {
        private readonly LookUpEdit _owner;
        private object _dataSource;
        private string _nullText = string.Empty;

        internal RepositoryItemLookUpEdit(LookUpEdit owner)
        {
            _owner = owner;
        }

        public event ClosedEventHandler Closed;

        public object DataSource
        {
            get { return _dataSource; }
            set
            {
                _dataSource = value;
                _owner.Reload();
            }
        }

        public string NullText
        {
            get { return _nullText; }
            set
            {
                _nullText = value ?? string.Empty;
                _owner.Invalidate();
            }
        }

        internal void RaiseClosed(object sender)
        {
            Closed?.Invoke(sender, new ClosedEventArgs());
        }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public delegate void ClosedEventHandler(object sender, ClosedEventArgs e);

    /// <summary>
    /// Empty in this stub, while the DevExpress ClosedEventArgs also carries CloseMode, which tells
    /// how the popup was closed.
    /// </summary>
    public class ClosedEventArgs : EventArgs
    {
    }
}

namespace DevExpress.XtraEditors.Filtering
{
    public enum FilterEditorViewMode
    {
        /// <summary>
        /// Only this mode exists here, while DevExpress also defines Visual, Text and
        /// TextAndVisual.
        /// </summary>
        VisualAndText
    }
}
