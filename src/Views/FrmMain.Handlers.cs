/*
 * Event handlers of the main form connect the parsing controller, its report models and the
 * DevExpress grids and charts. Report models raise PropertyChanged, and each handler rebinds the
 * matching grid, and often a chart, on the UI thread, since the event may arrive from another
 * thread. The raw log grid reads RawLogModel.RawLogLines through a PLINQ instant feedback source
 * that is rebuilt for every load, and its column widths are fitted once the asynchronous load
 * settles. A BackgroundWorker runs the parse, sends progress to the splash wait form and
 * re-enables the form when it ends. Filtered or selected rows can be copied into closable tabs,
 * and filters are saved or loaded through _filterController.
 */
using DevExpress.Data;
using DevExpress.Data.PLinq;
using DevExpress.Utils;
using DevExpress.XtraSplashScreen;
using DevExpress.XtraCharts;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraTab;
using FDMon.Parsing;
using FDMon.Properties;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using FDMon.Controllers;

namespace FDMon.Views
{
    public partial class FrmMain : XtraForm
    {
        private void LongestDriverCallsModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // nameof on a member chain yields only the last name, here "LongestDriverCalls", so
            // every other property change on the model is ignored.
            if (e.PropertyName != nameof(_rawLogController.ReportController.LongestDriverCallsModel.LongestDriverCalls))
            {
                return;
            }
            // Off the UI thread the assignment is queued with BeginInvoke, and the lambda reads
            // the collection when it runs rather than when the event fired, so it binds the newest
            // value.
            if (longDrivCallsGrid.InvokeRequired)
            {
                longDrivCallsGrid.BeginInvoke(new MethodInvoker(() => { longDrivCallsGrid.DataSource = _rawLogController.ReportController.LongestDriverCallsModel.LongestDriverCalls; }));
            }
            else
            {
                longDrivCallsGrid.DataSource = _rawLogController.ReportController.LongestDriverCallsModel.LongestDriverCalls;
            }
            // The chart is checked and marshalled on its own, so the grid and the chart end up
            // bound to the same collection.
            if (longDrivCallsChart.InvokeRequired)
            {
                longDrivCallsChart.BeginInvoke(new MethodInvoker(() => { longDrivCallsChart.DataSource = _rawLogController.ReportController.LongestDriverCallsModel.LongestDriverCalls; }));
            }
            else
            {
                longDrivCallsChart.DataSource = _rawLogController.ReportController.LongestDriverCallsModel.LongestDriverCalls;
            }
        }

