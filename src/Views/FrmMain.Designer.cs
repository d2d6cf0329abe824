using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraCharts;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraTab;
using DevExpress.XtraVerticalGrid;
using DevExpress.XtraVerticalGrid.Rows;
using FDMon.Properties;

namespace FDMon.Views
{
    partial class FrmMain
    {
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            bar2 = new Bar();
            barSubItemFile = new BarSubItem();
            btnOpenFile = new BarButtonItem();
            btnClearLog = new BarButtonItem();
            barSubItemExport = new BarSubItem();
            barButtonItemExportPdf = new BarButtonItem();
            barButtonItemExit = new BarButtonItem();
            barSubItemEdit = new BarSubItem();
            barButtonItemCopySelectedLines = new BarButtonItem();
            barButtonItemOpenInNewTab = new BarButtonItem();
            barSubItemFilters = new BarSubItem();
            btnDropDownSaveFilter = new BarButtonItem();
            btnDropDownImportFilter = new BarButtonItem();
            btnDropDownFilterInNewTab = new BarButtonItem();
            barSubItemHelp = new BarSubItem();
            barButtonItemAbout = new BarButtonItem();
            masterTabControl = new XtraTabControl();
            tabRawLog = new XtraTabPage();
            tabReports = new XtraTabPage();
            tabEnvironmentReport = new XtraTabPage();
            grpToolBox = new GroupControl();
            tableLayoutPanel1 = new TableLayoutPanel();
            btnOpenFilterEditor = new SimpleButton();
            btnShowFindPanel = new SimpleButton();
            btnShowGroupPanel = new SimpleButton();
            btnAdjustColumnsWidth = new SimpleButton();
            btnShowFilterInNewTab = new SimpleButton();
            btnMultiSelectInNewTab = new SimpleButton();
            btnExportFilter = new SimpleButton();
            btnImportFilter = new SimpleButton();
            lblFilters = new Label();
            cmbImportFilter = new LookUpEdit();
            rawLogGrid = new GridControl();
            gridViewRawLogs = new GridView();
            reportsTabControl = new XtraTabControl();
            tabIncompleteCalls = new XtraTabPage();
            tabNoisiestTraceLines = new XtraTabPage();
            tabLongestCalls = new XtraTabPage();
            tabLongestDriverCalls = new XtraTabPage();
            tabFrequentCalls = new XtraTabPage();
            tabFrequentDriverMessages = new XtraTabPage();
            tabFrequentDriverCalls = new XtraTabPage();
            IncompleteCallsReportGrid = new GridControl();
            IncompleteCallsGridView = new GridView();
            NoisiestTraceLinesReportGrid = new GridControl();
            noisiestTracelinesGridView = new GridView();
            NoisiestTraceLinesReportChart = new ChartControl();
            longestCallsReportGrid = new GridControl();
            longestCallsGridView = new GridView();
            longestCallsReportChart = new ChartControl();
            longDrivCallsGrid = new GridControl();
            longestDriverCallsGridView = new GridView();
            longDrivCallsChart = new ChartControl();
            frequentCallsGrid = new GridControl();
            frequentCallsGridView = new GridView();
            frequentCallsChart = new ChartControl();
            freqDrivMsgsGrid = new GridControl();
            driverMsgsGridView = new GridView();
            freqDrivMsgsChart = new ChartControl();
            freqProcDrivCallsGrid = new GridControl();
            freqDrivCallsGridView = new GridView();
            freqProcDrivCallsChart = new ChartControl();
            splitContainerControl1 = new SplitContainerControl();
            splitContainerControl2 = new SplitContainerControl();
            splitContainerControl3 = new SplitContainerControl();
            splitContainerControl4 = new SplitContainerControl();
            splitContainerControl5 = new SplitContainerControl();
            splitContainerControl6 = new SplitContainerControl();
            tableLayoutPanel3 = new TableLayoutPanel();
            panelControl1 = new PanelControl();
            panelControl2 = new PanelControl();
            panelControl3 = new PanelControl();
            panelControl4 = new PanelControl();
            panelControl5 = new PanelControl();
            lblKeys = new LabelControl();
            lblQueues = new LabelControl();
            lblUserSettings = new LabelControl();
            lblEndpoint = new LabelControl();
            lblDetails = new LabelControl();
            regKeysGridControl = new GridControl();
            regKeysGridView = new GridView();
            queuesGridControl = new GridControl();
            queuesGridView = new GridView();
            userGridControl = new GridControl();
            userGridView = new GridView();
            logFileDetailsGridControl = new GridControl();
            logFileDetailsGridView = new GridView();
            endpointDetailsGridControl = new VGridControl();
            rowCpuSpeed = new EditorRow();
            rowCpuCores = new EditorRow();
            rowOsVersion = new EditorRow();
            rowOsBuild = new EditorRow();
            rowArchitecture = new EditorRow();
            rowUptime = new EditorRow();
            masterTabControl.SuspendLayout();
            SuspendLayout();
            //
            // bar2
            //
            bar2.Items.AddRange(new ToolStripItem[] { barSubItemFile, barSubItemEdit, barSubItemFilters, barSubItemHelp });
            barSubItemFile.Text = Resources.MENU_FILE;
            barSubItemFile.DropDownItems.AddRange(new ToolStripItem[] { btnOpenFile, btnClearLog, barSubItemExport, barButtonItemExit });
            btnOpenFile.Text = Resources.MENU_OPEN;
            btnOpenFile.ItemClick += btnOpenFile_ItemClick;
            btnClearLog.Text = "Clear log";
            btnClearLog.ItemClick += btnClearLog_ItemClick;
            barSubItemExport.Text = Resources.MENU_EXPORT;
            barSubItemExport.DropDownItems.Add(barButtonItemExportPdf);
            barButtonItemExportPdf.Text = Resources.MENU_PDF;
            barButtonItemExportPdf.ItemClick += barButtonItemExportPdf_ItemClick;
            barButtonItemExit.Text = Resources.MENU_EXIT;
            barButtonItemExit.ItemClick += barButtonItemExit_ItemClick;
            barSubItemEdit.Text = "Edit";
            barSubItemEdit.DropDownItems.AddRange(new ToolStripItem[] { barButtonItemCopySelectedLines, barButtonItemOpenInNewTab });
            barButtonItemCopySelectedLines.Text = "Copy selected lines";
            barButtonItemCopySelectedLines.Enabled = false;
            barButtonItemCopySelectedLines.ItemClick += barButtonItemCopySelectedLines_ItemClick;
            barButtonItemOpenInNewTab.Text = Resources.MENU_OPEN_NEW_TAB;
            barButtonItemOpenInNewTab.Enabled = false;
            barButtonItemOpenInNewTab.ItemClick += barButtonItemOpenInNewTab_ItemClick;
            barSubItemFilters.Text = Resources.MENU_FILTERS;
            barSubItemFilters.DropDownItems.AddRange(new ToolStripItem[] { btnDropDownSaveFilter, btnDropDownImportFilter, btnDropDownFilterInNewTab });
            btnDropDownSaveFilter.Text = Resources.MENU_EXPORT_FILTER;
            btnDropDownSaveFilter.Enabled = false;
            btnDropDownSaveFilter.ItemClick += btnDropDownSaveFilter_ItemClick;
            btnDropDownImportFilter.Text = Resources.MENU_IMPORT_FILTER;
            btnDropDownImportFilter.ItemClick += btnDropDownImportFilter_ItemClick;
            btnDropDownFilterInNewTab.Text = "Filter in new tab";
            btnDropDownFilterInNewTab.ItemClick += btnDropDownFilterInNewTab_ItemClick;
            barSubItemHelp.Text = Resources.MENU_HELP;
            barSubItemHelp.DropDownItems.Add(barButtonItemAbout);
            barButtonItemAbout.Text = Resources.MENU_ABOUT;
            barButtonItemAbout.ItemClick += barButtonItemAbout_ItemClick;
            //
            // masterTabControl
            //
            masterTabControl.Dock = DockStyle.Fill;
            masterTabControl.TabPages.AddRange(new TabPage[] { tabRawLog, tabReports, tabEnvironmentReport });
            tabRawLog.Text = "Raw log";
            tabRawLog.Controls.Add(rawLogGrid);
            tabRawLog.Controls.Add(grpToolBox);
            tabReports.Text = "Reports";
            tabReports.Controls.Add(reportsTabControl);
            tabEnvironmentReport.Text = "Environment";
            tabEnvironmentReport.Controls.Add(tableLayoutPanel3);
            //
            // grpToolBox
            //
            grpToolBox.Text = "Tool box";
            grpToolBox.Dock = DockStyle.Left;
            grpToolBox.Width = 190;
            grpToolBox.Controls.Add(tableLayoutPanel1);
            tableLayoutPanel1.Dock = DockStyle.Fill;
            tableLayoutPanel1.ColumnCount = 1;
            tableLayoutPanel1.Controls.AddRange(new Control[]
            {
                btnOpenFilterEditor, btnShowFindPanel, btnShowGroupPanel, btnAdjustColumnsWidth, btnShowFilterInNewTab,
                btnMultiSelectInNewTab, btnExportFilter, btnImportFilter, lblFilters, cmbImportFilter
            });
            foreach (Control control in tableLayoutPanel1.Controls)
            {
                control.Dock = DockStyle.Top;
            }

