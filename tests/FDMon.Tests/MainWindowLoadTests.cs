/*
 * Tests that loading logs into the main window fills the raw grid, every report grid and chart,
 * and the environment panels. They also cover rejecting a missing file, cancelling from the wait
 * form, showing a report error and clearing. Most tests drop files through the UI helper and then
 * count rows through `Rows`. The cancel test raises the drop handler itself and waits on the wait
 * form, so it can act while the load is still running.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraCharts;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraTab;
using DevExpress.XtraVerticalGrid;
using FDMon.Controllers;
using FDMon.Parsing;
using FDMon.Views;
using Xunit;

namespace FDMon.Tests
{
    /// <summary>
    /// Loading logs into the main window: the raw grid, the reports, the environment, clearing.
    /// </summary>
    public class MainWindowLoadTests
    {
        private static int Rows(Ui ui, string grid)
        {
            // Reads the row count of the grid's main view, which counts only the rows the view
            // currently holds.
            return ((GridView)ui.Get<GridControl>(grid).MainView).DataRowCount;
        }

        [Fact]
        public void DroppedLogs_FillTheRawGridInTimeOrder()
        {
            Ui.Run(ui =>
            {
                // The files are dropped in reverse order, and the rows must still come out sorted
                // by timestamp. The 33 rows are the sum of both sample logs.
                ui.Drop(TestData.Path("b.etl"), TestData.Path("a.etl"));

                var view = ui.Get<GridView>("gridViewRawLogs");
                var rows = view.DataController.GetAllFilteredAndSortedRows().Cast<IMyEvent>().ToList();
                Assert.Equal(33, rows.Count);
                Assert.Equal(rows.Select(r => r.TimeStamp).OrderBy(t => t), rows.Select(r => r.TimeStamp));
                Assert.Equal("Session::Open", rows[0].Function);
                var detail = ui.Get<GridColumn>("colDetail");
                // After a load, the detail column is fitted to its best width plus a 30-pixel
                // margin.
                Assert.Equal(detail.GetBestWidth() + 30, detail.Width);
                Assert.True(ui.Get<XtraTabControl>("reportsTabControl").Enabled);
                Assert.True(ui.Form.Enabled);
            });
        }

        [Fact]
        public void DroppedMissingFile_IsRejected()
        {
            Ui.Run(ui =>
            {
                ui.Drop(TestData.Path("missing.etl"));

                // The missing file gives one "Invalid File Selection" message and loads no rows.
                Assert.Equal(new[] { "Invalid File Selection" }, ui.Messages);
                Assert.Equal(0, Rows(ui, "rawLogGrid"));
            });
        }

        [Fact]
        public void CancelOnTheWaitForm_StopsTheLoadAndShowsNothing()
        {
            // A large generated log keeps the background load running long enough for Cancel to be
            // pressed.
            var big = Ui.BigLog(3000);
            Ui.Run(ui =>
            {
                var data = new DataObject(DataFormats.FileDrop, new[] { big });
                // Raising the drag-drop handler directly starts the load and returns, so the test
                // can act while the work is still in progress.
                ui.Raise("FrmMain_DragDrop", new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
                WaitForm1 wait = null;
                // The test waits until the wait form is open and its private _worker field is set.
                // Pressing Cancel before then would find no worker to stop.
                ui.WaitFor(() => (wait = Application.OpenForms.OfType<WaitForm1>().FirstOrDefault()) != null
                                 && typeof(WaitForm1).GetField("_worker", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(wait) != null);
                // The main window is disabled while the load runs.
                Assert.False(ui.Form.Enabled);

                wait.Controls.OfType<Button>().Single(b => b.Text == "Cancel").PerformClick();
                // After cancelling, the window must be enabled again and the wait form closed.
                ui.WaitFor(() => ui.Form.Enabled && !Application.OpenForms.OfType<WaitForm1>().Any());

                Assert.Contains("Operation canceled", ui.Messages);
                // A cancelled load leaves the model with no lines and the raw grid empty.
                Assert.Empty(ui.Get<RawLogController>("_rawLogController").RawLogModel.RawLogLines);
                Assert.Equal(0, Rows(ui, "rawLogGrid"));
            });
        }

        [Fact]
        public void LoadedLogs_FillEveryReportGridChartAndTheEnvironment()
        {
            Ui.Run(ui =>
            {
                ui.Drop(TestData.Path("a.etl"), TestData.Path("b.etl"));

                // These counts come from the two sample logs: one call without an exit, six
                // functions among the noisiest lines, twelve finished calls, and one row in each
                // driver and frequent-call report.
                Assert.Equal(1, Rows(ui, "IncompleteCallsReportGrid"));
                Assert.Equal(6, Rows(ui, "NoisiestTraceLinesReportGrid"));
                Assert.Equal(12, Rows(ui, "longestCallsReportGrid"));
                Assert.Equal(1, Rows(ui, "longDrivCallsGrid"));
                Assert.Equal(1, Rows(ui, "frequentCallsGrid"));
                Assert.Equal(1, Rows(ui, "freqDrivMsgsGrid"));
                Assert.Equal(1, Rows(ui, "freqProcDrivCallsGrid"));
                foreach (var chart in new[] { "NoisiestTraceLinesReportChart", "longestCallsReportChart", "longDrivCallsChart", "frequentCallsChart", "freqDrivMsgsChart", "freqProcDrivCallsChart" })
                {
                    Assert.NotEmpty((IList)ui.Get<ChartControl>(chart).DataSource);
                }

                Assert.Equal(1, Rows(ui, "regKeysGridControl"));
                Assert.Equal(1, Rows(ui, "queuesGridControl"));
                Assert.Equal(1, Rows(ui, "userGridControl"));
                // There is one row per loaded file, so two here.
                Assert.Equal(2, Rows(ui, "logFileDetailsGridControl"));
                var b = ui.Get<RawLogController>("_rawLogController").ReportController.EnvironmentInfoModel.LogFileDetails[1];
                var start = new DateTime(2024, 3, 1, 12, 0, 1, DateTimeKind.Utc);
                // The second file starts at 12:00:01 UTC and runs for 129000 ticks, which is 12.9
                // ms. It is 8192 bytes long.
                Assert.Equal((8192L, start, start.AddTicks(129000), TimeSpan.FromTicks(129000)), (b.Size, b.StartTime, b.EndTime, b.Duration));
                // The endpoint control's first child is read as a DataGridView. Column 1 holds the
                // values checked here.
                var endpoint = (DataGridView)ui.Get<VGridControl>("endpointDetailsGridControl").Controls[0];
                Assert.Equal(new object[] { "2904", "8", "10.0.0.0", "10.0.19045", "x64", "2 days 5 hours" },
                    endpoint.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[1].Value));
            });
        }

        [Fact]
        public void ReportsThatFail_ShowTheError()
        {
            // A queue name with a space puts a word where the queue line's job count is read.
            var latin1 = Encoding.GetEncoding(28591);
            var log = Path.Combine(Path.GetTempPath(), "fdmon-queue.etl");
            var text = latin1.GetString(File.ReadAllBytes(TestData.Path("a.etl")));
            // "[Upload]" and "[Up lod]" are both eight characters long, so every byte after the
            // replacement stays at the same offset.
            File.WriteAllBytes(log, latin1.GetBytes(text.Replace("[Upload]", "[Up lod]")));
            Ui.Run(ui =>
            {
                ui.Drop(log);

                // The failure appears as a single "Error" message, and the window is enabled again
                // afterwards.
                Assert.Equal(new[] { "Error" }, ui.Messages);
                Assert.True(ui.Form.Enabled);
            });
        }

        [Fact]
        public void ClearLog_AsksThenEmptiesTheRawGridAndEveryReport()
        {
            Ui.Run(ui =>
            {
                ui.Drop(TestData.Path("a.etl"), TestData.Path("b.etl"));

                // Cancelling the "Clear log" prompt keeps all 33 rows.
                ui.Answer = DialogResult.Cancel;
                ui.Click("btnClearLog");
                Assert.Equal(new[] { "Clear log" }, ui.Messages);
                Assert.Equal(33, Rows(ui, "rawLogGrid"));

                ui.Answer = DialogResult.OK;
                ui.Click("btnClearLog");
                // Clearing finishes asynchronously, so the test waits for the raw grid to empty
                // before checking the report grids.
                ui.WaitFor(() => Rows(ui, "rawLogGrid") == 0);
                foreach (var grid in new[] { "IncompleteCallsReportGrid", "NoisiestTraceLinesReportGrid", "longestCallsReportGrid", "longDrivCallsGrid", "frequentCallsGrid", "freqDrivMsgsGrid", "freqProcDrivCallsGrid", "regKeysGridControl", "logFileDetailsGridControl" })
                {
                    Assert.Equal(0, Rows(ui, grid));
                }
            });
        }
    }
}
