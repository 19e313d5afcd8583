/*
 * Acts as the main multi-document window: it opens chart, strategy and tool windows as MDI
 * children and keeps them in step with the data panel's tree, bar scale, position size and data
 * range selectors. CreateChartWindow is the shared path that builds a ChartForm from the current
 * toolbar and panel state. The strategy openers layer strategy-specific and remembered settings on
 * top of it. They then drive the tree's symbol-selected or data-source-selected handlers directly
 * to run the strategy. Cross-thread callers reach the UI through Invoke-based wrappers for status
 * output and the singleton tool windows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.ServiceModel;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Printing;
using System.Drawing.Drawing2D;

using Microsoft.Win32;
using WealthLab;
using WealthLab.ChartStyles;


using Fidelity.Components;
using CtrlLib;

namespace WealthLabPro
{
    public partial class MainForm : Form, IItemTracker<ChartForm>, IItemTracker<QuotesForm>, IConnectionStatus, INotifier
    {
        /// <summary>
        /// Form-level flag; nothing shown here reads or writes it beyond this initial false.
        /// </summary>
        private bool _isMainForm = false;
        private Color _colorChecked = Color.FromArgb(184, 191, 211);
        private Color _colorUnchecked = Color.FromArgb(248, 248, 248);
        /// <summary>
        /// Static, so a single value is shared by every MainForm instance in the process; it is
        /// read through LastActivated.
        /// </summary>
        private static MainForm _lastActivated;
        /// <summary>
        /// Counters and the tree's X/Y position all start at zero for each new form.
        /// </summary>
        private int _chartWindowCount = 0, _quoteWindowCount = 0,
            _treeX = 0, _treeY = 0;
        private string _workspaceFolder;
        /// <summary>
        /// Only readable from outside through the IsFirstMainForm property; nothing here sets it to
        /// true.
        /// </summary>
        private bool _isFirstMainForm = false;
        private bool _streamingConnected = false;
        private ChartForm _resetChartForm;
        private bool _resettingTree = false;
        /// <summary>
        /// Starts empty for each form; it is a separate list per MainForm instance.
        /// </summary>
        private List<string> _streamingSymbols = new List<string>();
        private bool _foundDragDropFundamentals = false;
        /// <summary>
        /// The same object is handed to pageSetupDialog in the constructor, so edits made in that
        /// dialog show up through DefaultPageSettings without copying.
        /// </summary>
        private PageSettings _pageSettings = new PageSettings();
        private bool closingEventFired = false;
        private bool cancelledOrDisconnected;

        /// <summary>
        /// Designer container that owns components such as the timers and dialogs created in
        /// InitializeComponent.
        /// </summary>
        private IContainer components;
        private MenuStrip menuMain;
        private ToolStripMenuItem mniFile;
        private ToolStripMenuItem mniExit;
        private ToolStripMenuItem mniView;
        private StatusStrip status;
        private WealthLab.ChartControl.DrawingObjectManager drawingObjects;
        private ToolStripMenuItem mniWorkspaces;
        private ToolStripMenuItem mniSaveWorkSpace;
        private ToolStripMenuItem mniLoadWorkSpace;
        private ToolStripMenuItem mniWindow;
        private ToolStrip toolbar;
        private ToolStripButton btnDecreaseSpacing;
        private ToolStripButton btnRestoreSpacing;
        private ToolStripButton btnIncreaseSpacing;
        private ToolStripSeparator sepBarSpacing;
        private ToolStripButton btnCandleStyle;
        private ToolStripButton btnBarChart;
        private ToolStripButton btnLineChart;
        private ToolStripDropDownButton tsmMoreChartStyles;
        private ToolStripButton btnLabelsVisible;
        private ToolStripButton btnClearIndicators;
        private Fidelity.Components.AssemblyLoader asmChartStyles;
        private ToolStripLabel tslblChartStyles;
        private ToolStripLabel tslblOptions;
        private ToolStripMenuItem mniEdit;
        private ToolStripStatusLabel stlblHolder;
        private ToolStripSeparator sepChartStyles;
        private ToolStripButton btnStatusBarVisible;
        private ToolStripButton btnFundamentalsVisible;
        private ToolStripMenuItem mniCascade;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem mniTileHorizontally;
        private ToolStripMenuItem mniTileVertically;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem mniCloseWorkspace;
        private ToolStrip toolbarNav;
        private Panel pnlTree;
        private PositionSizeSelecter posSize;
        private BarDataRangeSelecter dataRange;
        /// <summary>
        /// The selected node's Tag is what the DataSource property returns, so selectable nodes
        /// carry a DataSource or null there.
        /// </summary>
        private WealthLab.DataSourceTreeView treeDataSources;
        private ToolStrip toolbarDrawing;
        private ToolStripButton btnClearDrawingObjects;
        private ToolStripSeparator sepDeleteDrawing;
        private ToolStripButton btnTrendline;
        private ToolStripButton btnAcctsPositions;
        private ToolStripButton btnOrdersAlerts;
        private ToolStripButton btnStrategyCenter;
        private ToolStripSeparator sepDataManager;
        private ToolStripButton btnIndicators;
        private ToolStripButton btnFundamental;
        private ToolStripSeparator sepChart;
        private ToolStripMenuItem mniOpenStrategy;
        private Splitter splitter;
        private ToolStripButton btnOpenStrategy;
        private ToolStripSeparator sepChartFile;
        private ToolStripButton btnHelp;
        private Label lblPositions;
        private Label lblRange;
        private ToolStripMenuItem mniTools;
        private ToolStripMenuItem mniPreferences;
        private ToolStripButton btnPreferences;
        private ToolStripMenuItem mniAccounts;
        private ToolStripMenuItem mniOrderManager;
        private ToolStripMenuItem mniStrategyCenter;
        private ToolStripMenuItem mniHelp;
        private ToolStripMenuItem mniUserGuide;
        private ToolStripSeparator sepTools;
        private ToolStripButton btnSave;
        private ToolStripButton btnSaveAs;
        /// <summary>
        /// Its Text is the Symbol property's backing value and is also the first choice in
        /// SelectNode.
        /// </summary>
        private ComboBox cmbSymbol;
        private Button btnGo;
        private Label lblSymbol;
        private Panel pnlParamBase;
        private ToolStripStatusLabel statusOrders;
        private ToolStripMenuItem mniViewTradeTicket;
        private ToolStripMenuItem mniViewNavBar;
        private ToolStripMenuItem mniViewToolbar;
        private ToolStripMenuItem mniViewDataPanel;
        private ToolStripMenuItem mniViewStatusBar;
        private ToolStripMenuItem mniViewDrawingBar;
        private ToolStripMenuItem mniNavIcons;
        private ToolStripButton btnHome;
        private ToolStripDropDownButton dropdownNew;
        private ToolStripMenuItem mniNewChartDD;
        private ToolStripMenuItem mniNewQuoteDD;
        private ToolStripSeparator sepSave;
        private ToolStripSeparator sepNew;
        private ToolStripMenuItem mniNewStrategyRulesDD;
        private ToolStripMenuItem newStrategyFromCodeToolStripMenuItem;
        private ToolStripMenuItem mniOnDemand;
        private ToolStripMenuItem mniHomePage;
        private ToolStripMenuItem mniDataManager;
        private ToolStripButton btnPreferencesTB;
        private ToolStripButton btnLogin;
        private ToolStripMenuItem mniNew;
        private ToolStripMenuItem mniNewChart;
        private ToolStripMenuItem mniNewBuilder;
        private ToolStripMenuItem mniNewEditor;
        private ToolStripSeparator sepNewStrategy;
        private ToolStripMenuItem mniNewWorkspace2;
        private ToolStripMenuItem mniNewQuote;
        private ToolStripSeparator sepNewQuote;
        private ToolStripMenuItem mniNewDataSet;
        private ToolStripMenuItem mniOpenWorkspace;
        private ToolStripMenuItem mniPreferences2;
        private ToolStripSeparator sepPreferences;
        private ToolStripMenuItem mniLogin;
        private ToolStripSeparator sepExit;
        private ToolStripMenuItem mniClose;
        private ToolStripMenuItem mniUndoDelete;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem mniCut;
        private ToolStripMenuItem mniCopy;
        private ToolStripMenuItem mniPaste;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem mniSelectAll;
        private ToolStripSeparator sepSelectAll;
        private ToolStripMenuItem mniDelete;
        private ToolStripSeparator sepView;
        private ToolStripMenuItem mniIndicators;
        private ToolStripMenuItem mniFundamentals;
        private ToolStripSeparator sepIndicators;
        private ToolStripMenuItem mniDebug;
        private ToolStripMenuItem mniQuickRef;
        private ToolStripSeparator sepQuickRef;
        private ToolStripMenuItem mniQuickRef2;
        private ToolStripSeparator sepHelp;
        private ToolStripMenuItem mniFidelityCom;
        private ToolStripMenuItem mniWealthLabCom;
        private ToolStripSeparator sepHelp2;
        private ToolStripMenuItem mniAbout;
        private ToolStripMenuItem mniNewWorkspaceTB;
        private ToolStripSeparator sepNew2;
        private ToolStripMenuItem mniNewDataSetTB;
        private ToolStripDropDownButton dropdownQuotes;
        private ToolStripDropDownButton dropdownCharts;
        private ToolStripMenuItem mniChartFront;
        private ToolStripSeparator sepChartFront;
        private ToolStripMenuItem mniQuoteAll;
        private ToolStripSeparator sepQuoteFront;
        private ToolStripButton btnTrade;
        private ToolStrip toolbarDataSets;
        private ToolStripLabel lblDataSets;
        private ToolStripLabel linkNewDataSet;
        private ToolStripButton btnTradeTicket;
        private ToolStrip toolbarParameters;
        private ToolStripLabel lblParameters;
        private LinkLabel linkResetParams;
        private LinkLabel linkSaveParams;
        private ToolStripStatusLabel statusStreamingProvider;
        private ToolStripStatusLabel statusStreamingStatus;
        private ToolStripMenuItem mniNewWorkspace3;
        private ToolStripSeparator sepSaveWorkspace;
        private ToolStripMenuItem mniSetDefaultWorkspace;
        private SaveFileDialog dlgSaveWorkspace;
        private OpenFileDialog dlgOpenWorkspace;
        private ToolStripButton btnIndicatorsTB2;
        private ToolStripButton btnFundamentalsTB2;
        private ToolStripMenuItem mniNewChart2;
        private ToolStripMenuItem mniNewRules2;
        private ToolStripMenuItem mniNewCode2;
        private ToolStripMenuItem mniOpenStrategy2;
        private ToolStripSeparator sepChart2;
        private ToolStripMenuItem mniNewQuote2;
        private ToolStripSeparator sepQuote2;
        private Label lblScale;
        private ScaleSelecter scale;
        private ToolStripLabel lblSpacing;
        private ToolStripMenuItem mniSetTemplate;
        private ToolStripSeparator sepSpacing;
        private ToolStripButton btnLinear;
        private ToolStripButton btnLog;
        private WealthLab.StreamingQuoteManager streamer;
        private System.Windows.Forms.Timer timerStreamingSymbols;
        private ToolStripMenuItem symbolInfoManagerToolStripMenuItem;
        private ToolStripButton btnDataManager;
        private ToolStripStatusLabel statusActive;
        private LinkLabel linkRerun;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripMenuItem mniFind;
        private ToolStripMenuItem mniFindReplace;
        private ToolStripMenuItem executeStrategyHiddenMenuItem;
        private ToolStripMenuItem mniSaveStrategyAs;
        private ToolStripMenuItem mniSaveStrategy;
        private ToolStripStatusLabel statusMessage;
        private System.Windows.Forms.Timer timerResetTree;
        private ToolStripStatusLabel statusStreamingSymbolsOff;
        private ToolStripStatusLabel statusStreamingSymbolsOn;
        private ToolStripMenuItem mniLanguageGuide;
        private ToolStripMenuItem mniSoftwareUpgrade;
        private ToolStripSeparator sepUpgrade;
        private ToolStripProgressBar statusDownloadProgressBar;
        private ToolStripStatusLabel statusSoftwareDownload;
        private ToolStripMenuItem mniPrint;
        private Panel pnlTrade;
        private Button btnCloseTradeTicket;
        private CtrlLib.NumEdit numTradePrice;
        private CtrlLib.NumEdit numTradeQty;
        private TextBox txtTradeSymbol;
        private Button btnStageOrder;
        private Button btnPlaceOrder;
        private Label lbTradeDirected;
        private ComboBox cmbTradeRoute;
        private Label lblTradeTIF;
        private ComboBox cmbTradeTIF;
        private Label lblTradePrice;
        private Label lblTradeOrder;
        private ComboBox cmbTradeOrder;
        private Label lblTradeQty;
        private Label lblTradeAction;
        private ComboBox cmbTradeAction;
        private Label lblTradeSymbol;
        private Label lblTradeAcct;
        private ComboBox cmbAccount;
        private PrintPreviewDialog printPreviewDialog;
        private PageSetupDialog pageSetupDialog;
        private Button btnLoginTradeTicket;
        private Button btnDockDown;
        private Button btnDockUp;
        private Label lblBid;
        private Label lblLast;
        private Label lblAsOf;
        private Label lblAsk;
        private ToolStripSeparator toolStripSeparator7;
        private ToolStripMenuItem mniStrategyRanking;
        private ToolStripButton btnCrossHair;
        /// <summary>
        /// Internal rather than private, so other types in the same assembly can reach the
        /// parameter sliders directly.
        /// </summary>
        internal WealthLab.ParameterSlidersContainer paramSliders;
        private ContextMenuStrip popupPreferredValues;
        private ToolStripMenuItem mniStorePreferredValues;
        private ToolStripButton btnPushCode;
        private System.Windows.Forms.Timer timerFi;
        private ToolStripMenuItem mniIndexManager;
        private Label lblAcctType;
        private AccountTypeSelector accountTypeSelector;
        private ToolStripButton btnDataWindow;
        private ToolStripMenuItem mniDataWindow;
        private SplitContainer splitContainerDataPane;
        private Panel pnlParamBaseLinkParams;
        private ToolStripMenuItem mniNewMultiStrategyBuilder;
        private ToolStripMenuItem mniNewMultiStrategyBuilder2;
        private ToolStripMenuItem mniNewCombinationStrategy;
        private ToolStripMenuItem mniWealthSignals;

        [PreEmptive.Attributes.InsertTamperCheck(ApplicationNotificationSinkElement = PreEmptive.Attributes.SinkElements.EventError, ApplicationNotificationSinkName = "_tamperDetection")]
        public MainForm()
        {
            // Every control field is null until this runs, so it must come before the help and
            // page-setup wiring below.
            InitializeComponent();
            // Pressing help while the data panel tree has focus opens this topic instead of the
            // default help page.
            MainModule.Instance.HelpProvider.SetHelpNavigator(pnlTree, HelpNavigator.Topic);
            MainModule.Instance.HelpProvider.SetHelpKeyword(pnlTree, "datapanelorientation.htm");

            // Shares the form's PageSettings instance with the dialog so page setup and printing
            // use one object.
            this.pageSetupDialog.PageSettings = this._pageSettings;
        }

        /// <summary>
        /// Hidden from the designer's property grid and from designer code generation, because the
        /// value only has meaning at run time.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsFirstMainForm
        {
            get { return _isFirstMainForm; }
        }

        /// <summary>
        /// Only the Go button and the main toolbar are toggled; menus, the tree and the other
        /// toolbars stay as they are.
        /// </summary>
        public void EnableControls(bool enable)
        {
            btnGo.Enabled = enable;
            toolbar.Enabled = enable;
        }

        public string Symbol
        {
            get { return cmbSymbol.Text; }
            // Setting the symbol acts like pressing Go, so assigning this property both fills the
            // combo box and loads the symbol; callers outside the assembly can only read it.
            internal set { cmbSymbol.Text = value; this.btnGo_Click(this, System.EventArgs.Empty); }
        }

        public DataSource DataSource
        {
            // Returns null when no tree node is selected; otherwise the node's Tag is cast
            // directly, so a node whose Tag holds another type would throw InvalidCastException.
            get
            {
                TreeNode n = treeDataSources.SelectedNode;
                if (n == null) return null;
                return (DataSource)n.Tag;
            }
        }

        /// <summary>
        /// Pure pass-through to the scale selector control; no copy is kept on the form.
        /// </summary>
        public BarDataScale BarDataScale
        { get { return scale.DataScale; } set { scale.DataScale = value; } }

        /// <summary>
        /// Pure pass-through to the position size selector; CreateChartWindow reads the same
        /// control when it configures a new chart.
        /// </summary>
        public PositionSize PositionSize
        { get { return posSize.PositionSize; } set { posSize.PositionSize = value; } }

        #region DEFAULTPAGESETTINGS

        public PageSettings DefaultPageSettings
        {
            // Returns the same instance the page setup dialog edits, not a copy.
            get
            {
                return _pageSettings;
            }
            set
            {
                _pageSettings = value;
            }
        }

        #endregion

        public void ClearDrawingObjectSelectedTool()
        {
            // Walks every toolbar item but only unchecks buttons; separators and other item types
            // are skipped.
            foreach (ToolStripItem tsi in toolbarDrawing.Items)
                if (tsi is ToolStripButton)
                {
                    ToolStripButton tsb = tsi as ToolStripButton;
                    if (tsb.Checked) tsb.Checked = false;
                }
            // Resets the mouse cursor on the charts after the tool buttons are unchecked, so no
            // chart keeps a drawing-tool cursor.
            SetChartCursors(Cursors.Default);
        }

        public void SelectTreeNode(DataSource ds, string symbol)
        {
            TreeNode tn = treeDataSources.FindNode(ds, symbol);

            // A missing node leaves the current selection untouched rather than clearing it.
            if (tn == null) return; // If symbol has been deleted, then do not select it

            // Going through null first means that reselecting a node that was already selected
            // still counts as a change in the TreeView, so selection events fire again.
            treeDataSources.SelectedNode = null;
            treeDataSources.ClearLastSelection();
            treeDataSources.SelectedNode = tn;
        }

        public void SetOnDemand(bool onDemandOn)
        {
            mniOnDemand.Checked = onDemandOn;
        }

        public void UpdateChartColorsAndStyle()
        {
            // Only ChartForm children are refreshed; other MDI children, such as the order or
            // strategy windows, are skipped.
            foreach (Form f in MdiChildren)
                if (f is ChartForm)
                {
                    ChartForm cf = f as ChartForm;
                    cf.UpdateChartColorsAndStyle(true);
                }
        }

        /// <summary>
        /// Builds a chart from the form's current state in a fixed order: style, log scale, data
        /// source, position size, range and scale. The label, status panel and fundamentals
        /// visibility are copied from the toolbar toggles before Show. With selectNode true, the
        /// tree is then driven so the new chart loads a symbol.
        /// </summary>
        public ChartForm CreateChartWindow(bool selectNode)
        {
            ChartForm cf = new ChartForm();
            // MdiParent has to be set before Show so the chart opens inside this window rather
            // than as a top-level form.
            cf.MdiParent = this;

            // An empty setting means that no style was saved; in that case the parameterless
            // overload supplies the default style.
            string chartStyleSelected = MainModule.Instance.Settings.Get("ChartStyleSelected", "");
            if (chartStyleSelected != "")
            {
                cf.ChartStyle = this.CreateInstanceOfSelectedChartStyle(chartStyleSelected);
            }
            else
            {
                cf.ChartStyle = CreateInstanceOfSelectedChartStyle();
            }

            cf.Renderer.LogScale = MainModule.Instance.Renderer.LogScale;
            // Uses the tree's current selection, which may be null when no node is selected.
            cf.DataSourceSelected(DataSource);

            cf.PositionSize = posSize.PositionSize;
            cf.DataRange = dataRange.DataRange;
            cf.BarDataScale = scale.DataScale;
            // Records the chosen scale against the current data source as well, so the chart keeps
            // a scale per data source.
            cf.SetBarDataScaleForDataSource(DataSource, scale.DataScale);

            cf.Renderer.IndicatorLabelsVisible = btnLabelsVisible.Checked;
            cf.StatusPanelsVisible = btnStatusBarVisible.Checked;
            cf.Renderer.FundamentalsVisible = btnFundamentalsVisible.Checked;

            // Shown before any symbol selection so the selected-symbol handler below finds this
            // chart already open.
            cf.Show();

            if (selectNode)
            {
                // The flag is raised just before selection so the handlers run by SelectNode can
                // tell that a new form triggered them.
                this.SelectingNodeForFormCreation = true;
                SelectNode();
                // Syncs the tree to whatever data source and symbol the chart ended up with after
                // SelectNode.
                treeDataSources.SelectSymbol(cf.DataSource, cf.Symbol);
            }

            return cf;
        }

        public bool SelectingNodeForFormCreation { get; set; }

        /// <summary>
        /// Editor mode gives a C# strategy preloaded with the template code and the saved template
        /// references (empty string if none). Otherwise an empty rule-based strategy is created. In
        /// both cases a chart is opened with node selection on.
        /// </summary>
        public ChartForm CreateNewStrategyWindow(bool editor)
        {
            Strategy s = new Strategy();

            if (editor)
            {
                s.StrategyType = StrategyType.CSharp;
                s.Code = MainModule.Instance.StrategyTemplateCode;
                s.References = MainModule.Instance.Settings.Get("TemplateReferences", "");
            }
            else
                s.StrategyType = StrategyType.Rule;

            ChartForm f = CreateChartWindow(true);
            f.Strategy = s;
            // The MDI activate handler is called by hand so the toolbars and panel refresh for the
            // new child, whose Strategy was assigned after it was shown.
            MainForm_MdiChildActivate(this, System.EventArgs.Empty);

            if (editor)
                f.SelectTab("Editor");
            else
                f.SelectTab("Rules");

            return f;
        }

        public ChartForm OpenStrategyWindow(Strategy s)
        {
            // Defaults to running on the tree's selected symbol with the remembered settings
            // applied.
            return OpenStrategyWindow(s, true);
        }

        public ChartForm OpenStrategyWindow(Strategy s, bool executeOnSelectedSymbol)
        {
            // Defaults useAdvancedSettings to true.
            return OpenStrategyWindow(s, executeOnSelectedSymbol, true);
        }

        /// <summary>
        /// Opens the chart without tree selection, assigns the strategy, and then applies each
        /// remembered setting. Each one needs useAdvancedSettings and its own preference, and every
        /// preference defaults to false. It then runs on the remembered data set if one is found,
        /// or else on the tree's current selection. Example: useAdvancedSettings false with
        /// executeOnSelectedSymbol true skips every remembered value and runs on the selected
        /// symbol.
        /// </summary>
        public ChartForm OpenStrategyWindow(Strategy s, bool executeOnSelectedSymbol, bool useAdvancedSettings)
        {
            ChartForm cf = CreateChartWindow(false);
            cf.Strategy = s;

            // Passes the "S" mode to ShowToolbarButtons before the tab is chosen.
            ShowToolbarButtons("S");

            // ChartScript strategies open on their own combination tab, while every other type
            // opens on the chart tab.
            if (s.StrategyType == StrategyType.ChartScript)
                cf.SelectTab("Combination Strategy");
            else
            {
                cf.SelectTab("Chart");
            }

            if (useAdvancedSettings && MainModule.Instance.Settings.Get("RememberStrategyScale", false))
            {
                // The form's scale selector is updated too, so later charts inherit the strategy's
                // scale, not just this one.
                BarDataScale = s.DataScale;
                cf.SetBarDataScaleForDataSource(DataSource, s.DataScale);
            }

            if (useAdvancedSettings && MainModule.Instance.Settings.Get("RememberStrategyPositionSize", false))
            {
                posSize.PositionSize = s.PositionSize;
                cf.PositionSize = s.PositionSize;
            }

            if (useAdvancedSettings && MainModule.Instance.Settings.Get("RememberStrategyRange", false))
            {
                dataRange.DataRange = s.DataRange;
                cf.DataRange = s.DataRange;
            }

            bool ExecutedOnRememberedDataAndSymbol = false;

            // An empty DataSetName skips this block, and so does a name that FindDataSource cannot
            // resolve (ds null); in both cases the fallback below runs instead.
            if (useAdvancedSettings && MainModule.Instance.Settings.Get("RememberStrategyData", false) && s.DataSetName != "")
            {
                DataSource ds = MainModule.Instance.DataSources.FindDataSource(s.DataSetName);

                if (ds != null)
                {
                    // Repeats the scale assignment for the remembered data source, which can
                    // differ from the tree's current one handled above.
                    if (MainModule.Instance.Settings.Get("RememberStrategyScale", false))
                        cf.SetBarDataScaleForDataSource(ds, s.DataScale);

                    // Set as soon as the data source is found, so the fallback block is skipped
                    // whether a symbol or only the data source is selected.
                    ExecutedOnRememberedDataAndSymbol = true;

                    if (s.Symbol != "")
                    {
                        treeDataSources.SelectSymbol(ds, s.Symbol);
                        // Re-reads the tree after SelectSymbol, so the handler receives whatever
                        // the tree actually selected rather than s.Symbol itself.
                        treeDataSources_SymbolSelected(treeDataSources, new DataSourceSymbolEventArgs(treeDataSources.DataSource, treeDataSources.Symbol));
                    }
                    else
                    {
                        treeDataSources.SelectDataSource(ds);
                        treeDataSources_DataSourceSelected(treeDataSources, new DataSourceEventArgs(treeDataSources.DataSource));
                    }
                }
            }


            // Fallback: it runs only when no remembered data was used and the tree has a
            // selection. A symbol, when present, takes precedence over its data source.
            if ((!ExecutedOnRememberedDataAndSymbol) && this.treeDataSources.SelectedNode != null)
            {
                if (executeOnSelectedSymbol)
                {
                    if ((treeDataSources.Symbol != null) && (treeDataSources.Symbol != ""))
                    {
                        this.SelectingNodeForFormCreation = true;
                        treeDataSources_SymbolSelected(treeDataSources, new DataSourceSymbolEventArgs(treeDataSources.DataSource, treeDataSources.Symbol));
                    }
                    else
                        treeDataSources_DataSourceSelected(treeDataSources, new DataSourceEventArgs(treeDataSources.DataSource));
                }
            }

            // The last argument is true only for ChartScript strategies; the other four panel
            // flags are always on.
            SetDataPanelState(true, true, true, true, s.StrategyType == StrategyType.ChartScript);

            // Runs after the window is set up, so even strategies opened without execution go into
            // the recently-used list.
            MainModule.Instance.AddStrategyToMRU(s);

            return cf;
        }

        private delegate void PrintStatusCallback(string message);

        /// <summary>
        /// Invoke is synchronous even when already on the UI thread: the caller waits until
        /// PrintStatusSafe has run, and the form's handle must exist.
        /// </summary>
        public void PrintStatus(string message)
        {
            PrintStatusCallback d = new PrintStatusCallback(PrintStatusSafe);
            this.Invoke(d, new object[] { message });
        }

        /// <summary>
        /// Same synchronous marshalling as PrintStatus, but routed to PrintDebugSafe.
        /// </summary>
        public void PrintDebug(string message)
        {
            PrintDebugCallback d = new PrintDebugCallback(PrintDebugSafe);
            this.Invoke(d, new object[] { message });
        }

        public ChartForm ActiveChartWindow
        {
            // Null both when no child is active and when the active child is another kind of
            // window, such as the order manager.
            get
            {
                if (ActiveMdiChild == null) return null;
                return ActiveMdiChild as ChartForm;
            }
        }

        /// <summary>
        /// Picks what to show in three steps. Combo box text together with a tree data source wins.
        /// Next comes the tree's own selected symbol. Otherwise the first root is expanded and a
        /// default node is selected. Only the first two steps call the symbol handler directly; the
        /// last one just sets SelectedNode.
        /// </summary>
        public void SelectNode()
        {
            if ((this.treeDataSources.DataSource != null) && (this.cmbSymbol.Text != String.Empty))
            {
                this.treeDataSources_SymbolSelected(this, new DataSourceSymbolEventArgs(treeDataSources.DataSource, this.cmbSymbol.Text));
                return;
            }
            // An empty tree leaves selection untouched and runs no handler.
            if (treeDataSources.Nodes.Count > 0)
            {
                if (treeDataSources.Symbol != "")
                {
                    treeDataSources_SymbolSelected(this, new DataSourceSymbolEventArgs(treeDataSources.DataSource, treeDataSources.Symbol));
                    return;
                }
                treeDataSources.Nodes[0].Expand();
                if (treeDataSources.Nodes[0].Nodes.Count > 0)
                {
                    // Tries the "AA" node under the data source named "Dow 30"; when either is
                    // absent FindNode yields null and the first child of the first root is used
                    // instead.
                    treeDataSources.SelectedNode = treeDataSources.FindNode(MainModule.Instance.DataSources.FindDataSource("Dow 30"), "AA");
                    if (treeDataSources.SelectedNode == null)
                        this.treeDataSources.SelectedNode = treeDataSources.Nodes[0].Nodes[0];
                }
            }
        }

        /// <summary>
        /// The explorer dialog's result chooses the action. OK opens the selected strategies, Yes
        /// starts a new code strategy, and No starts a new rule strategy. Any other result does
        /// nothing.
        /// </summary>
        public void OpenStrategyExplorer()
        {
            StrategyExplorerForm f = new StrategyExplorerForm();
            f.Text = "Select one or more Strategies to Open";

            switch (f.ShowDialog())
            {
                case DialogResult.OK:
                    IList<Strategy> sl = f.StrategiesSelected;
                    foreach (Strategy sOld in sl)
                    {
                        // Each selected entry is taken out of the library and, after the window is
                        // opened, the reloaded instance is added back in its place.
                        MainModule.Instance.Strategies.Strategies.Remove(sOld);

                        Strategy s;

                        // Compiled strategies are reused as they are; every other type is reread
                        // from its file so the window gets the current saved contents.
                        if (sOld.StrategyType != StrategyType.Compiled)
                        {
                            try
                            {
                                s = Strategy.FromFile(sOld.FileName);
                            }
                            catch (FileNotFoundException)
                            {
                                MessageBox.Show("Could not open the Strategy: \"" + sOld.Name + "\".  It was possibly moved out of this folder outside Wealth-Lab.  Please restart Wealth-Lab.", "Open Strategy");
                                // Returns at once: later selections are not opened and
                                // BuildParameterSliders is not reached.
                                return;
                            }

                            // Folder, file name, ID and description come from the library entry
                            // rather than the file, so the reloaded copy keeps its library
                            // identity.
                            s.Folder = sOld.Folder;
                            s.FileName = sOld.FileName;
                            s.ID = sOld.ID;
                            s.Description = sOld.Description;
                        }
                        else
                            s = sOld;

                        // Uses the default overload, so remembered settings apply and the strategy
                        // runs on the tree's selection.
                        ChartForm cf = OpenStrategyWindow(s);

                        // Add it back to the library...
                        MainModule.Instance.Strategies.Strategies.Add(s);

                        cf.Show();
                        // Parameters are loaded after Show, once the window has its WealthScript
                        // instance.
                        MainModule.Instance.Strategies.LoadStrategyParameters(cf.Strategy, cf.WealthScript);
                    }

                    // Built once after all selections are opened, so the sliders reflect the last
                    // strategy window opened.
                    BuildParameterSliders();
                    break;

                case DialogResult.Yes:
                    ChartForm cf1 = CreateNewStrategyWindow(true);
                    cf1.Show();
                    break;

                case DialogResult.No:
                    ChartForm cf2 = CreateNewStrategyWindow(false);
                    cf2.Show();
                    break;
            }
        }

        /// <summary>
        /// Keeps a single strategy center: an existing instance, possibly hosted by another main
        /// window, is brought forward with its host and restored from minimized or maximized. Only
        /// when none exists is a new one made a child of this form.
        /// </summary>
        public void OpenStrategyCenter()
        {
            if (StrategyCenterForm.Instance != null)
            {
                StrategyCenterForm.Instance.MyMainForm.BringToFront();
                StrategyCenterForm.Instance.BringToFront();
                StrategyCenterForm.Instance.WindowState = FormWindowState.Normal;
                return;
            }

            StrategyCenterForm sc = new StrategyCenterForm();
            sc.MdiParent = this;
            sc.Show();
        }

        private delegate void OpenOrderManagerCallback();

        /// <summary>
        /// Safe to call from any thread: off the UI thread, the call is marshalled synchronously
        /// through Invoke.
        /// </summary>
        public void OpenOrderManager()
        {
            if (this.InvokeRequired)
            {
                OpenOrderManagerCallback d = new OpenOrderManagerCallback(OpenOrderManagerThreadSafe);
                this.Invoke(d, new object[] { });
            }
            else
                OpenOrderManagerThreadSafe();
        }

        /// <summary>
        /// Same single-instance rule as the strategy center: an existing order manager and its host
        /// window are brought forward, and only otherwise is a new one created here.
        /// </summary>
        private void OpenOrderManagerThreadSafe()
        {
            if (OrdersAlertsForm.Instance != null)
            {
                OrdersAlertsForm.Instance.MyMainForm.BringToFront();
                OrdersAlertsForm.Instance.BringToFront();
                OrdersAlertsForm.Instance.WindowState = FormWindowState.Normal;
                return;
            }

            OrdersAlertsForm om = new OrdersAlertsForm();
            om.MdiParent = this;
            om.Show();
        }

        private delegate void OpenStrategyRankingCallback();

        /// <summary>
        /// Marshals to the UI thread the same way as OpenOrderManager.
        /// </summary>
        public void OpenStrategyRanking()
        {
            if (this.InvokeRequired)
            {
                OpenStrategyRankingCallback d = new OpenStrategyRankingCallback(OpenStrategyRankingThreadSafe);
                this.Invoke(d, new object[] { });
            }
            else
                OpenStrategyRankingThreadSafe();
        }

        /// <summary>
        /// No instance check here, so each call opens another ranking window.
        /// </summary>
        private void OpenStrategyRankingThreadSafe()
        {
            StrategyRanking sr = new StrategyRanking();
            sr.MdiParent = this;
            sr.Show();
        }

        /// <summary>
        /// Static, so it is shared across all MainForm instances rather than tied to this one.
        /// </summary>
        public static MainForm LastActivated
        {
            // The main window that loaded or was activated last.
            get { return MainForm._lastActivated; }
        }
    }

}