            btnOpenFilterEditor.Text = "Filter editor";
            btnOpenFilterEditor.Click += btnOpenFilterEditor_Click;
            btnShowFindPanel.Text = "Find panel";
            btnShowFindPanel.Click += btnShowFindPanel_Click;
            btnShowGroupPanel.Text = "Group panel";
            btnShowGroupPanel.Click += btnShowGroupPanel_Click;
            btnAdjustColumnsWidth.Text = "Fit column widths";
            btnAdjustColumnsWidth.Click += btnAdjustColumnsWidth_Click;
            btnShowFilterInNewTab.Text = "Filter in new tab";
            btnShowFilterInNewTab.Enabled = false;
            btnShowFilterInNewTab.Click += btnShowFilterInNewTab_Click;
            btnMultiSelectInNewTab.Text = "Selection in new tab";
            btnMultiSelectInNewTab.Enabled = false;
            btnMultiSelectInNewTab.Click += btnMultiSelectInNewTab_Click;
            btnExportFilter.Text = "Export filter";
            btnExportFilter.Enabled = false;
            btnExportFilter.Click += btnExportFilter_Click;
            btnImportFilter.Text = "Import filter";
            btnImportFilter.Click += btnImportFilter_Click;
            lblFilters.Text = Resources.LABEL_FILTERS;
            lblFilters.TextAlign = ContentAlignment.BottomLeft;
            cmbImportFilter.Enabled = false;
            cmbImportFilter.Properties.NullText = Resources.FILTERS_PLACEHOLDER;
            cmbImportFilter.Properties.Closed += cmbImportFilter_Properties_Closed;
            cmbImportFilter.EditValueChanged += cmbImportFilter_EditValueChanged;
            //
            // rawLogGrid
            //
            rawLogGrid.Dock = DockStyle.Fill;
            rawLogGrid.MainView = gridViewRawLogs;
            rawLogGrid.DoubleClick += rawLogGrid_DoubleClick;
            gridViewRawLogs.Columns.AddRange(new[]
            {
                colLineSequence = new GridColumn { FieldName = "LineSequence" },
                colTimeStamp = new GridColumn { FieldName = "TimeStamp" },
                colMsFromFirstEvent1 = new GridColumn { FieldName = "MsFromFirstEvent" },
                colMsFromPreviousEvent = new GridColumn { FieldName = "MsFromPreviousEvent" },
                colLevel = new GridColumn { FieldName = "Level" },
                colOpcodeName = new GridColumn { FieldName = "OpcodeName" },
                colProcessId = new GridColumn { FieldName = "ProcessId" },
                colThreadId = new GridColumn { FieldName = "ThreadId" },
                colSessionId = new GridColumn { FieldName = "SessionId" },
                colProcessName = new GridColumn { FieldName = "ProcessName" },
                colFile = new GridColumn { FieldName = "File" },
                colLine = new GridColumn { FieldName = "Line" },
                colFunction = new GridColumn { FieldName = "Function" },
                colDetail = new GridColumn { FieldName = "Detail" }
            });
            gridViewRawLogs.CustomDrawRowIndicator += gridViewRawLogs_CustomDrawRowIndicator;
            gridViewRawLogs.SelectionChanged += gridViewRawLogs_SelectionChanged;
            gridViewRawLogs.ColumnFilterChanged += gridViewRawLogs_ColumnFilterChanged;
            gridViewRawLogs.MouseDown += gridViewRawLogs_MouseDown;
            //
            // reportsTabControl
            //
            reportsTabControl.Dock = DockStyle.Fill;
            reportsTabControl.Enabled = false;
            reportsTabControl.TabPages.AddRange(new TabPage[]
            {
                tabIncompleteCalls, tabNoisiestTraceLines, tabLongestCalls, tabLongestDriverCalls, tabFrequentCalls,
                tabFrequentDriverMessages, tabFrequentDriverCalls
            });
            tabIncompleteCalls.Text = "Incomplete calls";
            tabIncompleteCalls.Controls.Add(IncompleteCallsReportGrid);
            IncompleteCallsReportGrid.Dock = DockStyle.Fill;
            IncompleteCallsReportGrid.MainView = IncompleteCallsGridView;
            IncompleteCallsGridView.Columns.AddRange(new[]
            {
                colTimeStamp1 = new GridColumn { FieldName = "TimeStamp" },
                colThreadId1 = new GridColumn { FieldName = "ThreadId" },
                colLevel1 = new GridColumn { FieldName = "Level" },
                colFunction1 = new GridColumn { FieldName = "Function" }
            });
            tabNoisiestTraceLines.Text = "Noisiest trace lines";
            AddReport(tabNoisiestTraceLines, splitContainerControl1, NoisiestTraceLinesReportGrid, noisiestTracelinesGridView, NoisiestTraceLinesReportChart);
            noisiestTracelinesGridView.Columns.AddRange(new[]
            {
                colFunction2 = new GridColumn { FieldName = "Function" },
                colTimesCalled1 = new GridColumn { FieldName = "TimesCalled" },
                colPercentage = new GridColumn { FieldName = "Percentage" }
            });
            NoisiestTraceLinesReportChart.ArgumentDataMember = "Function";
            NoisiestTraceLinesReportChart.ValueDataMember = "TimesCalled";
            tabLongestCalls.Text = "Longest calls";
            AddReport(tabLongestCalls, splitContainerControl2, longestCallsReportGrid, longestCallsGridView, longestCallsReportChart);
            longestCallsGridView.Columns.AddRange(new[]
            {
                colFunction5 = new GridColumn { FieldName = "Function" },
                colDuration = new GridColumn { FieldName = "Duration" },
                colThreadId4 = new GridColumn { FieldName = "ThreadId" },
                colLevel3 = new GridColumn { FieldName = "Level" },
                colCallerLine = new GridColumn { FieldName = "CallerLine" },
                colExitLine = new GridColumn { FieldName = "ExitLine" }
            });
            longestCallsReportChart.ArgumentDataMember = "Function";
            longestCallsReportChart.ValueDataMember = "Duration";
            tabLongestDriverCalls.Text = "Longest driver calls";
            AddReport(tabLongestDriverCalls, splitContainerControl3, longDrivCallsGrid, longestDriverCallsGridView, longDrivCallsChart);
            longestDriverCallsGridView.Columns.AddRange(new[]
            {
                colCallingProcessName = new GridColumn { FieldName = "CallingProcessName" },
                colDriverMessage = new GridColumn { FieldName = "DriverMessage" },
                colDuration1 = new GridColumn { FieldName = "Duration" },
                colThreadId2 = new GridColumn { FieldName = "ThreadId" },
                colCallerLine1 = new GridColumn { FieldName = "CallerLine" },
                colExitLine1 = new GridColumn { FieldName = "ExitLine" }
            });
            longDrivCallsChart.ArgumentDataMember = "DriverMessage";
            longDrivCallsChart.ValueDataMember = "Duration";
            tabFrequentCalls.Text = "Frequent calls";
            AddReport(tabFrequentCalls, splitContainerControl4, frequentCallsGrid, frequentCallsGridView, frequentCallsChart);
            frequentCallsGridView.Columns.AddRange(new[]
            {
                colFunction3 = new GridColumn { FieldName = "Function" },
                colTimesCalled = new GridColumn { FieldName = "TimesCalled" },
                colTotalTime = new GridColumn { FieldName = "TotalTime" }
            });
            frequentCallsChart.ArgumentDataMember = "Function";
            frequentCallsChart.ValueDataMember = "TimesCalled";
            tabFrequentDriverMessages.Text = "Frequent driver messages";
            AddReport(tabFrequentDriverMessages, splitContainerControl5, freqDrivMsgsGrid, driverMsgsGridView, freqDrivMsgsChart);
            driverMsgsGridView.Columns.AddRange(new[]
            {
                colDriverMessage1 = new GridColumn { FieldName = "DriverMessage" },
                colTimesCalled2 = new GridColumn { FieldName = "TimesCalled" },
                colTotalTime1 = new GridColumn { FieldName = "TotalTime" }
            });
            freqDrivMsgsChart.ArgumentDataMember = "DriverMessage";
            freqDrivMsgsChart.ValueDataMember = "TimesCalled";
            tabFrequentDriverCalls.Text = "Frequent process driver calls";
            AddReport(tabFrequentDriverCalls, splitContainerControl6, freqProcDrivCallsGrid, freqDrivCallsGridView, freqProcDrivCallsChart);
            freqDrivCallsGridView.Columns.AddRange(new[]
            {
                colCallingProcessName1 = new GridColumn { FieldName = "CallingProcessName" },
                colTimesCalled3 = new GridColumn { FieldName = "TimesCalled" },
                colTotalTime2 = new GridColumn { FieldName = "TotalTime" }
            });
            freqProcDrivCallsChart.ArgumentDataMember = "CallingProcessName";
            freqProcDrivCallsChart.ValueDataMember = "TimesCalled";
            //
            // tableLayoutPanel3 (environment report)
            //
            tableLayoutPanel3.Dock = DockStyle.Fill;
            tableLayoutPanel3.ColumnCount = 2;
            tableLayoutPanel3.RowCount = 3;
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Percent, 33F));
            tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Percent, 33F));
            tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Percent, 34F));
            AddSection(tableLayoutPanel3, panelControl1, lblKeys, "Registry keys", regKeysGridControl, regKeysGridView);
            regKeysGridView.Columns.AddRange(new[]
            {
                colTime5 = new GridColumn { FieldName = "Time" },
                colInfo = new GridColumn { FieldName = "Info" },
                colValue4 = new GridColumn { FieldName = "Value" }
            });
            AddSection(tableLayoutPanel3, panelControl2, lblQueues, "Queues", queuesGridControl, queuesGridView);
            queuesGridView.Columns.AddRange(new[]
            {
                colTime1 = new GridColumn { FieldName = "Time" },
                colInfo1 = new GridColumn { FieldName = "Info" },
                colJobs = new GridColumn { FieldName = "Jobs" },
                colState = new GridColumn { FieldName = "State" }
            });
            AddSection(tableLayoutPanel3, panelControl3, lblUserSettings, "User settings", userGridControl, userGridView);
            userGridView.Columns.AddRange(new[]
            {
                colTime3 = new GridColumn { FieldName = "Time" },
                colInfo3 = new GridColumn { FieldName = "Info" },
                colValue2 = new GridColumn { FieldName = "Value" }
            });
            AddSection(tableLayoutPanel3, panelControl4, lblEndpoint, "Endpoint details", endpointDetailsGridControl, null);
            endpointDetailsGridControl.Rows.AddRange(new[] { rowCpuSpeed, rowCpuCores, rowOsVersion, rowOsBuild, rowArchitecture, rowUptime });
            rowCpuSpeed.Properties.FieldName = "CpuSpeed";
            rowCpuSpeed.Properties.Caption = "CPU speed (MHz)";
            rowCpuCores.Properties.FieldName = "CpuCores";
            rowCpuCores.Properties.Caption = "CPU cores";
            rowOsVersion.Properties.FieldName = "OsVersion";
            rowOsVersion.Properties.Caption = "OS version";
            rowOsBuild.Properties.FieldName = "OsBuild";
            rowOsBuild.Properties.Caption = "OS build";
            rowArchitecture.Properties.FieldName = "Architecture";
            rowArchitecture.Properties.Caption = "Architecture";
            rowUptime.Properties.FieldName = "Uptime";
            rowUptime.Properties.Caption = "Uptime";
            AddSection(tableLayoutPanel3, panelControl5, lblDetails, "Log file details", logFileDetailsGridControl, logFileDetailsGridView);
            logFileDetailsGridView.Columns.AddRange(new[]
            {
                colName = new GridColumn { FieldName = "Name" },
                colSize = new GridColumn { FieldName = "Size" },
                colStartTime = new GridColumn { FieldName = "StartTime" },
                colEndTime = new GridColumn { FieldName = "EndTime" },
                colDuration2 = new GridColumn { FieldName = "Duration" }
            });
            //
            // FrmMain
            //
            AllowDrop = true;
            ClientSize = new Size(1280, 800);
            Controls.Add(masterTabControl);
            Controls.Add(bar2);
            MainMenuStrip = bar2;
            Name = "FrmMain";
            Text = global::Quamenia.Properties.UIAssemblyName;
            FormClosing += FrmMain_FormClosing;
            Load += FrmMain_Load;
            Resize += FrmMain_Resize;
            masterTabControl.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        private static void AddReport(XtraTabPage page, SplitContainerControl split, GridControl grid, GridView view, ChartControl chart)
        {
            split.Dock = DockStyle.Fill;
            split.Size = new Size(1240, 700);
            split.SplitterDistance = 700;
            grid.Dock = DockStyle.Fill;
            grid.MainView = view;
            chart.Dock = DockStyle.Fill;
            split.Panel1.Controls.Add(grid);
            split.Panel2.Controls.Add(chart);
            page.Controls.Add(split);
        }

        private static void AddSection(TableLayoutPanel table, PanelControl panel, LabelControl label, string caption, Control grid, GridView view)
        {
            panel.Dock = DockStyle.Fill;
            label.Text = caption;
            label.Dock = DockStyle.Top;
            grid.Dock = DockStyle.Fill;
            if (view != null)
            {
                ((GridControl)grid).MainView = view;
            }

            panel.Controls.Add(grid);
            panel.Controls.Add(label);
            table.Controls.Add(panel);
        }
    }
}
