// Stand-in for the DevExpress XtraGrid: a GridControl hosting a GridView, which shows its rows in a
// virtual-mode DataGridView and filters (System.Data expressions), searches, groups, sorts,
// selects, copies, saves its layout and exports them itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using DevExpress.Data;
using DevExpress.Data.PLinq;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Filtering;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid
{
    public class GridControl : UserControl
    {
        private BaseView _mainView;
        private object _dataSource;
        private int _updateLevel;

        public BaseView MainView
        {
            get { return _mainView; }
            set
            {
                if (_mainView == value)
                {
                    return;
                }

                Controls.Clear();
                _mainView = value;
                if (value == null)
                {
                    return;
                }

                value.GridControl = this;
                Controls.Add(value.Host);
                value.SetDataSource(_dataSource);
            }
        }

        public object DataSource
        {
            get { return _dataSource; }
            set
            {
                _dataSource = value;
                _mainView?.SetDataSource(value);
            }
        }

        internal bool IsUpdating => _updateLevel > 0;

        public void BeginUpdate()
        {
            _updateLevel++;
        }

        public void EndUpdate()
        {
            if (_updateLevel > 0 && --_updateLevel == 0)
            {
                _mainView?.EndUpdate();
            }
        }

        internal void RaiseDoubleClick()
        {
            OnDoubleClick(EventArgs.Empty);
        }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public abstract class BaseView : Component
    {
        private GridControl _gridControl;

        internal abstract Control Host { get; }

        public GridControl GridControl
        {
            get { return _gridControl; }
            set
            {
                _gridControl = value;
                if (value != null)
                {
                    value.MainView = this;
                }
            }
        }

        internal abstract void SetDataSource(object dataSource);

        internal abstract void EndUpdate();

        public abstract void SaveLayoutToXml(string xmlFile);

        public abstract void RestoreLayoutFromXml(string xmlFile);
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public class GridColumn
    {
        private string _fieldName;
        private ColumnSortOrder _sortOrder;

        internal readonly DataGridViewTextBoxColumn Cell = new DataGridViewTextBoxColumn
        {
            SortMode = DataGridViewColumnSortMode.Programmatic,
            ReadOnly = true
        };

        internal GridView View { get; set; }

        /// <summary>
        /// The field of the rows that the column shows; also its header text.
        /// </summary>
        public string FieldName
        {
            get { return _fieldName; }
            set
            {
                _fieldName = value;
                Cell.Name = value;
                Cell.HeaderText = value;
            }
        }

        public int Width
        {
            get { return Cell.Width; }
            set { Cell.Width = Math.Max(value, Cell.MinimumWidth); }
        }

        /// <summary>
        /// Setting it re-sorts the rows, at once or at the end of a data update.
        /// </summary>
        public ColumnSortOrder SortOrder
        {
            get { return _sortOrder; }
            set
            {
                _sortOrder = value;
                View?.OnColumnSortChanged(this);
            }
        }

        internal void ClearSortOrder()
        {
            _sortOrder = ColumnSortOrder.None;
        }

        /// <summary>
        /// Width that shows the header and the texts of the rows in view.
        /// </summary>
        public int GetBestWidth()
        {
            return View == null ? Width : View.MeasureColumn(this);
        }
    }

    public class GridColumnCollection : Collection<GridColumn>
    {
        private readonly GridView _view;

        internal GridColumnCollection(GridView view)
        {
            _view = view;
        }

        public GridColumn this[string fieldName] => this.FirstOrDefault(c => c.FieldName == fieldName);

        public void AddRange(GridColumn[] columns)
        {
            foreach (var column in columns)
            {
                Add(column);
            }
        }

        protected override void InsertItem(int index, GridColumn item)
        {
            base.InsertItem(index, item);
            item.View = _view;
            _view.SyncColumns();
        }

        protected override void ClearItems()
        {
            foreach (var column in this)
            {
                column.View = null;
            }

            base.ClearItems();
            _view.SyncColumns();
        }
    }
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
    public class GridHitInfo
    {
        public bool InColumn { get; internal set; }

        public GridColumn Column { get; internal set; }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public delegate void RowStyleEventHandler(object sender, RowStyleEventArgs e);

    public delegate void RowIndicatorCustomDrawEventHandler(object sender, RowIndicatorCustomDrawEventArgs e);

    public class RowAppearance
    {
        public Color BackColor { get; set; }
    }

    public class RowStyleEventArgs : EventArgs
    {
        public RowStyleEventArgs(int rowHandle)
        {
            RowHandle = rowHandle;
        }

        public int RowHandle { get; }

        public RowAppearance Appearance { get; } = new RowAppearance();

        public bool HighPriority { get; set; }
    }

    public class IndicatorInfo
    {
        public bool IsRowIndicator { get; internal set; }

        public string DisplayText { get; set; }
    }

    public class RowIndicatorCustomDrawEventArgs : EventArgs
    {
        public RowIndicatorCustomDrawEventArgs(int rowHandle)
        {
            RowHandle = rowHandle;
        }

        public int RowHandle { get; }

        public IndicatorInfo Info { get; } = new IndicatorInfo { IsRowIndicator = true };
    }

    public class GridOptionsView
    {
        private readonly GridView _view;
        private bool _showGroupPanel;

        internal GridOptionsView(GridView view)
        {
            _view = view;
        }

        /// <summary>
        /// The strip above the grid where a column is chosen to group (order) the rows by.
        /// </summary>
        public bool ShowGroupPanel
        {
            get { return _showGroupPanel; }
            set
            {
                _showGroupPanel = value;
                _view.ShowGroupStrip(value);
            }
        }
    }

    public class GridOptionsFilter
    {
        public FilterEditorViewMode DefaultFilterEditorView { get; set; }
    }

    public class GridView : BaseView
    {
        public const int InvalidRowHandle = int.MinValue;
        private const string RowIndexColumn = "\u0001Row";
        private const int ColumnEdge = 4;

        private readonly Panel _host = new Panel { Dock = DockStyle.Fill };
        private readonly GridTable _table;
        private readonly Panel _findStrip = new Panel { Dock = DockStyle.Top, Height = 28, Visible = false };
        private readonly TextBox _findBox = new TextBox { Left = 70, Top = 4, Width = 300 };
        private readonly Panel _groupStrip = new Panel { Dock = DockStyle.Top, Height = 28, Visible = false };
        private readonly ComboBox _groupBox = new ComboBox { Left = 70, Top = 4, Width = 200, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly List<GridColumn> _sortedColumns = new List<GridColumn>();
        private List<object> _allRows = new List<object>();
        private List<object> _rows = new List<object>();
        private PropertyDescriptorCollection _properties;
        private PLinqInstantFeedbackSource _instantSource;
        private DataTable _filterTable;
        private HashSet<int> _filterMatches;
        private string _filter = string.Empty;
        private GridColumn _groupColumn;
        private int _dataUpdateLevel;
        private bool _refreshPending;

        public GridView()
        {
            Columns = new GridColumnCollection(this);
            OptionsView = new GridOptionsView(this);
            DataController = new GridDataController(this);
            _table = new GridTable(this);
            _findStrip.Controls.Add(new Label { Text = "Find:", Left = 6, Top = 7, AutoSize = true });
            _findStrip.Controls.Add(_findBox);
            _findBox.TextChanged += (s, e) => RefreshRows();
            _groupStrip.Controls.Add(new Label { Text = "Group by:", Left = 6, Top = 7, AutoSize = true });
            _groupStrip.Controls.Add(_groupBox);
            _groupBox.SelectedIndexChanged += (s, e) =>
            {
                _groupColumn = _groupBox.SelectedItem as GridColumn;
                RefreshRows();
            };
            _host.Controls.Add(_table);
            _host.Controls.Add(_findStrip);
            _host.Controls.Add(_groupStrip);
        }

        public event RowStyleEventHandler RowStyle;

        public event RowIndicatorCustomDrawEventHandler CustomDrawRowIndicator;

        /// <summary>
        /// Raised after an instant feedback source's rows are loaded, and after each later sort or
        /// filter of them.
        /// </summary>
        public event EventHandler AsyncCompleted;

        public event SelectionChangedEventHandler SelectionChanged;

        public event EventHandler ColumnFilterChanged;

        public event MouseEventHandler MouseDown;

        public GridColumnCollection Columns { get; }

        public GridOptionsView OptionsView { get; }

        public GridOptionsFilter OptionsFilter { get; } = new GridOptionsFilter();

        public GridDataController DataController { get; }

        public bool IsAsyncInProgress { get; private set; }

        public int DataRowCount => _rows.Count;

        internal List<object> VisibleRows => _rows;

        internal override Control Host => _host;

        /// <summary>
        /// Read-only in this stub, while DevExpress also lets FocusedRowHandle be set to move the
        /// focus.
        /// </summary>
        public int FocusedRowHandle => _table.CurrentCell?.RowIndex ?? InvalidRowHandle;

        public Padding UserCellPadding
        {
            get { return _table.DefaultCellStyle.Padding; }
            set
            {
                _table.DefaultCellStyle.Padding = value;
                _table.RowTemplate.Height = _table.Font.Height + value.Vertical + 6;
            }
        }

        public bool FindPanelVisible
        {
            get { return _findStrip.Visible; }
            set
            {
                _findStrip.Visible = value;
                if (!value)
                {
                    _findBox.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// A System.Data expression (DataView.RowFilter syntax) over the rows' fields; "" shows
        /// every row. An invalid expression throws and leaves the filter as it was.
        /// </summary>
        public string ActiveFilterString
        {
            get { return _filter; }
            set
            {
                // Strings in DevExpress criteria syntax that System.Data does not know, such as
                // the function Contains([Field], 'x'), throw here instead of filtering.
                value = value ?? string.Empty;
                if (value == _filter)
                {
                    return;
                }

                _filterMatches = FilterRows(value);
                _filter = value;
                RefreshRows();
                ColumnFilterChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public object GetRow(int rowHandle)
        {
            return rowHandle >= 0 && rowHandle < _rows.Count ? _rows[rowHandle] : null;
        }

        public int[] GetSelectedRows()
        {
            return _table.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Index).OrderBy(i => i).ToArray();
        }

        public void SelectRow(int rowHandle)
        {
            if (rowHandle >= 0 && rowHandle < _table.RowCount)
            {
                _table.Rows[rowHandle].Selected = true;
            }
        }

        /// <summary>
        /// A header, but not its right edge, where the table starts a resize: that is a column edge.
        /// </summary>
        public GridHitInfo CalcHitInfo(Point point)
        {
            var hit = _table.HitTest(point.X, point.Y);
            var inColumn = hit.Type == DataGridViewHitTestType.ColumnHeader && hit.ColumnIndex >= 0
                           && point.X < _table.GetCellDisplayRectangle(hit.ColumnIndex, -1, false).Right - ColumnEdge;
            return new GridHitInfo
            {
                InColumn = inColumn,
                Column = inColumn ? (GridColumn)_table.Columns[hit.ColumnIndex].Tag : null
            };
        }

        public void BeginDataUpdate()
        {
            _dataUpdateLevel++;
        }

        /// <summary>
        /// Applies the sort changes made since BeginDataUpdate with one re-sort.
        /// </summary>
        public void EndDataUpdate()
        {
            if (_dataUpdateLevel == 0 || --_dataUpdateLevel > 0)
            {
                return;
            }

            RefreshRows();
        }

        /// <summary>
        /// Called inside a data update: every column's order is None at once, and the rows are
        /// re-sorted at EndDataUpdate.
        /// </summary>
        public void ClearSorting()
        {
            // Outside a data update the rows keep their order in this stub, while DevExpress
            // re-sorts as soon as the sorting is cleared.
            _sortedColumns.ForEach(column => column.ClearSortOrder());
            _sortedColumns.Clear();
        }

        internal void OnColumnSortChanged(GridColumn column)
        {
            _sortedColumns.Remove(column);
            if (column.SortOrder != ColumnSortOrder.None)
            {
                _sortedColumns.Add(column);
            }

            if (_dataUpdateLevel > 0)
            {
                return;
            }

            RefreshRows();
        }

        public void BestFitColumns()
        {
            foreach (var column in Columns)
            {
                column.Width = column.GetBestWidth();
            }
        }

        /// <summary>
        /// Puts the selected rows on the clipboard: the columns' texts tab-separated, a line a row.
        /// </summary>
        public void CopyToClipboard()
        {
            var lines = GetSelectedRows().Select(h => string.Join("\t", Columns.Select(c => DisplayText(_rows[h], c))));
            var text = string.Join(Environment.NewLine, lines);
            if (text.Length > 0)
            {
                Clipboard.SetText(text);
            }
        }

        /// <summary>
        /// A dialog with the filter as text; OK applies it, and an invalid expression is reported
        /// while the old filter stays.
        /// </summary>
        public void ShowFilterEditor(GridColumn defaultColumn)
        {
            // defaultColumn and OptionsFilter.DefaultFilterEditorView are not used here, and the
            // filter can only be edited as text, where DevExpress also shows a visual editor of
            // the conditions.
            using (var form = new Form { Text = "Filter Editor", Width = 520, Height = 200, StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false })
            {
                var box = new TextBox { Multiline = true, Dock = DockStyle.Fill, Text = _filter };
                var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                buttons.Controls.AddRange(new Control[] { cancel, ok });
                form.Controls.Add(box);
                form.Controls.Add(buttons);
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                form.FormClosing += (s, e) =>
                {
                    if (form.DialogResult != DialogResult.OK)
                    {
                        return;
                    }

                    try
                    {
                        ActiveFilterString = box.Text.Trim();
                    }
                    catch (Exception ex) when (ex is DataException || ex is ArgumentException || ex is InvalidCastException)
                    {
                        XtraMessageBox.Show(ex.Message, "Invalid filter", MessageBoxButtons.OK);
                        e.Cancel = true;
                    }
                };
                form.ShowDialog(GridControl?.FindForm());
            }
        }

        /// <summary>
        /// Copies the other view's columns (field, width); not its rows, filter or sort.
        /// </summary>
        public void Assign(GridView v, bool cleanLayout)
        {
            // The second argument is not used in this stub, and only the columns are copied, where
            // the DevExpress Assign also copies the view's options.
            Columns.Clear();
            foreach (var column in v.Columns)
            {
                Columns.Add(new GridColumn { FieldName = column.FieldName, Width = column.Width });
            }
        }

        /// <summary>
        /// Writes each column's field, width and sort order.
        /// </summary>
        public override void SaveLayoutToXml(string xmlFile)
        {
            // This is the stub's own XML, not the DevExpress layout format: restoring a file saved
            // by DevExpress finds no Column elements, so it sets no width and no sort order.
            new XElement("GridLayout", Columns.Select(c => new XElement("Column",
                new XAttribute("FieldName", c.FieldName),
                new XAttribute("Width", c.Width),
                new XAttribute("SortOrder", c.SortOrder),
                new XAttribute("SortIndex", _sortedColumns.IndexOf(c))))).Save(xmlFile);
        }

        public override void RestoreLayoutFromXml(string xmlFile)
        {
            var saved = XElement.Load(xmlFile).Elements("Column")
                .Select(e => new { Column = Columns[(string)e.Attribute("FieldName")], Element = e })
                .Where(s => s.Column != null).ToList();
            _sortedColumns.Clear();
            foreach (var s in saved)
            {
                s.Column.Width = (int)s.Element.Attribute("Width");
                s.Column.ClearSortOrder();
            }

            foreach (var s in saved.Where(s => (int)s.Element.Attribute("SortIndex") >= 0).OrderBy(s => (int)s.Element.Attribute("SortIndex")))
            {
                s.Column.SortOrder = (ColumnSortOrder)Enum.Parse(typeof(ColumnSortOrder), (string)s.Element.Attribute("SortOrder"));
            }

            RefreshRows();
        }

        /// <summary>
        /// A PDF of the rows and columns as shown, over as many pages as they need.
        /// </summary>
        public void ExportToPdf(string filePath)
        {
            var table = new List<string[]> { Columns.Select(c => c.FieldName).ToArray() };
            table.AddRange(_rows.Select(r => Columns.Select(c => DisplayText(r, c)).ToArray()));
            PdfTableWriter.Write(filePath, table, Columns.Select(c => c.Width).ToArray());
        }

        internal void SyncColumns()
        {
            _table.Columns.Clear();
            foreach (var column in Columns)
            {
                column.Cell.Tag = column;
                _table.Columns.Add(column.Cell);
            }

            _groupBox.Items.Clear();
            _groupBox.Items.Add("(none)");
            _groupBox.Items.AddRange(Columns.Cast<object>().ToArray());
            _groupBox.DisplayMember = nameof(GridColumn.FieldName);
            _groupBox.SelectedIndex = 0;
        }

        internal void ShowGroupStrip(bool visible)
        {
            _groupStrip.Visible = visible;
            // Hiding the strip also ends the grouping in this stub, while DevExpress keeps grouped
            // columns when ShowGroupPanel is false.
            if (!visible && _groupBox.Items.Count > 0)
            {
                _groupBox.SelectedIndex = 0;
            }
        }

        internal override void SetDataSource(object dataSource)
        {
            _instantSource = dataSource as PLinqInstantFeedbackSource;
            if (_instantSource == null)
            {
                LoadRows(dataSource as IEnumerable);
                return;
            }

            // Rows of an instant feedback source arrive after the caller has returned, as they do
            // from a background load.
            IsAsyncInProgress = true;
            LoadRows(null);
            var source = _instantSource;
            // With no window handle to post to, the rows are loaded and AsyncCompleted is raised
            // before the DataSource setter returns, unlike the background load of DevExpress.
            if (GridControl != null && GridControl.IsHandleCreated)
            {
                GridControl.BeginInvoke((MethodInvoker)(() => LoadInstantRows(source)));
            }
            else
            {
                LoadInstantRows(source);
            }
        }

        internal override void EndUpdate()
        {
            if (_refreshPending)
            {
                RefreshRows();
            }
        }

        private void LoadInstantRows(PLinqInstantFeedbackSource source)
        {
            if (source != _instantSource || source.IsDisposed)
            {
                return;
            }

            var rows = source.RequestRows();
            IsAsyncInProgress = false;
            LoadRows(rows, false);
            AsyncCompleted?.Invoke(this, EventArgs.Empty);
            // The second pass applies the source's default sorting.
            RefreshRows();
        }

        private void LoadRows(IEnumerable rows, bool sort = true)
        {
            _allRows = rows?.Cast<object>().ToList() ?? new List<object>();
            _properties = _allRows.Count > 0 ? TypeDescriptor.GetProperties(_allRows[0]) : null;
            _filterTable = null;
            _filterMatches = _filter.Length > 0 && _allRows.Count > 0 ? FilterRows(_filter) : null;
            if (sort)
            {
                RefreshRows();
            }
            else
            {
                ShowRows(Enumerable.Range(0, _allRows.Count).ToList());
            }
        }

        /// <summary>
        /// Filters, searches and orders the rows (group column first, then the sorted columns, else
        /// the source's default sorting) and shows them.
        /// </summary>
        private void RefreshRows()
        {
            if (GridControl != null && GridControl.IsUpdating)
            {
                _refreshPending = true;
                return;
            }

            _refreshPending = false;
            IEnumerable<int> indexes = Enumerable.Range(0, _allRows.Count);
            if (_filterMatches != null)
            {
                indexes = indexes.Where(_filterMatches.Contains);
            }

            var find = _findBox.Text.Trim();
            if (find.Length > 0)
            {
                indexes = indexes.Where(i => Columns.Any(c => DisplayText(_allRows[i], c).IndexOf(find, StringComparison.OrdinalIgnoreCase) >= 0));
            }

            var keys = new List<Tuple<string, bool>>();
            // Grouping only orders the rows by that column: no group rows are made, so handles
            // stay 0 to DataRowCount - 1, unlike DevExpress, where group rows take negative
            // handles.
            if (_groupColumn != null)
            {
                keys.Add(Tuple.Create(_groupColumn.FieldName, false));
            }

            keys.AddRange(_sortedColumns.Select(c => Tuple.Create(c.FieldName, c.SortOrder == ColumnSortOrder.Descending)));
            if (_sortedColumns.Count == 0 && !string.IsNullOrEmpty(_instantSource?.DefaultSorting))
            {
                keys.AddRange(_instantSource.DefaultSorting.Split(',').Select(k => k.Trim().Split(' '))
                    .Select(k => Tuple.Create(k[0], k.Length > 1 && k[1].Equals("DESC", StringComparison.OrdinalIgnoreCase))));
            }

            IOrderedEnumerable<int> ordered = null;
            foreach (var key in keys)
            {
                Func<int, object> value = i => Value(_allRows[i], key.Item1);
                ordered = ordered == null
                    ? (key.Item2 ? indexes.OrderByDescending(value, ValueComparer.Instance) : indexes.OrderBy(value, ValueComparer.Instance))
                    : (key.Item2 ? ordered.ThenByDescending(value, ValueComparer.Instance) : ordered.ThenBy(value, ValueComparer.Instance));
            }

            ShowRows((ordered ?? indexes).ToList());
            if (_instantSource != null && !IsAsyncInProgress)
            {
                AsyncCompleted?.Invoke(this, EventArgs.Empty);
            }
        }

        private void ShowRows(List<int> indexes)
        {
            _rows = indexes.Select(i => _allRows[i]).ToList();
            // Rebuilding the table's rows is slow for a big log, so the same number of rows is
            // only repainted.
            if (_table.RowCount != _rows.Count)
            {
                _table.Rows.Clear();
                _table.RowCount = _rows.Count;
            }

            foreach (var column in Columns)
            {
                column.Cell.HeaderCell.SortGlyphDirection = column.SortOrder == ColumnSortOrder.Ascending ? System.Windows.Forms.SortOrder.Ascending
                    : column.SortOrder == ColumnSortOrder.Descending ? System.Windows.Forms.SortOrder.Descending : System.Windows.Forms.SortOrder.None;
            }

            _table.Invalidate();
        }

        /// <summary>
        /// Rows (by index) for which System.Data finds the expression true; null for no filter.
        /// </summary>
        private HashSet<int> FilterRows(string filter)
        {
            if (filter.Length == 0)
            {
                return null;
            }

            if (_filterTable == null)
            {
                _filterTable = BuildFilterTable();
            }

            return new HashSet<int>(_filterTable.Select(filter).Select(r => (int)r[RowIndexColumn]));
        }

        private DataTable BuildFilterTable()
        {
            var table = new DataTable { Locale = CultureInfo.InvariantCulture };
            var fields = _properties?.Cast<PropertyDescriptor>().Where(p => FilterType(p.PropertyType) != null).ToList()
                         ?? new List<PropertyDescriptor>();
            foreach (var field in fields)
            {
                table.Columns.Add(field.Name, FilterType(field.PropertyType));
            }

            if (_properties == null)
            {
                foreach (var column in Columns)
                {
                    table.Columns.Add(column.FieldName, typeof(string));
                }
            }

            table.Columns.Add(RowIndexColumn, typeof(int));
            table.BeginLoadData();
            for (var i = 0; i < _allRows.Count; i++)
            {
                var values = fields.Select(f => ToFilterValue(f.GetValue(_allRows[i]))).ToList();
                values.Add(i);
                table.Rows.Add(values.ToArray());
            }

            table.EndLoadData();
            return table;
        }

        private static Type FilterType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum)
            {
                return Enum.GetUnderlyingType(type);
            }

            return type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                   || type == typeof(TimeSpan) || type == typeof(Guid)
                ? type
                : null;
        }

        private static object ToFilterValue(object value)
        {
            if (value == null)
            {
                return DBNull.Value;
            }

            return value is Enum ? Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType())) : value;
        }

        internal object Value(object row, string fieldName)
        {
            return _properties?[fieldName]?.GetValue(row);
        }

        internal string DisplayText(object row, GridColumn column)
        {
            var value = Value(row, column.FieldName);
            // DateTime values always show in this fixed format in this stub, while DevExpress
            // formats them by the column's DisplayFormat and the current culture.
            return value is DateTime time ? time.ToString("yyyy-MM-dd HH:mm:ss.fff") : Convert.ToString(value);
        }

        internal int MeasureColumn(GridColumn column)
        {
            var font = _table.DefaultCellStyle.Font ?? _table.Font;
            var first = Math.Max(0, _table.FirstDisplayedScrollingRowIndex);
            var texts = _rows.Skip(first).Take(Math.Max(_table.DisplayedRowCount(true), 1) + 1).Select(r => DisplayText(r, column));
            var width = texts.Select(t => TextRenderer.MeasureText(t, font).Width).DefaultIfEmpty(0).Max();
            var header = TextRenderer.MeasureText(column.FieldName ?? string.Empty, _table.ColumnHeadersDefaultCellStyle.Font ?? font).Width + 20;
            return Math.Max(width + _table.DefaultCellStyle.Padding.Horizontal + 8, header);
        }

        internal void OnCellValueNeeded(DataGridViewCellValueEventArgs e)
        {
            if (e.RowIndex < _rows.Count)
            {
                e.Value = DisplayText(_rows[e.RowIndex], (GridColumn)_table.Columns[e.ColumnIndex].Tag);
            }
        }

        internal void OnCellFormatting(DataGridViewCellFormattingEventArgs e)
        {
            // This runs for every cell the DataGridView formats, so RowStyle is raised once for
            // each cell of a row, not once per row as in DevExpress, and a handler must give the
            // same answer each time.
            var args = new RowStyleEventArgs(e.RowIndex);
            RowStyle?.Invoke(this, args);
            if (!args.Appearance.BackColor.IsEmpty)
            {
                e.CellStyle.BackColor = args.Appearance.BackColor;
                if (args.HighPriority)
                {
                    e.CellStyle.SelectionBackColor = args.Appearance.BackColor;
                }
            }
        }

        internal void OnRowPostPaint(DataGridViewRowPostPaintEventArgs e)
        {
            var args = new RowIndicatorCustomDrawEventArgs(e.RowIndex);
            CustomDrawRowIndicator?.Invoke(this, args);
            if (!string.IsNullOrEmpty(args.Info.DisplayText))
            {
                var bounds = new Rectangle(e.RowBounds.Left, e.RowBounds.Top, _table.RowHeadersWidth - 4, e.RowBounds.Height);
                TextRenderer.DrawText(e.Graphics, args.Info.DisplayText, _table.Font, bounds, SystemColors.ControlText,
                    TextFormatFlags.Right | TextFormatFlags.VerticalCenter);
            }
        }

        internal void OnSelectionChanged()
        {
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
        }

        /// <summary>
        /// Raises MouseDown; unless a handler marked it Handled, a single click on a header sorts
        /// by that column, switching between ascending and descending. Returns whether it was
        /// handled.
        /// </summary>
        internal bool OnMouseDown(DXMouseEventArgs e)
        {
            MouseDown?.Invoke(this, e);
            if (e.Handled)
            {
                return true;
            }

            var hit = CalcHitInfo(e.Location);
            if (hit.InColumn && e.Clicks == 1 && e.Button == MouseButtons.Left)
            {
                // A click always sorts by this column alone and switches only between ascending
                // and descending, while DevExpress adds the column to the sort on a Shift click
                // and clears its sort on a Ctrl click.
                var order = hit.Column.SortOrder == ColumnSortOrder.Ascending ? ColumnSortOrder.Descending : ColumnSortOrder.Ascending;
                BeginDataUpdate();
                ClearSorting();
                hit.Column.SortOrder = order;
                EndDataUpdate();
            }

            return false;
        }

        private sealed class ValueComparer : IComparer<object>
        {
            public static readonly ValueComparer Instance = new ValueComparer();

            public int Compare(object x, object y)
            {
                return Comparer.DefaultInvariant.Compare(x, y);
            }
        }

        /// <summary>
        /// The DataGridView that shows the rows of its view.
        /// </summary>
        private sealed class GridTable : DataGridView
        {
            private readonly GridView _view;
            private DateTime _lastDown;
            private Point _lastDownAt;
            private int _clicks;

            public GridTable(GridView view)
            {
                _view = view;
                Dock = DockStyle.Fill;
                VirtualMode = true;
                ReadOnly = true;
                AllowUserToAddRows = false;
                AllowUserToDeleteRows = false;
                AllowUserToResizeRows = false;
                SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                MultiSelect = true;
                RowHeadersWidth = 60;
                BackgroundColor = SystemColors.Window;
                CellValueNeeded += (s, e) => _view.OnCellValueNeeded(e);
                CellFormatting += (s, e) => _view.OnCellFormatting(e);
                RowPostPaint += (s, e) => _view.OnRowPostPaint(e);
                SelectionChanged += (s, e) => _view.OnSelectionChanged();
                CurrentCellChanged += (s, e) => Invalidate();
                // Only a double click in a row, its header cell included, raises the GridControl's
                // DoubleClick here, while DevExpress raises it for any part of the grid, column
                // headers and empty area too.
                CellDoubleClick += (s, e) =>
                {
                    if (e.RowIndex >= 0)
                    {
                        _view.GridControl?.RaiseDoubleClick();
                    }
                };
            }

            /// <summary>
            /// The table places its scroll bars at layout, which it misses while it is moved
            /// hidden, as into a tab page that is not open.
            /// </summary>
            protected override void OnVisibleChanged(EventArgs e)
            {
                base.OnVisibleChanged(e);
                if (Visible)
                {
                    PerformLayout();
                }
            }

            protected override void OnMouseDown(MouseEventArgs e)
            {
                var now = DateTime.Now;
                var near = Math.Abs(e.X - _lastDownAt.X) <= SystemInformation.DoubleClickSize.Width
                           && Math.Abs(e.Y - _lastDownAt.Y) <= SystemInformation.DoubleClickSize.Height;
                _clicks = _clicks == 1 && near && (now - _lastDown).TotalMilliseconds <= SystemInformation.DoubleClickTime ? 2 : 1;
                _lastDown = now;
                _lastDownAt = e.Location;
                var args = new DXMouseEventArgs(e.Button, Math.Max(e.Clicks, _clicks), e.X, e.Y, e.Delta);
                if (!_view.OnMouseDown(args))
                {
                    base.OnMouseDown(e);
                }
            }
        }
    }
}
