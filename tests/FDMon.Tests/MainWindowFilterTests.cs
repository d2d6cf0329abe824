/*
 * Drives the main window through the Ui helper to check three things: a filter opens in a new tab,
 * a selection of loaded rows opens in a new tab, and filters exported to a file can be imported
 * into the list and applied when picked. Each test first drops the same two .etl files, then acts
 * on the raw grid through its view and table. Tabs are found by their header text, and their rows
 * are read through each tab's grid view. File dialogs are answered by handlers that are registered
 * with OnDialog before the click that opens them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraTab;
using FDMon.Controllers;
using FDMon.Parsing;
using Xunit;

namespace FDMon.Tests
{
    /// <summary>
    /// Filter and selection tabs; filters exported to a file and imported again.
    /// </summary>
    public class MainWindowFilterTests
    {
        /// <summary>
        /// On the two test files, this filter keeps exactly two rows, "slow disk" and "cache miss".
        /// </summary>
        private const string Warnings = "[Level] = 'L1' OR [Level] = 'L2'";

        private static XtraTabPage Tab(Ui ui, string text)
        {
            // Gives null when no tab has that header text, which is how the tests see that a tab
            // has gone. Two tabs with the same text would throw.
            return ui.Get<XtraTabControl>("masterTabControl").TabPages.Cast<XtraTabPage>().SingleOrDefault(p => p.Text == text);
        }

        private static List<string> Details(XtraTabPage tab)
        {
            // Each tab holds a single grid. Its rows are taken in the order the view filters and
            // sorts them, then compared by their Detail text.
            var view = (GridView)tab.Controls.OfType<GridControl>().Single().MainView;
            return view.DataController.GetAllFilteredAndSortedRows().Cast<IMyEvent>().Select(r => r.Detail).ToList();
        }

        /// <summary>
        /// Types the path into the open file dialog with the given title and confirms it.
        /// </summary>
        private static void ChooseFile(Ui ui, string title, string path)
        {
            // The handler fills the editable file-name combo box and presses Save or Open,
            // whichever the dialog has. It only takes effect for the next dialog with this title.
            ui.OnDialog(title, dialog =>
            {
                var controls = All(dialog).ToList();
                controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                controls.OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open").PerformClick();
            });
        }

        private static IEnumerable<Control> All(Control parent)
        {
            // Walks depth-first, each control before its children, so controls nested inside a tab
            // or a dialog are found too.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        [Fact]
        public void FilterInNewTab_ShowsTheFilteredRowsInAClosableTab()
        {
            Ui.Run(ui =>
            {
                ui.Drop(TestData.Path("a.etl"), TestData.Path("b.etl"));
                ui.RawView.ActiveFilterString = Warnings;

                ui.Click("btnShowFilterInNewTab");
                ui.Click("barButtonItemOpenInNewTab");

                // After the two clicks, both "Filter 1" and "Filter 2" exist, so closing the first
                // can be checked to leave the second.
                var tab = Tab(ui, "Filter 1");
                Assert.Equal(new[] { "slow disk", "cache miss" }, Details(tab));
                Assert.Equal(Warnings, tab.Tooltip);
                Assert.Equal(DefaultBoolean.True, tab.ShowCloseButton);
                // Equal header colours make the tab look the same whether or not it is selected.
                Assert.Equal(tab.Appearance.Header.BackColor, tab.Appearance.HeaderActive.BackColor);
                Assert.NotNull(Tab(ui, "Filter 2"));

                // Opened, the tab's grid is laid out at once: its scroll bar along the bottom.
                var tabs = ui.Get<XtraTabControl>("masterTabControl");
                tabs.SelectedTab = tab;
                // Lets the selection and layout messages run before the scroll bar is measured.
                Application.DoEvents();
                var table = All(tab).OfType<DataGridView>().Single();
                var scrollBar = table.Controls.OfType<HScrollBar>().Single();
                // A bar in the lower half that is more than half the table's width lies along the
                // bottom. Its bounds become the failure message.
                Assert.True(scrollBar.Visible && scrollBar.Top > table.Height / 2 && scrollBar.Width > table.Width / 2, scrollBar.Bounds.ToString());

                var header = tabs.GetTabRect(tabs.TabPages.IndexOf(tab));
                // Ten pixels left of the header's right edge falls inside the close mark, which
                // spans 4 to 16 pixels from that edge.
                Ui.Press(tabs, header.Right - 10, header.Top + header.Height / 2);

                // Closing hides the page, which takes it out of the tab control, so the lookup by
                // text now gives null.
                Assert.False(tab.PageVisible);
                Assert.Null(Tab(ui, "Filter 1"));
                Assert.NotNull(Tab(ui, "Filter 2"));
            });
        }

        [Fact]
        public void SelectionInNewTab_ShowsTheSelectedRows()
        {
            Ui.Run(ui =>
            {
                ui.Drop(TestData.Path("a.etl"), TestData.Path("b.etl"));
                // Clearing the selection first means only view rows 2 and 7 are selected.
                ui.RawTable.ClearSelection();
                ui.RawView.SelectRow(2);
                ui.RawView.SelectRow(7);

                ui.Click("btnMultiSelectInNewTab");

                var tab = Tab(ui, "Selection 1");
                // The tab lists the rows in grid order: row 2 is the driver message and row 7 is
                // "slow disk".
                Assert.Equal(new[] { @"Process [C:\Windows\explorer.exe] sent [REQUEST_OPEN]", "slow disk" }, Details(tab));
                Assert.Equal("Multiline selection", tab.Tooltip);
            });
        }

        [Fact]
        public void ExportedFilters_AreImportedIntoTheListAndApplyWhenPicked()
        {
            var file = Path.Combine(Path.GetTempPath(), "fdmon-filters.xml");
            // Starting without the file means its lines are only the ones this test writes.
            File.Delete(file);
            try
            {
                Ui.Run(ui =>
                {
                    ui.Drop(TestData.Path("a.etl"), TestData.Path("b.etl"));
                    ui.RawView.ActiveFilterString = Warnings;
                    ChooseFile(ui, "Save Filter", file);
                    ui.Click("btnExportFilter");
                    ui.RawView.ActiveFilterString = "[ThreadId] = 4400";
                    ChooseFile(ui, "Save Filter", file);
                    // Saving a second filter to the same file keeps the first line and adds the
                    // new one. It shows exactly one message.
                    ui.Click("btnDropDownSaveFilter");
                    Assert.Equal(new[] { "Pre-existing Filters" }, ui.Messages);
                    Assert.Equal(new[] { Warnings, "[ThreadId] = 4400" }, File.ReadAllLines(file));
                    // Cleared so that it is picking the imported filter that puts it back.
                    ui.RawView.ActiveFilterString = string.Empty;

                    ChooseFile(ui, "Select Filter file *.xml", file);
                    ui.Click("btnImportFilter");

                    var list = ui.Get<LookUpEdit>("cmbImportFilter");
                    Assert.True(list.Enabled);
                    Assert.Equal("2 filters loaded...", list.Properties.NullText);
                    Assert.Equal(new object[] { Warnings, "[ThreadId] = 4400" }, list.Items.Cast<object>());
                    list.SelectedIndex = 0;
                    // LookUpEdit here derives from ComboBox, whose OnDropDownClosed is protected.
                    // It is called through reflection to act as if the user closed the list after
                    // choosing the first filter.
                    typeof(ComboBox).GetMethod("OnDropDownClosed", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list, new object[] { EventArgs.Empty });
                    Assert.Equal(Warnings, ui.RawView.ActiveFilterString);
                    // Two rows pass the imported warnings filter, the same two that the new-tab
                    // test shows.
                    Assert.Equal(2, ui.RawView.DataRowCount);
                });
            }
            finally
            {
                // Removes the filter file even when the test fails.
                File.Delete(file);
            }
        }
    }
}
