// Stand-in for the DevExpress vertical grid: one row per editor row, with its caption and the
// value of that field in the first record of DataSource.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraVerticalGrid.Rows;

namespace DevExpress.XtraVerticalGrid
{
    public class VGridControl : UserControl
    {
        private readonly DataGridView _table = new DataGridView
        {
            Dock = DockStyle.Fill,
            ReadOnly = true,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            RowHeadersVisible = false,
            ColumnHeadersVisible = false,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            BackgroundColor = System.Drawing.SystemColors.Window
        };
        private object _dataSource;

        public VGridControl()
        {
            _table.Columns.Add("Caption", "Caption");
            _table.Columns.Add("Value", "Value");
            Controls.Add(_table);
        }

        public List<EditorRow> Rows { get; } = new List<EditorRow>();

        public object DataSource
        {
            get { return _dataSource; }
            set
            {
                _dataSource = value;
                // Only the first record is shown, and rows added to Rows after DataSource is set
                // appear only when it is set again. The DevExpress vertical grid shows every
                // record, one per column.
                var record = (value as IEnumerable)?.Cast<object>().FirstOrDefault();
                _table.Rows.Clear();
                foreach (var row in Rows)
                {
                    var field = record == null ? null : TypeDescriptor.GetProperties(record)[row.Properties.FieldName];
                    _table.Rows.Add(row.Properties.Caption, record == null ? null : Convert.ToString(field?.GetValue(record)));
                }
            }
        }
    }
}

namespace DevExpress.XtraVerticalGrid.Rows
{
    public class EditorRow
    {
        public RowProperties Properties { get; } = new RowProperties();
    }

    public class RowProperties
    {
        public string FieldName { get; set; }

        public string Caption { get; set; }
    }
}
