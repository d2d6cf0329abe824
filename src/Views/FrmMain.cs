/*
 * Main window of the log viewer, showing a raw log grid and a set of report tabs. The constructor
 * builds the controls, then the controllers, then subscribes the form to each model's
 * PropertyChanged event, so data reaches the screen only through those notifications. Handlers for
 * models that may be raised off the UI thread move their work onto it with BeginInvoke before
 * touching any control. A change to the file paths shows a wait form, disables the form and starts
 * a BackgroundWorker. The raw grid's layout is restored from XML on load and saved back on close.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data.PLinq;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraCharts;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Filtering;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraSplashScreen;
using DevExpress.XtraTab;
using DevExpress.XtraTab.ViewInfo;
using FDMon.Controllers;
using FDMon.Models;

namespace FDMon.Views
{
    public partial class FrmMain : XtraForm
    {
        /// <summary>
        /// Starts true and is set back to true when the log is cleared, so the next load is again
        /// treated as a first load.
        /// </summary>
        private bool _isFirstLoad = true;
        /// <summary>
        /// Owns the raw log model and the ReportController whose models feed every report tab; it
        /// is created once in the constructor.
        /// </summary>
        private readonly RawLogController _rawLogController;
        private readonly FilterController _filterController;
        private PLinqInstantFeedbackSource _pLinqInstantFeedbackSource;
        private const string LayoutSettingsFileName = "MainGridLayout.xml";
        private bool _isNewDataSourceLoad;
        private int _asyncLoadFireCount;
        /// <summary>
        /// Number of filter tabs; masterTabControl_CloseButtonClick lowers it by one for each
        /// visible page it hides.
        /// </summary>
        private int _filterTabCount;
        private int[] _multiSelectRows = new int[0];

        /// <summary>
        /// Controls and components for the form; the constructor calls InitializeComponent before
        /// it touches any of them, such as gridViewRawLogs or the report grids.
        /// </summary>
        private IContainer components;
        private BarManager barManager1;
        private Bar bar2;
        private BarButtonItem barButtonItem1;
        private BarButtonItem barButtonItem2;
        private BarButtonItem barButtonItem5;
        private BarToggleSwitchItem barToggleSwitchItem1;
        private BarDockControl barDockControlTop;
        private BarDockControl barDockControlBottom;
        private BarDockControl barDockControlLeft;
        private BarDockControl barDockControlRight;
        private WorkspaceManager workspaceManager1;
        private GroupControl groupControl1;
        private XtraTabControl masterTabControl;
        private XtraTabPage tabReports;
        private XtraTabControl reportsTabControl;
        private XtraTabPage tabIncompleteCalls;
        private XtraTabPage tabNoisiestTraceLines;
        private XtraTabPage tabLongestCalls;
        private XtraTabPage tabLongestDriverCalls;
        private XtraTabPage tabFrequentCalls;
        private XtraTabPage tabFrequentDriverCalls;
        private XtraTabPage tabFrequentDriverMessages;
        private XtraTabPage tabRawLog;
        private GridControl IncompleteCallsReportGrid;
        private GridView IncompleteCallsGridView;
        private GridColumn colFunction1;
        private GridColumn colLevel1;
        private GridColumn colThreadId1;
        private GridColumn colTimeStamp1;
        private GridControl NoisiestTraceLinesReportGrid;
        private GridView noisiestTracelinesGridView;
        private GridColumn colFunction2;
        private GridControl frequentCallsGrid;
        private GridView frequentCallsGridView;
        private GridControl longestCallsReportGrid;
        private GridView longestCallsGridView;
        private DevExpress.Utils.Behaviors.BehaviorManager behaviorManager1;
        private GridColumn colMsFromFirstEvent;
        private GridColumn colFunction3;
        private GridColumn colTimesCalled;
        private GridColumn colTotalTime;
        private GridControl longDrivCallsGrid;
        private GridView longestDriverCallsGridView;
        private GridColumn colDuration;
        private GridColumn colLevel3;
        private GridColumn colFunction5;
        private GridColumn colCallerLine;
        private GridColumn colThreadId4;
        private GridColumn colTimesCalled1;
        private GridColumn colPercentage;
        private SplitContainerControl splitContainerControl1;
        private SplitContainerControl splitContainerControl2;
        private SplitContainerControl splitContainerControl3;
        private SplitContainerControl splitContainerControl4;
        private SplitContainerControl splitContainerControl5;
        private SplitContainerControl splitContainerControl6;
        private SplitContainerControl splitContainerControl7;
        private ChartControl NoisiestTraceLinesReportChart;
        private DevExpress.Data.Controls.ControlRowSource controlRowSource1;
        private DevExpress.Data.Controls.ControlRowSource controlRowSource2;
        private DevExpress.Data.Controls.ControlRowSource controlRowSource3;
        private DevExpress.Data.Controls.ControlRowSource controlRowSource4;
        private GridColumn colCallingProcessName;
        private GridColumn colDriverMessage;
        private GridColumn colDuration1;
        private GridColumn colThreadId2;
        private GridColumn colCallerLine1;
        private GridColumn colExitLine;
        private GridColumn colExitLine1;
        private GridControl freqDrivMsgsGrid;
        private GridView driverMsgsGridView;
        private GridColumn colDriverMessage1;
        private GridColumn colTimesCalled2;
        private GridColumn colTotalTime1;
        private ChartControl freqDrivMsgsChart;
        private GridControl freqProcDrivCallsGrid;
        private GridView freqDrivCallsGridView;
        private ChartControl freqProcDrivCallsChart;
        private GridColumn colCallingProcessName1;
        private GridColumn colTimesCalled3;
        private GridColumn colTotalTime2;
        private ChartControl longDrivCallsChart;
        private ChartControl frequentCallsChart;
        private ChartControl longestCallsReportChart;
        private BarButtonItem btnOpenFile;
        private BarSubItem barSubItemFile;
        private FileSystemWatcher fileSystemWatcher1;
        private BarEditItem barEditItem1;
        private RepositoryItemGridLookUpEdit repositoryItemGridLookUpEdit1;
        private GridView repositoryItemGridLookUpEdit1View;
        private BarEditItem barEditItem2;
        private RepositoryItemGridLookUpEdit repositoryItemGridLookUpEdit2;
        private GridView repositoryItemGridLookUpEdit2View;
        private BarEditItem barEditItem3;
        private RepositoryItemLookUpEdit repositoryItemLookUpEdit1;
        private BarEditItem barEditItem4;
        private RepositoryItemMarqueeProgressBar repositoryItemMarqueeProgressBar1;
        private BarSubItem barSubItemExport;
        private BarButtonItem barButtonItem6;
        private BarButtonItem barButtonItemExit;
        private BarSubItem barSubItem4;
        private BarButtonItem barButtonItemExportPdf;
        private BarButtonItem barButtonItem10;
        private BarButtonItem barButtonItem11;
        private BarButtonItem barButtonItem12;
        private BarButtonItem cmbImportFilters;
        private BarSubItem barSubItem5;
        private BarButtonItem barButtonItem3;
        private BarButtonItem barButtonItem4;
        private BarButtonItem barButtonItem15;
        private BarButtonItem barButtonItem17;
        private BarSubItem barSubItem6;
        private SkinBarSubItem skinBarSubItem1;
        private BarToolbarsListItem barToolbarsListItem1;
        private BarToolbarsListItem barToolbarsListItem2;
        private BarButtonItem barButtonItem7;
        private BarLinkContainerItem barLinkContainerItem1;
        private BarSubItem barSubItem3;
        private BarListItem barListItem1;
        private BarButtonItem barButtonItem16;
        private RepositoryItemTextEdit repositoryItemTextEdit1;
        private BarSubItem barSubItemFilters;
        private BarButtonItem btnDropDownSaveFilter;
        private BarButtonItem btnDropDownImportFilter;
        private BarButtonItem barButtonItem20;
        private BarButtonItem barButtonItem24;
        private BarSubItem barSubItem8;
        private BarButtonItem barButtonItem23;
        private SkinBarSubItem skinBarSubItem2;
        private SkinBarSubItem skinBarSubItem3;
        private BarButtonItem barButtonItem25;
        private BarEditItem barEditItem5;
        private RepositoryItemCheckedComboBoxEdit repositoryItemCheckedComboBoxEdit1;
        private BarCheckItem barCheckItem1;
        private RepositoryItemCheckedComboBoxEdit repositoryItemCheckedComboBoxEdit2;
        private RepositoryItemTextEdit repositoryItemTextEdit2;
        private RepositoryItemCheckedComboBoxEdit repositoryItemCheckedComboBoxEdit3;
        private BarEditItem barEditItem6;
        private RepositoryItemComboBox repositoryItemComboBox1;
        private BarEditItem barEditItem7;
        private RepositoryItemComboBox repositoryItemComboBox2;
        private BarButtonItem btnDropDownFilterInNewTab;
        private GridControl rawLogGrid;
        private GridView gridViewRawLogs;
        private GridColumn colThreadId;
        private GridColumn colProcessId;
        private GridColumn colSessionId;
        private GridColumn colLine;
        private GridColumn colFile;
        private GridColumn colFunction;
        private GridColumn colProcessName;
        private GridColumn colDetail;
        private GridColumn colOpcodeName;
        private GridColumn colLevel;
        private GridColumn colLineSequence;
        private GridColumn colTimeStamp;
        private GridColumn colMsFromFirstEvent1;
        private GridColumn colMsFromPreviousEvent;
        private RepositoryItemTimeSpanEdit repositoryItemTimeSpanEdit1;
        private SimpleButton btnOpenFilterEditor;
        private BarDockControl barDockControl3;
        private BarManager barManager2;
        private BarButtonItem barButtonItem21;
        private Bar bar7;
        private BarDockControl barDockControl1;
        private BarDockControl barDockControl2;
        private BarDockControl barDockControl4;
        private Bar bar1;
        private Bar bar4;
        private Bar bar6;
        private GroupControl grpToolBox;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel2;
        private SimpleButton btnShowFindPanel;
        private SimpleButton btnShowGroupPanel;
        private SimpleButton btnAdjustColumnsWidth;
        private SimpleButton btnShowFilterInNewTab;
        private SimpleButton btnImportFilter;
        private BarButtonItem barButtonItem14;
        private XtraTabPage tabEnvironmentReport;
        private GridView gridView9;
        private BindingSource endpointDetailsViewModelBindingSource;
        private BindingSource endpointDetailsViewModelBindingSource1;
        private BindingSource logFileDetailsViewModelBindingSource;
        private BindingSource endpointDetailsViewModelBindingSource2;
        private TableLayoutPanel tableLayoutPanel3;
        private PanelControl panelControl1;
        private LabelControl lblKeys;
        private TableLayoutPanel tableLayoutPanel4;
        private PanelControl panelControl4;
        private TableLayoutPanel tableLayoutPanel8;
        private DevExpress.XtraVerticalGrid.VGridControl endpointDetailsGridControl;
        private DevExpress.XtraVerticalGrid.Rows.EditorRow rowCpuSpeed;
        private DevExpress.XtraVerticalGrid.Rows.EditorRow rowCpuCores;
        private DevExpress.XtraVerticalGrid.Rows.EditorRow rowOsVersion;
        private DevExpress.XtraVerticalGrid.Rows.EditorRow rowOsBuild;
        private DevExpress.XtraVerticalGrid.Rows.EditorRow rowArchitecture;
        private DevExpress.XtraVerticalGrid.Rows.EditorRow rowUptime;
        private PanelControl panelControl5;
        private GridControl logFileDetailsGridControl;
        private GridView logFileDetailsGridView;
        private GridColumn colName;
        private GridColumn colSize;
        private GridColumn colStartTime;
        private GridColumn colEndTime;
        private GridColumn colDuration2;
        private GridView gridView10;
        private GridView gridView13;
        private LabelControl lblDetails;
        private TableLayoutPanel tableLayoutPanel5;
        private PanelControl panelControl2;
        private GridControl queuesGridControl;
        private GridView queuesGridView;
        private GridColumn colInfo1;
        private GridColumn colTime1;
        private GridColumn colJobs;
        private GridColumn colState;
        private GridView gridView15;
        private LabelControl lblQueues;
        private PanelControl panelControl3;
        private GridControl userGridControl;
        private GridView userGridView;
        private GridColumn colInfo3;
        private GridColumn colTime3;
        private GridColumn colValue2;
        private GridView gridView12;
        private LabelControl lblUserSettings;
        private LabelControl lblEndpoint;
        private BarEditItem progressBar;
        private RepositoryItemProgressBar repositoryItemProgressBar1;
        private BarEditItem progressBar1;
        private RepositoryItemProgressBar repositoryItemProgressBar2;
        private BarStaticItem lblProgress;
        private GridControl regKeysGridControl;
        private GridView regKeysGridView;
        private GridColumn colValue4;
        private GridColumn colTime5;
        private GridColumn colInfo;
        private GridView gridView11;
        private GridView gridView14;
        private BarButtonItem btnClearLog;
        private SimpleButton btnMultiSelectInNewTab;
        private SimpleButton btnExportFilter;
        private BarStaticItem barStaticItem1;
        private BarHeaderItem barHeaderItem1;
        private BarButtonItem barButtonItemOpenInNewTab;
        private BarButtonItem barButtonItem19;
        private BarButtonItem barButtonItem22;
        private BarSubItem barSubItemHelp;
        private BarSubItem barSubItem10;
        private BarButtonItem barButtonItemAbout;
        private BarButtonItem barButtonItem18;
        private LookUpEdit cmbImportFilter;
        private System.Windows.Forms.Label lblFilters;
        private BarSubItem barSubItemEdit;
        private BarButtonItem barButtonItemCopySelectedLines;

        /// <summary>
        /// Builds the controls first, then the controllers, then wires handlers. The order matters:
        /// the RowStyle subscription needs gridViewRawLogs to exist, and the model subscriptions
        /// need the controllers to exist.
        /// </summary>
        public FrmMain()
        {
            InitializeComponent();
            SetGridCellPadding();

            DragEnter += FrmMain_DragEnter;
            DragDrop += FrmMain_DragDrop;
            gridViewRawLogs.RowStyle += MainGridView_RowStyle;

            // A RawLogController gets its own ReportController, which is reached only through
            // _rawLogController.ReportController from here on.
            _rawLogController = new RawLogController(new RawLogMd(), new ReportController());
            _filterController = new FilterController(new FilterMd());

            // Each handler compares e.PropertyName with the one property it shows, so
            // notifications for other properties of the same model are ignored.
            _rawLogController.ReportController.FrequentCallsModel.PropertyChanged += FrequentCallsModel_PropertyChanged;
            _rawLogController.ReportController.LongestCallsModel.PropertyChanged += LongestCallsModel_PropertyChanged;
            _rawLogController.ReportController.IncompleteCallsModel.PropertyChanged += IncompleteCallsModel_PropertyChanged;
            _rawLogController.ReportController.NoisiestTraceLinesModel.PropertyChanged += NoisiestTraceLinesModel_PropertyChanged;
            _rawLogController.ReportController.LongestDriverCallsModel.PropertyChanged += LongestDriverCallsModel_PropertyChanged;
            _rawLogController.ReportController.FrequentDriverMessagesModel.PropertyChanged += FrequentDriverMessagesModel_PropertyChanged;
            _rawLogController.ReportController.FreqProcDriverCallsModel.PropertyChanged += FreqProcDriverCallsModel_PropertyChanged;
            _rawLogController.RawLogModel.PropertyChanged += RawLogModel_PropertyChanged;
            _filterController.FilterModel.PropertyChanged += FilterModel_PropertyChanged;
            _rawLogController.ReportController.EnvironmentInfoModel.PropertyChanged += EnvironmentInfoModel_PropertyChanged;
        }

        /// <summary>
        /// The FileDrop format carries the full paths of the dropped files as a string array, and
        /// the whole array is handed to the controller in one call. The controller's FilePaths
        /// notification then starts loading in RawLogModel_PropertyChanged.
        /// </summary>
        private void FrmMain_DragDrop(object sender, DragEventArgs e)
        {
            var filePaths = (string[])e.Data.GetData(DataFormats.FileDrop);
            _rawLogController.SetFilePath(filePaths);
        }

        /// <summary>
        /// Only file drops get the Copy effect. Any other data keeps the default effect of None,
        /// which refuses the drop, so DragDrop is not raised for it.
        /// </summary>
        private void FrmMain_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Closing goes ahead only when the user confirms with OK. Cancel or closing the box sets
        /// e.Cancel, so the form stays open and no layout is written.
        /// </summary>
        private void FrmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (XtraMessageBox.Show("Do you want to quit FDMon?", "Confirmation", MessageBoxButtons.OKCancel) != DialogResult.OK)
            {
                e.Cancel = true;
                return;
            }

            // CreateDirectory does nothing if the directory already exists, so it is safe to call
            // on every close.
            Directory.CreateDirectory(LayoutSettingsDir);
            // The active filter is cleared before saving, so the filter is not written into the
            // stored layout and is not restored on the next start.
            gridViewRawLogs.ActiveFilterString = string.Empty;
            rawLogGrid.MainView.SaveLayoutToXml(LayoutSettingsFilePath);
        }

        /// <summary>
        /// On a first start there is no layout file, and the grid keeps the layout set up by
        /// InitializeComponent.
        /// </summary>
        private void FrmMain_Load(object sender, EventArgs e)
        {
            if (File.Exists(LayoutSettingsFilePath))
            {
                rawLogGrid.MainView.RestoreLayoutFromXml(LayoutSettingsFilePath);
            }
        }

        /// <summary>
        /// Each resize calls OnShown, which raises the Shown event again, and then refits the
        /// columns to the new width.
        /// </summary>
        private void FrmMain_Resize(object sender, EventArgs e)
        {
            OnShown(e);
            AdjustColumnsWidth();
        }

        /// <summary>
        /// After the user confirms, the controller empties the raw grid and every report.
        /// _isFirstLoad is reset so the next file is handled like the first one.
        /// </summary>
        private void btnClearLog_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (XtraMessageBox.Show("Are you sure you want to clear the log", "Clear log", MessageBoxButtons.OKCancel) != DialogResult.OK)
            {
                return;
            }

            _rawLogController.ClearMainGrid();
            _rawLogController.ReportController.ClearAll();
            _isFirstLoad = true;
        }

        private void btnOpenFile_ItemClick(object sender, ItemClickEventArgs e)
        {
            _rawLogController.OpenDialog();
        }

        private void barButtonItemExit_ItemClick(object sender, ItemClickEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Both the export and the reader argument use the bare name Log.pdf, so the file lands in
        /// the process's current directory and is overwritten on each export.
        /// </summary>
        private void barButtonItemExportPdf_ItemClick(object sender, ItemClickEventArgs e)
        {
            gridViewRawLogs.ExportToPdf("Log.pdf");
            using (var proc = new System.Diagnostics.Process
            {
                StartInfo = { FileName = "AcroRd32.exe", Arguments = "Log.pdf" }
            })
            {
                // Start throws if AcroRd32.exe cannot be found; the PDF has already been written by
                // then. Disposing the object leaves the reader running.
                proc.Start();
            }
        }

        /// <summary>
        /// Saves the raw grid's current filter expression as a string. An empty string is passed on
        /// as it is when no filter is set.
        /// </summary>
        private void btnDropDownSaveFilter_ItemClick(object sender, ItemClickEventArgs e)
        {
            _filterController.SaveFilter(gridViewRawLogs.ActiveFilterString);
        }

        /// <summary>
        /// Filters loaded here reach cmbImportFilter only through FilterModel_PropertyChanged, when
        /// FilterModel raises FilterCollection.
        /// </summary>
        private void btnDropDownImportFilter_ItemClick(object sender, ItemClickEventArgs e)
        {
            _filterController.GetFilter();
        }

        /// <summary>
        /// Pages are hidden, not removed, so a closed filter tab keeps its controls.
        /// </summary>
        private void masterTabControl_CloseButtonClick(object sender, EventArgs e)
        {
            if (!(e is ClosePageButtonEventArgs args))
            {
                return;
            }

            var page = args.Page as XtraTabPage;
            // A page that is already hidden returns early, so a second close request on it does
            // not lower _filterTabCount twice.
            if (page != null && !page.PageVisible)
            {
                return;
            }

            if (page != null)
            {
                page.PageVisible = false;
            }

            _filterTabCount--;
        }
        private void btnDropDownFilterInNewTab_ItemClick(object sender, ItemClickEventArgs e)
        {
            ShowFilterInNewTab(FilterType.Filtering);
        }

        /// <summary>
        /// The editor is switched to its combined visual and text mode before it opens. Passing
        /// null opens it without tying it to a particular column.
        /// </summary>
        private void OpenFilterEditor()
        {
            gridViewRawLogs.OptionsFilter.DefaultFilterEditorView = FilterEditorViewMode.VisualAndText;
            gridViewRawLogs.ShowFilterEditor(null);
        }

        /// <summary>
        /// Rebinds the import lookup when FilterModel raises FilterCollection. An empty collection
        /// returns early and leaves the lookup as it was, including its enabled state and its
        /// NullText.
        /// </summary>
        private void FilterModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(_filterController.FilterModel.FilterCollection))
            {
                return;
            }

            if (!_filterController.FilterModel.FilterCollection.Any())
            {
                return;
            }

            var filterCollection = _filterController.FilterModel.FilterCollection;
            // The data source and value are cleared before rebinding. This makes the lookup rebind
            // even when the same collection instance is assigned again, and no value from the old
            // list stays selected.
            cmbImportFilter.Properties.DataSource = null;
            cmbImportFilter.EditValue = null;
            cmbImportFilter.Properties.DataSource = filterCollection;
            cmbImportFilter.Enabled = true;
            // With nothing selected, the lookup shows this text. It is the resource string
            // formatted with the filter count as argument 0; for example, three loaded filters put
            // 3 into that placeholder.
            cmbImportFilter.Properties.NullText = string.Format(Properties.Resources.FrmMain_FilterModel_PropertyChanged__0__filters_loaded, filterCollection.Count);
        }

        /// <summary>
        /// RawLogLines may be raised on a worker thread. The grid update is then queued to the UI
        /// thread with BeginInvoke, which returns at once and does not wait for the update to run.
        /// </summary>
        private void RawLogModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(_rawLogController.RawLogModel.RawLogLines):
                    {
                        if (rawLogGrid.InvokeRequired)
                        {
                            rawLogGrid.BeginInvoke((MethodInvoker)delegate { UpdateRawLogGrid(); });
                        }
                        else
                        {
                            UpdateRawLogGrid();
                        }

                        break;
                    }
                // A new set of file paths starts a load: a wait form is shown, the form is
                // disabled so the user cannot act mid-load, and a BackgroundWorker does the work.
                case nameof(_rawLogController.RawLogModel.FilePaths):
                    {
                        // The last argument is false, so asking for the wait form while one is
                        // already open does not throw.
                        SplashScreenManager.ShowForm(this, typeof(WaitForm1), true, true, false);

                        // Enabled may only be set on the UI thread. When raised from another
                        // thread, the change is queued and can take effect after the worker has
                        // already started.
                        if (InvokeRequired)
                        {
                            BeginInvoke((MethodInvoker)delegate
                            {
                                Enabled = false;
                            });
                        }
                        else
                        {
                            Enabled = false;
                        }
                        // DoWork runs on a thread-pool thread. ProgressChanged and
                        // RunWorkerCompleted are posted back through the synchronization context
                        // of the thread that called RunWorkerAsync, which is the UI thread only
                        // when this handler runs there.
                        using (var backgroundWorker = new BackgroundWorker
                        {
                            WorkerReportsProgress = true,
                            WorkerSupportsCancellation = true
                        })
                        {
                            backgroundWorker.DoWork += backgroundWorker_DoWork;
                            backgroundWorker.ProgressChanged += backgroundWorker_ProgressChanged;
                            backgroundWorker.RunWorkerCompleted += backgroundWorker_RunWorkerCompleted;
                            backgroundWorker.RunWorkerAsync();
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Binds the same FrequentProcessDriverCalls collection to both the grid and the chart.
        /// Each control checks InvokeRequired on its own, so either assignment can be queued while
        /// the other runs directly.
        /// </summary>
        private void FreqProcDriverCallsModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(_rawLogController.ReportController.FreqProcDriverCallsModel.FrequentProcessDriverCalls))
            {
                return;
            }

            if (freqProcDrivCallsGrid.InvokeRequired)
            {
                freqProcDrivCallsGrid.BeginInvoke((MethodInvoker)delegate
                {
                    freqProcDrivCallsGrid.DataSource = _rawLogController.ReportController.FreqProcDriverCallsModel.FrequentProcessDriverCalls;
                });
            }
            else
            {
                freqProcDrivCallsGrid.DataSource = _rawLogController.ReportController.FreqProcDriverCallsModel.FrequentProcessDriverCalls;
            }

            // The chart takes its series data from this collection. If the grid's assignment was
            // queued, the chart can show new data before the grid does.
            if (freqProcDrivCallsChart.InvokeRequired)
            {
                freqProcDrivCallsChart.BeginInvoke((MethodInvoker)delegate
                {
                    freqProcDrivCallsChart.DataSource = _rawLogController.ReportController.FreqProcDriverCallsModel.FrequentProcessDriverCalls;
                });
            }
            else
            {
                freqProcDrivCallsChart.DataSource = _rawLogController.ReportController.FreqProcDriverCallsModel.FrequentProcessDriverCalls;
            }
        }
    }
}
