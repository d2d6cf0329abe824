// Stand-in for the DevExpress chart control: one labelled bar per item of DataSource, its length
// scaled to the largest value.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DevExpress.XtraCharts
{
    public class ChartControl : Control
    {
        private object _dataSource;

        public ChartControl()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
            BackColor = Color.White;
        }

        /// <summary>
        /// The item property that labels each bar.
        /// </summary>
        public string ArgumentDataMember { get; set; }

        /// <summary>
        /// The numeric item property that gives each bar its length.
        /// </summary>
        public string ValueDataMember { get; set; }

        public object DataSource
        {
            get { return _dataSource; }
            set
            {
                _dataSource = value;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var items = (_dataSource as IEnumerable)?.Cast<object>().ToList();
            if (items == null || items.Count == 0)
            {
                return;
            }

            var properties = TypeDescriptor.GetProperties(items[0]);
            var argument = properties[ArgumentDataMember];
            var value = properties[ValueDataMember];
            var bars = items.Select(i => new
            {
                Label = Convert.ToString(argument?.GetValue(i)),
                Value = Convert.ToDouble(value?.GetValue(i) ?? 0.0),
                Text = Convert.ToString(value?.GetValue(i))
            }).ToList();
            var max = bars.Max(b => b.Value);
            var barHeight = Math.Max(4, Math.Min(24, (ClientSize.Height - 8) / bars.Count));
            var labelWidth = ClientSize.Width / 3;
            var barSpace = ClientSize.Width - labelWidth - 70;
            for (var i = 0; i < bars.Count; i++)
            {
                var top = 4 + i * barHeight;
                var length = max > 0 ? (int)(barSpace * bars[i].Value / max) : 0;
                TextRenderer.DrawText(e.Graphics, bars[i].Label, Font, new Rectangle(2, top, labelWidth - 4, barHeight),
                    ForeColor, TextFormatFlags.Right | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
                e.Graphics.FillRectangle(Brushes.SteelBlue, labelWidth, top + 2, Math.Max(1, length), barHeight - 4);
                TextRenderer.DrawText(e.Graphics, bars[i].Text, Font,
                    new Point(labelWidth + length + 4, top + (barHeight - Font.Height) / 2), ForeColor);
            }
        }
    }
}
