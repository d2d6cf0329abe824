/*
 * Tests for the main window's raw log grid and its tools: the filter editor, the find and group
 * panels, column fitting, header sorting, row numbers and focus colour, copying the selected rows,
 * PDF export, the grid layout kept between runs, and the about box. Each test loads the same two
 * sample logs through `Load` and reads the result back through `Shown`, which returns the rows in
 * the order the grid shows them. `PressHeader` presses the mouse on a column header, either on its
 * text or on its right edge, and the tests rely on the order of those presses.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using FDMon.Parsing;
using FDMon.Views;
using Xunit;

namespace FDMon.Tests
{
    /// <summary>
    /// The raw grid's tools, the PDF export, the layout kept between starts and the about box.
    /// </summary>
    public class MainWindowGridTests
    {
        /// <summary>
        /// Returns the rows left after the active filter and sort, in display order, so asserts
        /// match what the user sees rather than the order of the data source.
        /// </summary>
        private static List<IMyEvent> Shown(Ui ui)
        {
            return ui.RawView.DataController.GetAllFilteredAndSortedRows().Cast<IMyEvent>().ToList();
        }

        private static void Load(Ui ui)
        {
            ui.Drop(TestData.Path("a.etl"), TestData.Path("b.etl"));
        }

        private static void EditFilter(Ui ui, string filter)
        {
            // The handler is set up before the click that opens the editor. It types the filter
            // and presses OK. If the dialog is still visible after OK, the filter was rejected, so
            // the handler presses Cancel to close it and let the click return.
            ui.OnDialog("Filter Editor", dialog =>
            {
                dialog.Controls.OfType<TextBox>().Single().Text = filter;
                dialog.AcceptButton.PerformClick();
                if (dialog.Visible)
                {
                    dialog.CancelButton.PerformClick();
                }
            });
            ui.Click("btnOpenFilterEditor");
        }

        /// <summary>
        /// A press of the left button on the header of the column, as the mouse gives it.
        /// </summary>
        private static void PressHeader(Ui ui, string field, bool onItsEdge = false)
        {
            var table = ui.RawTable;
            // Row index -1 gives the rectangle of the column's header cell rather than a data
            // cell.
            var header = table.GetCellDisplayRectangle(table.Columns[field].Index, -1, false);
            // Five pixels in from the top-left corner lands on the header text. Two pixels left of
            // the right border lands on the resize edge, where a press starts a resize instead of
            // a sort.
            Ui.Press(table, onItsEdge ? header.Right - 2 : header.X + 5, header.Y + 5);
        }

        [Fact]
        public void FilterEditor_KeepsTheMatchingRowsAndRejectsAnInvalidFilter()
        {
            Ui.Run(ui =>
            {
                Load(ui);
                // Exporting a filter needs an active filter, so the button starts disabled after a
                // plain load.
                Assert.False(ui.Get<SimpleButton>("btnExportFilter").Enabled);

                EditFilter(ui, "[Level] = 'L1' OR [Level] = 'L2'");

                // Only the L2 warning and the L1 error match, in time order: "slow disk" comes
                // before "cache miss".
                Assert.Equal(new[] { "slow disk", "cache miss" }, Shown(ui).Select(r => r.Detail));
                Assert.True(ui.Get<SimpleButton>("btnShowFilterInNewTab").Enabled);
                Assert.True(ui.Get<BarButtonItem>("barButtonItemOpenInNewTab").Enabled);
                Assert.True(ui.Get<SimpleButton>("btnExportFilter").Enabled);
                Assert.True(ui.Get<BarButtonItem>("btnDropDownSaveFilter").Enabled);

                // The filter ends after the operator, so the editor rejects it.
                EditFilter(ui, "[Level] = ");

                // The test expects the rejection as one "Invalid filter" message, with the
                // previous filter and its two rows left in place.
                Assert.Equal(new[] { "Invalid filter" }, ui.Messages);
                Assert.Equal("[Level] = 'L1' OR [Level] = 'L2'", ui.RawView.ActiveFilterString);
                Assert.Equal(2, ui.RawView.DataRowCount);
            });
        }

        [Fact]
        public void PanelButtons_ShowAndHideTheFindAndGroupPanelsAndFitTheColumns()
        {
            Ui.Run(ui =>
            {
                Load(ui);
                var detail = ui.Get<GridColumn>("colDetail");
                // The column is shrunk first so that fitting has to change its width.
                detail.Width = 40;

                ui.Click("btnShowFindPanel");
                ui.Click("btnShowGroupPanel");
                Assert.True(ui.RawView.FindPanelVisible);
                Assert.True(ui.RawView.OptionsView.ShowGroupPanel);
                // A second click on each button hides its panel again; both buttons toggle.
                ui.Click("btnShowFindPanel");
                ui.Click("btnShowGroupPanel");
                Assert.False(ui.RawView.FindPanelVisible);
                Assert.False(ui.RawView.OptionsView.ShowGroupPanel);

                ui.Click("btnAdjustColumnsWidth");
                // Fitting sets each column to its best width plus a 30-pixel margin.
                Assert.Equal(detail.GetBestWidth() + 30, detail.Width);
                detail.Width = 40;
                // Resizing the window fits the columns again, so the 40-pixel width set by hand is
                // replaced by best width plus 30.
                ui.Form.Width -= 10;
                Assert.Equal(detail.GetBestWidth() + 30, detail.Width);
            });
        }

        [Fact]
        public void HeaderDoubleClick_SortsAscendingThenDescendingAndASingleClickOrTheColumnEdgeSortsNothing()
        {
            Ui.Run(ui =>
            {
                Load(ui);
                var inTimeOrder = Shown(ui).Select(r => r.LineSequence).ToList();

                // A single press must not sort; the rows keep the time order the load gave them.
                PressHeader(ui, "ThreadId");
                Assert.Equal(inTimeOrder, Shown(ui).Select(r => r.LineSequence));

                // The second press on the same header makes a double click, which sorts ascending.
                // The lowest thread in the sample is 4300.
                PressHeader(ui, "ThreadId");
                Assert.Equal(Shown(ui).Select(r => r.ThreadId).OrderBy(t => t), Shown(ui).Select(r => r.ThreadId));
                Assert.Equal(4300, Shown(ui)[0].ThreadId);

                // Another double click on the same header reverses the sort, so the highest
                // thread, 5400, comes first.
                PressHeader(ui, "ThreadId");
                PressHeader(ui, "ThreadId");
                Assert.Equal(5400, Shown(ui)[0].ThreadId);
                Assert.Equal(Shown(ui).Select(r => r.ThreadId).OrderByDescending(t => t), Shown(ui).Select(r => r.ThreadId));

                // The right edge of a header resizes the column.
                var descending = Shown(ui);
                // Two presses on the resize edge, even though they make a double click, must leave
                // the descending order unchanged.
                PressHeader(ui, "ThreadId", onItsEdge: true);
                PressHeader(ui, "ThreadId", onItsEdge: true);
                Assert.Equal(descending, Shown(ui));
            });
        }

        [Fact]
        public void RawGrid_NumbersItsRowsAndPaintsTheFocusedRowSteelBlue()
        {
            Ui.Run(ui =>
            {
                Load(ui);
                var numbers = new Dictionary<int, string>();
                var colors = new Dictionary<int, Color>();
                // These handlers record the indicator text and the high-priority back colour of
                // each row while it is painted. Rows without a forced colour are recorded as
                // Color.Empty.
                ui.RawView.CustomDrawRowIndicator += (s, e) => numbers[e.RowHandle] = e.Info.DisplayText;
                ui.RawView.RowStyle += (s, e) => colors[e.RowHandle] = e.HighPriority ? e.Appearance.BackColor : Color.Empty;
                var table = ui.RawTable;
                table.CurrentCell = table.Rows[2].Cells[0];

                using (var bitmap = new Bitmap(table.Width, table.Height))
                {
                    // Drawing into a bitmap that is thrown away forces the grid to paint every
                    // visible row, which fires the handlers above.
                    table.DrawToBitmap(bitmap, new Rectangle(Point.Empty, table.Size));
                }

                // Row numbers start at 0 and match the row handle: row 5 shows "5".
                Assert.Equal("0", numbers[0]);
                Assert.Equal("5", numbers[5]);
                // Only the focused row, index 2, gets the SteelBlue high-priority colour; its
                // neighbour at index 3 gets none.
                Assert.Equal(Color.SteelBlue, colors[2]);
                Assert.Equal(Color.Empty, colors[3]);
            });
        }

        [Fact]
        public void SelectedRows_EnableTheirActionsAndAreCopiedToTheClipboard()
        {
            Ui.Run(ui =>
            {
                Load(ui);
                var table = ui.RawTable;
                table.CurrentCell = table.Rows[1].Cells[0];
                // With the focus on row 1 but nothing selected, the copy action stays disabled.
                table.ClearSelection();
                Assert.False(ui.Get<BarButtonItem>("barButtonItemCopySelectedLines").Enabled);

                // OnCellDoubleClick is protected, so it is called through reflection to
                // double-click column 0 of row 1 as the grid would. This selects row 1.
                typeof(DataGridView).GetMethod("OnCellDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(table, new object[] { new DataGridViewCellEventArgs(0, 1) });
                // Row 0 is added to the selection, so two rows are selected.
                ui.RawView.SelectRow(0);

                Assert.Equal(new[] { 0, 1 }, ui.RawView.GetSelectedRows());
                Assert.True(ui.Get<SimpleButton>("btnMultiSelectInNewTab").Enabled);
                ui.Click("barButtonItemCopySelectedLines");
                // Exactly two lines are expected: one per selected row, tab-separated, with no
                // trailing newline.
                var lines = Clipboard.GetText().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                Assert.Equal(2, lines.Length);
                // The first field is the line sequence, 1, followed by the timestamp and the other
                // columns of the sample's first line.
                Assert.StartsWith("1\t2024-03-01 12:00:00.001\t0\t0\tL4\tEntry\t4242\t4300\t1\tsvc.exe\t", lines[0]);
                Assert.EndsWith("\tSession::Open\tenter", lines[0]);
                Assert.StartsWith("2\t", lines[1]);
            });
        }

        [Fact]
        public void ExportToPdf_WritesTheRowsAsShownAndOpensTheReader()
        {
            var folder = Path.Combine(Path.GetTempPath(), "fdmon-pdf");
            Directory.CreateDirectory(folder);
            // Putting the stub reader folder first on PATH means that opening the exported file
            // starts the stub, not a real PDF reader.
            var reader = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "stubs", "AcroRd32"));
            var path = Environment.GetEnvironmentVariable("PATH");
            var current = Environment.CurrentDirectory;
            string[] captions = null;
            try
            {
                Environment.SetEnvironmentVariable("PATH", reader + Path.PathSeparator + path);
                // The export is expected to write Log.pdf into the current directory, so the test
                // points that at a temporary folder. The finally block restores both the directory
                // and PATH.
                Environment.CurrentDirectory = folder;
                Ui.Run(ui =>
                {
                    Load(ui);
                    // The filter keeps only thread 4300, which drops the "cache miss" row of the
                    // other thread.
                    ui.RawView.ActiveFilterString = "[ThreadId] = 4300";
                    // Four presses make two double clicks: the first sorts by line sequence
                    // ascending, the second sorts descending.
                    PressHeader(ui, "LineSequence");
                    PressHeader(ui, "LineSequence");
                    PressHeader(ui, "LineSequence");
                    PressHeader(ui, "LineSequence");
                    captions = ui.RawView.Columns.Select(c => c.FieldName).ToArray();

                    ui.Click("barButtonItemExportPdf");
                });

                // Code page 28591 maps each byte to exactly one character, so the PDF's raw
                // operators can be searched as text.
                var pdf = Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(Path.Combine(folder, "Log.pdf")));
                Assert.StartsWith("%PDF-", pdf);
                var details = new[] { "(slow disk)", "(leave)", "(Queue [Upload]", "(enter)" };
                // With a descending sort, the first line of the log, "enter", is printed last.
                // Each detail must be found, and their offsets must rise in the order listed.
                var at = details.Select(d => pdf.IndexOf(d, StringComparison.Ordinal)).ToList();
                Assert.DoesNotContain(-1, at);
                Assert.Equal(at.OrderBy(i => i), at);
                Assert.DoesNotContain("(cache miss)", pdf);

                // Every header and cell is whole: a long text goes on over more lines of its cell.
                Assert.All(captions, c => Assert.Contains("(" + c + ") Tj", pdf));
                // Joining the text of all Tj operators with spaces puts back cell text that was
                // wrapped over several lines, so whole values can be checked.
                var text = string.Join(" ", Regex.Matches(pdf, @"\((.*?)\) Tj").Cast<Match>().Select(m => m.Groups[1].Value));
                Assert.Contains("2024-03-01 12:00:00.001 0 0 L4 Entry", text);
                Assert.Contains(@"Queue [Upload] has [3] jobs and is [Running]", text);
            }
            finally
            {
                Environment.CurrentDirectory = current;
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void ClosingTheWindow_AsksAndKeepsTheGridLayoutForTheNextStart()
        {
            var layout = Ui.LayoutFile;
            // The test starts with no saved layout so that the second run can only get its width
            // from this run's exit.
            File.Delete(layout);
            try
            {
                Ui.Run(ui =>
                {
                    Load(ui);
                    ui.Get<GridColumn>("colDetail").Width = 333;
                    ui.RawView.ActiveFilterString = "[Level] = 'L1'";

                    // Cancelling the confirmation must leave the window open and write no layout
                    // file.
                    ui.Answer = DialogResult.Cancel;
                    ui.Click("barButtonItemExit");
                    Assert.True(ui.Form.Visible);
                    Assert.False(File.Exists(layout));

                    ui.Answer = DialogResult.OK;
                    ui.Click("barButtonItemExit");
                    // Both exit attempts ask first, so two "Confirmation" captions are recorded.
                    Assert.Equal(new[] { "Confirmation", "Confirmation" }, ui.Messages);
                });

                Ui.Run(ui =>
                {
                    // The column width set in the first run is restored in the second. The filter
                    // set before exit is not kept, so it comes back empty.
                    Assert.Equal(333, ui.Get<GridColumn>("colDetail").Width);
                    Assert.Equal(string.Empty, ui.RawView.ActiveFilterString);
                });
            }
            finally
            {
                // The layout file is deleted even if an assert fails, so later runs start with the
                // default layout.
                File.Delete(layout);
            }
        }

        [Fact]
        public void About_ShowsTheProductItsVersionAndCopyrightAndClosesWithOk()
        {
            Ui.Run(ui =>
            {
                string[] texts = null;
                ui.OnDialog("About FDMon", dialog =>
                {
                    // The label texts are captured before OK is pressed, while the dialog is still
                    // open.
                    texts = dialog.Controls.OfType<Label>().Select(l => l.Text).ToArray();
                    dialog.AcceptButton.PerformClick();
                });
                ui.Click("barButtonItemAbout");

                Assert.Equal(new[] { "FDMon", "File Director Log Monitor", "Version 1.0.57.0", "\u00a9 2019 Quamenia." }, texts);
                // Pressing OK must close the box, so no AboutBox is left among the open forms.
                Assert.Empty(Application.OpenForms.OfType<AboutBox>());
            });
        }
    }
}
