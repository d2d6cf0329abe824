// Stand-in for the DevExpress data layer types that the grid uses: sort orders, selection events,
// the grid's data controller and the instant feedback source.
using System;
using System.Collections;
using System.ComponentModel;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.Data
{
    public enum ColumnSortOrder
    {
        None,
        Ascending,
        Descending
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class SelectionChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The rows of a grid view as it shows them: filtered and sorted, a row handle being the row's
    /// index in that order.
    /// </summary>
    public class GridDataController
    {
        private readonly GridView _view;

        internal GridDataController(GridView view)
        {
            _view = view;
        }

        public bool IsReady => !_view.IsAsyncInProgress;

        public object GetRow(int rowHandle)
        {
            return _view.GetRow(rowHandle);
        }

        public IList GetAllFilteredAndSortedRows()
        {
            return new ArrayList(_view.VisibleRows);
        }
    }
}

namespace DevExpress.Data.PLinq
{
    public delegate void GetEnumerableEventHandler(object sender, GetEnumerableEventArgs e);

    public class GetEnumerableEventArgs : EventArgs
    {
        public IEnumerable Source { get; set; }
    }

    /// <summary>
    /// Hands a grid its rows when the grid asks for them (GetEnumerable), sorted by DefaultSorting
    /// ("Field ASC, Other DESC") until the user sorts otherwise.
    /// </summary>
    public class PLinqInstantFeedbackSource : Component
    {
        public event GetEnumerableEventHandler GetEnumerable;

        public string DefaultSorting { get; set; }

        internal bool IsDisposed { get; private set; }

        internal IEnumerable RequestRows()
        {
            var args = new GetEnumerableEventArgs();
            GetEnumerable?.Invoke(this, args);
            return args.Source;
        }

        protected override void Dispose(bool disposing)
        {
            IsDisposed = true;
            GetEnumerable = null;
            base.Dispose(disposing);
        }
    }
}

namespace DevExpress.Utils
{
    /// <summary>
    /// Mouse arguments that a handler marks Handled to stop the control's own action.
    /// </summary>
    public class DXMouseEventArgs : System.Windows.Forms.MouseEventArgs
    {
        public DXMouseEventArgs(System.Windows.Forms.MouseButtons button, int clicks, int x, int y, int delta)
            : base(button, clicks, x, y, delta)
        {
        }

        public bool Handled { get; set; }
    }
}