        /// <summary>
        /// Same pattern as the driver call handler: only the NoisiestTraceLines change counts, and
        /// the grid and the chart each get the list on the UI thread.
        /// </summary>
        private void NoisiestTraceLinesModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(_rawLogController.ReportController.NoisiestTraceLinesModel.NoisiestTraceLines))
            {
                return;
            }
            if (NoisiestTraceLinesReportGrid.InvokeRequired)
            {
                NoisiestTraceLinesReportGrid.BeginInvoke(new MethodInvoker(() =>
                    {
                        NoisiestTraceLinesReportGrid.DataSource = _rawLogController.ReportController.NoisiestTraceLinesModel.NoisiestTraceLines;
                    }));
            }
            else
            {
                NoisiestTraceLinesReportGrid.DataSource = _rawLogController.ReportController.NoisiestTraceLinesModel.NoisiestTraceLines;
            }
            if (NoisiestTraceLinesReportChart.InvokeRequired)
            {
                NoisiestTraceLinesReportChart.BeginInvoke(new MethodInvoker(() =>
                {
                    NoisiestTraceLinesReportChart.DataSource = _rawLogController.ReportController.NoisiestTraceLinesModel.NoisiestTraceLines;
                }));
            }
            else
            {
                NoisiestTraceLinesReportChart.DataSource = _rawLogController.ReportController.NoisiestTraceLinesModel.NoisiestTraceLines;
            }
        }

        /// <summary>
        /// This report has only a grid and no chart, so there is a single UI-thread assignment.
        /// </summary>
        private void IncompleteCallsModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(_rawLogController.ReportController.IncompleteCallsModel.IncompleteCalls))
            {
                return;
            }
            if (IncompleteCallsReportGrid.InvokeRequired)
            {
                IncompleteCallsReportGrid.BeginInvoke(new MethodInvoker(() =>
                    {
                        IncompleteCallsReportGrid.DataSource = _rawLogController.ReportController.IncompleteCallsModel.IncompleteCalls;
                    }));
            }
            else
            {
                IncompleteCallsReportGrid.DataSource = _rawLogController.ReportController.IncompleteCallsModel.IncompleteCalls;
            }
        }

        /// <summary>
        /// Rebinds the longest calls grid and chart when LongestCalls is replaced, marshalling each
        /// to the UI thread if needed.
        /// </summary>
        private void LongestCallsModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(_rawLogController.ReportController.LongestCallsModel.LongestCalls))
            {
                return;
            }
            if (longestCallsReportGrid.InvokeRequired)
            {
                longestCallsReportGrid.BeginInvoke(new MethodInvoker(() => { longestCallsReportGrid.DataSource = _rawLogController.ReportController.LongestCallsModel.LongestCalls; }));
            }
            else
            {
                longestCallsReportGrid.DataSource = _rawLogController.ReportController.LongestCallsModel.LongestCalls;
            }
            if (longestCallsReportChart.InvokeRequired)
            {
                longestCallsReportChart.BeginInvoke(new MethodInvoker(() => { longestCallsReportChart.DataSource = _rawLogController.ReportController.LongestCallsModel.LongestCalls; }));
            }
            else
            {
                longestCallsReportChart.DataSource = _rawLogController.ReportController.LongestCallsModel.LongestCalls;
            }
        }

        /// <summary>
        /// Rebinds the frequent calls grid and chart when FrequentCalls is replaced.
        /// </summary>
        private void FrequentCallsModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(_rawLogController.ReportController.FrequentCallsModel.FrequentCalls))
            {
                return;
            }
            if (frequentCallsGrid.InvokeRequired)
            {
                frequentCallsGrid.BeginInvoke(new MethodInvoker(() => { frequentCallsGrid.DataSource = _rawLogController.ReportController.FrequentCallsModel.FrequentCalls; }));
            }
            else
            {
                frequentCallsGrid.DataSource = _rawLogController.ReportController.FrequentCallsModel.FrequentCalls;
            }
            if (frequentCallsChart.InvokeRequired)
            {
                frequentCallsChart.BeginInvoke(new MethodInvoker(() => { frequentCallsChart.DataSource = _rawLogController.ReportController.FrequentCallsModel.FrequentCalls; }));
            }
            else
            {
                frequentCallsChart.DataSource = _rawLogController.ReportController.FrequentCallsModel.FrequentCalls;
            }
        }

        /// <summary>
        /// Rebinds the frequent driver messages grid and chart when FrequentDriverMessages is
        /// replaced.
        /// </summary>
        private void FrequentDriverMessagesModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(_rawLogController.ReportController.FrequentDriverMessagesModel.FrequentDriverMessages))
            {
                return;
            }
            if (freqDrivMsgsGrid.InvokeRequired)
            {
                freqDrivMsgsGrid.BeginInvoke(new MethodInvoker(() => { freqDrivMsgsGrid.DataSource = _rawLogController.ReportController.FrequentDriverMessagesModel.FrequentDriverMessages; }));
            }
            else
            {
                freqDrivMsgsGrid.DataSource = _rawLogController.ReportController.FrequentDriverMessagesModel.FrequentDriverMessages;
            }
            if (freqDrivMsgsChart.InvokeRequired)
            {
                freqDrivMsgsChart.BeginInvoke(new MethodInvoker(() => { freqDrivMsgsChart.DataSource = _rawLogController.ReportController.FrequentDriverMessagesModel.FrequentDriverMessages; }));
            }
            else
            {
                freqDrivMsgsChart.DataSource = _rawLogController.ReportController.FrequentDriverMessagesModel.FrequentDriverMessages;
            }
        }

        private void EnvironmentInfoModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Each environment property feeds exactly one grid; a property name with no case falls
            // through the switch and changes nothing.
            switch (e.PropertyName)
            {
                case nameof(_rawLogController.ReportController.EnvironmentInfoModel.RegKeys):
                    if (regKeysGridControl.InvokeRequired)
                    {
                        regKeysGridControl.BeginInvoke(new MethodInvoker(() =>
                        {
                            regKeysGridControl.DataSource = _rawLogController.ReportController.EnvironmentInfoModel.RegKeys;
                        }));
                    }
                    else
                    {
                        regKeysGridControl.DataSource = _rawLogController.ReportController.EnvironmentInfoModel.RegKeys;
                    }
                    break;
                case nameof(_rawLogController.ReportController.EnvironmentInfoModel.Queues):
                    if (queuesGridControl.InvokeRequired)
                    {
                        queuesGridControl.BeginInvoke(new MethodInvoker(() =>
                        {
                            queuesGridControl.DataSource = _rawLogController.ReportController.EnvironmentInfoModel.Queues;
                        }));
                    }
                    else
                    {
                        queuesGridControl.DataSource = _rawLogController.ReportController.EnvironmentInfoModel.Queues;
                    }
                    break;
                case nameof(_rawLogController.ReportController.EnvironmentInfoModel.UserInfo):
                    if (userGridControl.InvokeRequired)
                    {
                        userGridControl.BeginInvoke(new MethodInvoker(() =>
                        {
                            userGridControl.DataSource = _rawLogController.ReportController.EnvironmentInfoModel.UserInfo;
                        }));
                    }
                    else
                    {
                        userGridControl.DataSource = _rawLogController.ReportController.EnvironmentInfoModel.UserInfo;
                    }
                    break;
                // LoggingInfo goes to the endpoint details grid, the one case where the grid name
                // differs from the property name.
                case nameof(_rawLogController.ReportController.EnvironmentInfoModel.LoggingInfo):
                    if (endpointDetailsGridControl.InvokeRequired)
                    {
                        endpointDetailsGridControl.BeginInvoke(new MethodInvoker(() =>
                        {
                            endpointDetailsGridControl.DataSource = _rawLogController.ReportController.EnvironmentInfoModel.LoggingInfo;
                        }));
                    }
                    else
                    {
                        endpointDetailsGridControl.DataSource = _rawLogController.ReportController.EnvironmentInfoModel.LoggingInfo;
                    }
                    break;
                case nameof(_rawLogController.ReportController.EnvironmentInfoModel.LogFileDetails):
                    if (logFileDetailsGridControl.InvokeRequired)
                    {
                        logFileDetailsGridControl.BeginInvoke(new MethodInvoker(() =>
                        {
                            logFileDetailsGridControl.DataSource = _rawLogController.ReportController.EnvironmentInfoModel.LogFileDetails;
                        }));
                    }
                    else
                    {
                        logFileDetailsGridControl.DataSource = _rawLogController.ReportController.EnvironmentInfoModel.LogFileDetails;
                    }
                    break;
            } 
        }

        /// <summary>
        /// BeginUpdate and EndUpdate enclose the source swap, so the grid repaints once at the end
        /// and not at each step.
        /// </summary>
        private void UpdateRawLogGrid()
        {
            rawLogGrid.BeginUpdate();
            try
            {
                // On later loads the old feedback source is disposed and detached first, so the
                // grid never holds a disposed source; on the first load there is nothing to
                // release.
                if (!_isFirstLoad)
                {
                    _pLinqInstantFeedbackSource?.Dispose();
                    _pLinqInstantFeedbackSource = null;
                    rawLogGrid.DataSource = null;
                }
                // A fresh source is made for each load, and the data only arrives when the grid
                // raises GetEnumerable, so the rows are sorted by TimeStamp ascending from the
                // start.
                _pLinqInstantFeedbackSource = new PLinqInstantFeedbackSource { DefaultSorting = "TimeStamp ASC" };
                _pLinqInstantFeedbackSource.GetEnumerable += PLinqInstantFeedbackSource_GetEnumerable;

                rawLogGrid.DataSource = _pLinqInstantFeedbackSource;
            }
            finally
            {
                rawLogGrid.EndUpdate();
                // The steps in finally run even if binding throws, so the tab is enabled and the
                // width-fitting state is reset in either case.
                tabRawLog.PageEnabled = true;
                // This flag and the zeroed counter make gridViewRawLogs_AsyncCompleted fit the
                // column widths once, and only after this new source has finished loading.
                _isNewDataSourceLoad = true;
                _asyncLoadFireCount = 0;
                // The handler takes itself off again after fitting the widths, so each call here
                // adds one subscription for that load.
                gridViewRawLogs.AsyncCompleted += gridViewRawLogs_AsyncCompleted;
                if (!_isFirstLoad)
                {
                    // Only reloads force a collection, since they are the loads that leave a
                    // released source and its rows behind.
                    ClearLargeUiObjectsFromMemory();
                }
                else
                {
                    _isFirstLoad = false;
                }
            }
        }

        private void gridViewRawLogs_CustomDrawRowIndicator(object sender,
            RowIndicatorCustomDrawEventArgs e)
        {
            // Only indicator cells of data rows are numbered; group rows have negative handles and
            // keep their default text, so the first data row shows "0".
            if (e.Info.IsRowIndicator)
            {
                if (e.RowHandle >= 0)
                {
                    e.Info.DisplayText = e.RowHandle.ToString();
                }
            }
        }

        /// <summary>
        /// Runs when the instant feedback source needs its data; it hands over the parsed lines and
        /// leaves the querying, sorting and paging to the source.
        /// </summary>
        private void PLinqInstantFeedbackSource_GetEnumerable(object sender, GetEnumerableEventArgs e)
        {
            e.Source = _rawLogController.RawLogModel.RawLogLines;
            if (!_isFirstLoad)
            {
                ClearLargeUiObjectsFromMemory();
            }
        }

        /// <summary>
        /// Copies the current raw log view into a new closable tab, either as a snapshot of the
        /// rows that pass the filter or as the selected rows.
        /// </summary>
        private void ShowFilterInNewTab(FilterType filterType)
        {
            GridControl grid = new GridControl();
            GridView view = new GridView();
            Color headerColor = CreateRandomColor();
            string tabName = "Filter";
            // The filter text becomes the tab tooltip, and the multi-select case below replaces it
            // with fixed text.
            string tabToolTip = gridViewRawLogs.ActiveFilterString;
            // The counter is raised before use, so the numbers start at 1 and each tab name stays
            // distinct: the third tab is "tab3" with the text "Filter 3" or "Selection 3".
            _filterTabCount++;
            // Assign with cleanLayout copies the columns and settings of the main view without
            // bringing along its data binding.
            view.Assign(gridViewRawLogs, cleanLayout: true);
            grid.MainView = view;
            view.GridControl = grid;
            switch (filterType)
            {
                case FilterType.Filtering:
                    // GetAllFilteredAndSortedRows returns the rows as they stand now, so later
                    // changes to the main filter do not change this tab.
                    grid.DataSource = gridViewRawLogs.DataController.GetAllFilteredAndSortedRows();
                    break;
                case FilterType.MultiSelect:
                {
                    tabName = "Selection";
                    tabToolTip = "Multiline selection";
                    var selectedRows = new System.Collections.ArrayList();
                    foreach (var rowHandle in gridViewRawLogs.GetSelectedRows())
                    {
                        // Negative handles belong to group rows, which have no data object, so
                        // only real rows are copied.
                        if (rowHandle >= 0)
                        {
                            selectedRows.Add(gridViewRawLogs.GetRow(rowHandle));
                        }
                    }
                    
                    try
                    {
                        grid.BeginUpdate();
                    }
                    finally
                    {
                        grid.DataSource = selectedRows;
                        grid.EndUpdate();
                    }

                    break;
                }
            }
            // The grid fills the tab page it is added to below.
            grid.Dock = DockStyle.Fill;
            var tabPage = new XtraTabPage
            {
                Name = $"tab{_filterTabCount}",
                Text = tabName + " " + _filterTabCount,
                ShowCloseButton = DefaultBoolean.True,
                Tooltip = tabToolTip,
                Appearance =
                {
                    Header =
                    {
                        BackColor = headerColor
                    },
                    HeaderActive =
                    {
                        BackColor = headerColor
                    }
                }
            };
            Controls.Add(grid);
            tabPage.Controls.Add(grid);
            masterTabControl.TabPages.Add(tabPage);
            masterTabControl.CloseButtonClick += masterTabControl_CloseButtonClick;

            // The new view highlights its focused row just as the main view does.
            view.RowStyle += FilterView_RowStyle;
        }

        /// <summary>
        /// Picks each RGB channel at random for a tab header color, so each filter tab can be told
        /// apart.
        /// </summary>
        private Color CreateRandomColor()
        {
            var rnd = new Random();
            return Color.FromArgb(rnd.Next(255), rnd.Next(255), rnd.Next(255));
        }

        /// <summary>
        /// The focused row turns SteelBlue, and HighPriority lets that color win over other
        /// appearance rules; every other row gets Color.Empty and keeps its usual look.
        /// </summary>
        private void FilterView_RowStyle(object sender, RowStyleEventArgs e)
        {
            var view = sender as GridView;
            if (view == null || e.RowHandle == view.FocusedRowHandle)
            {
                e.Appearance.BackColor = Color.SteelBlue;
                e.HighPriority = true;
            }
            else
            {
                e.Appearance.BackColor = Color.Empty;
            }
        }

        /// <summary>
        /// Searches forward from the row after the focused one for the first event whose Detail or
        /// Function contains val, ignoring case, and returns its index, with int.MinValue standing
        /// for both "not found" and "still loading".
        /// </summary>
        private int GetRowHandleByColumnValue(string val)
        {
            // Starting one past the focused row lets repeated calls step through the matches
            // instead of finding the same row again.
            var startSearchIndex = gridViewRawLogs.FocusedRowHandle + 1;
            if (gridViewRawLogs
                .IsAsyncInProgress)
            {
                return int.MinValue; //AsyncInProgress    
            }
            // For example, with row 4 focused and val "Open", rows 5 onward are checked, and a row
            // 7 whose Function is "DeviceOpen" lowers to "deviceopen", contains "open" and returns
            // 7.
            for (var i = startSearchIndex; i < gridViewRawLogs.DataRowCount; i++)
            {
                // The data controller can stop being ready in the middle of the loop while the
                // instant source is busy, so readiness is checked before every row.
                if (!gridViewRawLogs
                    .DataController
                    .IsReady)
                {
                    return int.MinValue; //AsyncInProgress     
                }
                // Rows that are not MyEvent objects are skipped instead of ending the search.
                if (!(gridViewRawLogs
                        .DataController
                        .GetRow(i) is MyEvent myEvent))
                {
                    continue;
                }
                var detail = myEvent.Detail.ToLower();
                var function = myEvent.Function.ToLower();
                // Detail is checked before Function, but either match returns the same index.
                if(detail.Contains(val.ToLower()))
                {
                    return i;
                }
                if (function.Contains(val.ToLower()))
                {
                    return i;
                }
            }
            return int.MinValue;
        }
        
        private void MainGridView_RowStyle(object sender, RowStyleEventArgs e)
        {
            // Only the focused row is styled here; every other row keeps the grid's own
            // appearance.
            if (e.RowHandle != gridViewRawLogs.FocusedRowHandle)
                return;
            e.Appearance.BackColor = Color.SteelBlue;
            // For a better view, use the HighPriority property.
            e.HighPriority = true;
        }

        /// <summary>
        /// Best-fits every column, then gives Detail and Function 30 pixels beyond their best
        /// width, so a best width of 200 becomes 230.
        /// </summary>
        private void AdjustColumnsWidth()
        {
            gridViewRawLogs.BestFitColumns();
            colDetail.Width = colDetail.GetBestWidth() + 30;
            colFunction.Width = colFunction.GetBestWidth() + 30;
        }

        /// <summary>
        /// Every firing is counted, but the widths are fitted only on the second firing after
        /// UpdateRawLogGrid set up a new source; then the handler unsubscribes and clears the flag,
        /// so later async loads such as scrolling do not resize the columns.
        /// </summary>
        private void gridViewRawLogs_AsyncCompleted(object sender, EventArgs e)
        {
            _asyncLoadFireCount++;
            if (!_isNewDataSourceLoad) return;
            if (_asyncLoadFireCount < 2) return;
            gridViewRawLogs.AsyncCompleted -= gridViewRawLogs_AsyncCompleted;
            AdjustColumnsWidth();
            _isNewDataSourceLoad = false;
        }

        private void btnOpenFilterEditor_Click(object sender, EventArgs e)
        {
            OpenFilterEditor();
        }

        private void btnAdjustColumnsWidth_Click(object sender, EventArgs e)
        {
            AdjustColumnsWidth();
        }

        private void btnShowGroupPanel_Click(object sender, EventArgs e)
        {
            // Flips whether the drag-to-group panel is shown above the raw log grid.
            gridViewRawLogs.OptionsView.ShowGroupPanel = !gridViewRawLogs.OptionsView.ShowGroupPanel;
        }

        private void btnShowFindPanel_Click(object sender, EventArgs e)
        {
            // Flips whether the grid's find panel is shown.
            gridViewRawLogs.FindPanelVisible = !gridViewRawLogs.FindPanelVisible;
        }
        
        private void btnAdvancedSearchOption_Click(object sender, EventArgs e)
        {
            
        }

        private void btnShowFilterInNewTab_Click(object sender, EventArgs e)
        {
            ShowFilterInNewTab(FilterType.Filtering);
        }

        private void btnImportFilter_Click(object sender, EventArgs e)
        {
            // Reading and applying the filter is left to the filter controller.
            _filterController.GetFilter();
        }

        /// <summary>
        /// The same 5-pixel padding goes on the four environment report grids.
        /// </summary>
        private void SetGridCellPadding()
        {
            userGridView.UserCellPadding = new Padding(5);
            logFileDetailsGridView.UserCellPadding = new Padding(5);
            queuesGridView.UserCellPadding = new Padding(5);
            regKeysGridView.UserCellPadding = new Padding(5);
        }

        private static void ClearLargeUiObjectsFromMemory()
        {
            // CompactOnce makes the next blocking full collection also compact the large object
            // heap, and the runtime then resets the setting, so each call compacts only once.
            System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
            GC.Collect();
        }

        /// <summary>
        /// Runs on the worker thread: the wait form first gets the worker so its cancel action can
        /// reach it, and then the parse runs with the same DoWorkEventArgs, which carry
        /// cancellation back to RunWorkerCompleted.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            SplashScreenManager.Default.SendCommand(WaitForm1.WaitFormCommand.SetCancelationWorker, (BackgroundWorker)sender);
            _rawLogController.StartParsing((BackgroundWorker)sender, e);
        }

        private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Percent and the UserState text go to the wait form as two separate commands, so the
            // bar and the description update together on each report.
            SplashScreenManager.Default.SendCommand(WaitForm1.WaitFormCommand.SetProgress, e.ProgressPercentage);
            SplashScreenManager.Default.SendCommand(WaitForm1.WaitFormCommand.SetDescription, e.UserState);
        }

        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The form is re-enabled before the outcome is handled, whatever the outcome, so the
            // user never ends up with a locked form.
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(() => { Enabled = true; }));
            }
            else
            {
                Enabled = true;
            }

            if (e.Cancelled)
            {
                // On cancel, the wait form stays open until the user confirms the message, and is
                // closed only when OK is clicked.
                if (XtraMessageBox.Show("Click OK to return", "Operation canceled", MessageBoxButtons.OK) ==
                    DialogResult.OK)
                {
                    SplashScreenManager.CloseForm();
                }
            }
            else if (e.Error != null)
            {
                // A failure in the worker is shown, not passed over with partial or empty data.
                SplashScreenManager.CloseForm();
                XtraMessageBox.Show(e.Error.Message, @"Error", MessageBoxButtons.OK);
            }
            else
            {
                SplashScreenManager.CloseForm();
                // The reports tabs become usable only when the parse gave at least one line, so an
                // empty log leaves them disabled.
                reportsTabControl.Enabled = _rawLogController.RawLogModel.RawLogLines.Any();
            }
        }

        private void btnMultiSelectInNewTab_Click(object sender, EventArgs e)
        {
            ShowFilterInNewTab(FilterType.MultiSelect);
        }

        private void gridViewRawLogs_SelectionChanged(object sender, SelectionChangedEventArgs e) 
        {
            // Both actions need at least one selected row.
            btnMultiSelectInNewTab.Enabled = gridViewRawLogs.GetSelectedRows().Any();
            barButtonItemCopySelectedLines.Enabled = gridViewRawLogs.GetSelectedRows().Length > 0;
            if (gridViewRawLogs.GetSelectedRows().Length > 0)
            {
                // The stored handles are replaced when the selection count differs from the stored
                // count and cleared when it matches, so 3 stored handles and a new 3-row selection
                // leave an empty array.
                if (gridViewRawLogs.GetSelectedRows().Length != _multiSelectRows.Length)
                {
                    _multiSelectRows = gridViewRawLogs.GetSelectedRows();
                }
                else
                {
                    _multiSelectRows = new int[0];
                }
            }
        }

        private void cmbImportFilter_Properties_Closed(object sender, ClosedEventArgs e)
        {
            // A null or empty choice leaves the active filter as it was; any other value is
            // applied directly as the filter string.
            if (cmbImportFilter.EditValue == null || (string)cmbImportFilter.EditValue == string.Empty)
            {
                return;
            }
            gridViewRawLogs.ActiveFilterString = (string)cmbImportFilter.EditValue;
        }

        private void gridViewRawLogs_ColumnFilterChanged(object sender, EventArgs e)
        {
            // Any() on a string is true once it has at least one character, so these actions are
            // enabled only while a filter is active.
            btnShowFilterInNewTab.Enabled = gridViewRawLogs.ActiveFilterString.Any();
            barButtonItemOpenInNewTab.Enabled = gridViewRawLogs.ActiveFilterString.Any();
            btnExportFilter.Enabled = gridViewRawLogs.ActiveFilterString.Any();
            btnDropDownSaveFilter.Enabled = gridViewRawLogs.ActiveFilterString.Any();
            // The row handles stored by the selection handler are selected again after the filter
            // changes the visible rows.
            foreach (var multiSelectRow in _multiSelectRows)
            {
                gridViewRawLogs.SelectRow(multiSelectRow);
            }
        }

        private void btnExportFilter_Click(object sender, EventArgs e)
        {
            // Saves the filter string that is active now.
            _filterController.SaveFilter(gridViewRawLogs.ActiveFilterString);
        }

        private void barButtonItemOpenInNewTab_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            ShowFilterInNewTab(FilterType.Filtering);
        }

        private void cmbImportFilter_EditValueChanged(object sender, EventArgs e)
        {

        }
      
        private void barButtonItemAbout_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            AboutBox frmAbout = new AboutBox();
            frmAbout.ShowDialog();
        }

        private void gridViewRawLogs_MouseDown(object sender, MouseEventArgs e)
        {
            // Only the grid view that raised the event is handled; any other sender is ignored.
            if (!(sender is GridView view)) { return; }

            GridHitInfo hitInfo = view.CalcHitInfo(e.Location);
            // Marking a single left click on a column header as handled stops the grid's own click
            // sorting, so only the double click below sorts.
            if (hitInfo.InColumn && e.Clicks == 1 && e.Button == MouseButtons.Left)
            {
                ((DXMouseEventArgs)e).Handled = true;
            }
            if (hitInfo.InColumn && e.Clicks == 2 && e.Button == MouseButtons.Left)
            {
                GridColumn column = hitInfo.Column;

                // BeginDataUpdate and EndDataUpdate group the clear and the new sort, so the data
                // is sorted once instead of twice.
                gridViewRawLogs.BeginDataUpdate();
                // The old order is read before sorting is cleared, so only the double-clicked column
                // stays sorted and it switches between ascending and descending.
                var sortOrder = column.SortOrder;
                view.ClearSorting();
                // The order cycles None to Ascending, Ascending to Descending and Descending back
                // to Ascending.
                if (sortOrder == ColumnSortOrder.None || sortOrder == ColumnSortOrder.Descending)
                {
                    column.SortOrder = ColumnSortOrder.Ascending;
                }
                else
                {
                    column.SortOrder = ColumnSortOrder.Descending;
                }
                gridViewRawLogs.EndDataUpdate();
            }

        }

        private void barButtonItemCopySelectedLines_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // Copies the selected rows of the raw log view to the clipboard.
            gridViewRawLogs.CopyToClipboard();
        }

        private void rawLogGrid_DoubleClick(object sender, EventArgs e)
        {
            // Double-clicking adds the focused row to the current selection.
            gridViewRawLogs.SelectRow(gridViewRawLogs.FocusedRowHandle);
        }

        protected override void Dispose(bool disposing)
        {
            // The designer's components are disposed only on an explicit Dispose, not from a
            // finalizer, before the base form cleans up.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
