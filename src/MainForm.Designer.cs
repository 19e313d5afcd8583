using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace WealthLabPro
{
    // Designer part of MainForm, written compactly with the small helpers at the end.
    public partial class MainForm
    {
        private bool _formClosedRaised;

        protected override void Dispose(bool disposing)
        {
            // Mono's Application.Exit closes the forms without raising FormClosed: its closing work runs here then.
            if (disposing && !_formClosedRaised)
                MainForm_FormClosed(this, new FormClosedEventArgs(CloseReason.ApplicationExitCall));
            if (disposing && (components != null))
                components.Dispose();
            Application.Idle -= MainForm_Idle;
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            SuspendLayout();

            // Components, timers and dialogs.
            drawingObjects = new WealthLab.ChartControl.DrawingObjectManager();
            asmChartStyles = new Fidelity.Components.AssemblyLoader { BaseClass = "ChartStyle" };
            streamer = new WealthLab.StreamingQuoteManager();
            timerStreamingSymbols = new Timer(components) { Interval = 1000 };
            timerStreamingSymbols.Tick += timerStreamingSymbols_Tick;
            timerResetTree = new Timer(components) { Interval = 100 };
            timerResetTree.Tick += timerResetTree_Tick;
            timerFi = new Timer(components);
            dlgSaveWorkspace = new SaveFileDialog { Filter = "Workspace files (*.ws)|*.ws", DefaultExt = "ws" };
            dlgOpenWorkspace = new OpenFileDialog { Filter = "Workspace files (*.ws)|*.ws", DefaultExt = "ws" };
            printPreviewDialog = new PrintPreviewDialog();
            pageSetupDialog = new PageSetupDialog();
            foreach (IComponent c in new IComponent[] { drawingObjects, asmChartStyles, streamer,
                dlgSaveWorkspace, dlgOpenWorkspace, printPreviewDialog, pageSetupDialog })
                components.Add(c);

            // Main menu.
            mniFile = Drop(Mi("&File"),
                mniNew = Drop(Mi("&New"),
                    mniNewChart = Mi("&Chart", mniNewChart_Click, Keys.Control | Keys.N),
                    mniNewQuote = Mi("&Quotes Window", mniNewQuote_Click),
                    sepNewQuote = Sep(),
                    mniNewEditor = Mi("Strategy from C&ode", mniNewEditor_Click),
                    mniNewBuilder = Mi("Strategy from &Rules", mniNewBuilder_Click),
                    mniNewCombinationStrategy = Mi("Co&mbination Strategy", mniNewCombinationStrategy_Click),
                    mniNewMultiStrategyBuilder = Mi("M&ulti-Strategy Builder"),
                    sepNewStrategy = Sep(),
                    mniNewDataSet = Mi("&Data Set...", mniNewDataSourceWizard_Click),
                    mniNewWorkspace2 = Mi("&Workspace", mniNewWorkspace_Click)),
                mniOpenStrategy = Mi("&Open Strategy...", mniOpenStrategy_Click, Keys.Control | Keys.O),
                mniOpenWorkspace = Mi("Open &Workspace...", mniLoadWorkspace_Click),
                sepChart = Sep(),
                mniSaveStrategy = Mi("&Save Strategy", btnSave_Click, Keys.Control | Keys.S),
                mniSaveStrategyAs = Mi("Save Strategy &As...", btnSaveAs_Click),
                sepSave = Sep(),
                mniPrint = Mi("&Print...", mniPrint_Click, Keys.Control | Keys.P),
                sepPreferences = Sep(),
                mniPreferences2 = Mi("Pr&eferences...", mniPreferences_Click),
                mniLogin = Mi("&Log In", btnFidelity_Click),
                sepExit = Sep(),
                mniExit = Mi("E&xit", mniExit_Click));
            // Delete has no shortcut, so the Delete key keeps working in text boxes.
            mniEdit = Drop(Mi("&Edit"),
                mniUndoDelete = Mi("&Undo Delete", mniUndoDelete_Click, Keys.Control | Keys.Z),
                toolStripSeparator1 = Sep(),
                mniCut = Mi("Cu&t", mniCut_Click, Keys.Control | Keys.X),
                mniCopy = Mi("&Copy", mniCopy_Click, Keys.Control | Keys.C),
                mniPaste = Mi("&Paste", mniPaste_Click, Keys.Control | Keys.V),
                mniDelete = Mi("&Delete", mniDelete_Click),
                toolStripSeparator4 = Sep(),
                mniSelectAll = Mi("Select &All", mniSelectAll_Click, Keys.Control | Keys.A),
                sepSelectAll = Sep(),
                mniFind = Mi("&Find...", mniFind_Click, Keys.Control | Keys.F),
                mniFindReplace = Mi("Find and &Replace...", mniFindReplace_Click, Keys.Control | Keys.H),
                toolStripSeparator5 = Sep(),
                mniSetTemplate = Mi("Set as Default &Template Code", mniSetTemplate_Click));
            mniView = Drop(Mi("&View"),
                mniViewToolbar = Mi("&Toolbar", mniViewToolbar_Click),
                mniViewNavBar = Mi("&Navigation Bar", mniViewNavBar_Click),
                mniNavIcons = Mi("Navigation Bar &Icons", mniNavIcons_Click),
                mniViewDrawingBar = Mi("Dr&awing Bar", mniViewDrawingBar_Click),
                mniViewDataPanel = Mi("&Data Panel", mniViewDataPanel_Click),
                mniViewTradeTicket = Mi("T&rade Ticket", mniViewTradeTicket_Click),
                mniViewStatusBar = Mi("&Status Bar", mniViewStatusBar_Click),
                sepView = Sep(),
                mniIndicators = Mi("Indi&cators", mniViewIndicators_Click, Keys.Control | Keys.I),
                mniFundamentals = Mi("&Fundamentals", mniViewFundamentals_Click),
                mniDataWindow = Mi("Data Windo&w", btnDataWindow_Click),
                sepIndicators = Sep(),
                mniHomePage = Mi("&Home Page", btnHome_Click),
                mniDebug = Mi("De&bug Window", mniViewDebug_Click));
            // Saved workspaces are appended after sepSaveWorkspace at run time.
            mniWorkspaces = Drop(Mi("W&orkspaces"),
                mniNewWorkspace3 = Mi("&New Workspace", mniNewWorkspace_Click),
                mniLoadWorkSpace = Mi("&Open Workspace...", mniLoadWorkspace_Click),
                mniSaveWorkSpace = Mi("&Save Workspace...", mniSaveWorkspace_Click),
                mniSetDefaultWorkspace = Mi("Save as &Default Workspace", mniSetDefaultWorkspace_Click),
                sepSaveWorkspace = Sep());
            mniTools = Drop(Mi("&Tools"),
                mniStrategyCenter = Mi("&Strategy Center", btnStrategyCenter_Click),
                mniStrategyRanking = Mi("Strategy &Ranking", btnStrategyRanking_Click),
                toolStripSeparator7 = Sep(),
                mniAccounts = Mi("&Accounts and Positions", btnAcctsPositions_Click),
                mniOrderManager = Mi("&Orders and Alerts", btnOrdersAlerts_Click),
                mniWealthSignals = Mi("&WealthSignals", mniWealthSignals_Click),
                sepTools = Sep(),
                mniDataManager = Mi("&Data Manager", mniManageData_Click),
                symbolInfoManagerToolStripMenuItem = Mi("S&ymbol Info Manager", symbolInfoManagerToolStripMenuItem_Click),
                mniIndexManager = Mi("&Index Manager", mniIndexManager_Click),
                mniOnDemand = Mi("O&n-Demand Data Updates", mniOnDemand_Click),
                sepQuickRef = Sep(),
                mniQuickRef = Mi("&QuickRef", mniQuickRef_Click),
                mniPreferences = Mi("&Preferences...", mniPreferences_Click),
                executeStrategyHiddenMenuItem = Mi("&Execute Strategy", btnGo_Click, Keys.F5));
            mniWindow = Drop(Mi("&Window"),
                mniCascade = Mi("&Cascade", mniCascade_Click),
                mniTileHorizontally = Mi("Tile &Horizontally", mniTileHorizontally_Click),
                mniTileVertically = Mi("Tile &Vertically", mniTileVertically_Click),
                toolStripSeparator2 = Sep(),
                mniClose = Mi("C&lose Window", mniClose_Click, Keys.Control | Keys.F4),
                toolStripSeparator3 = Sep(),
                mniCloseWorkspace = Mi("Close &Workspace", mniCloseWorkspace_Click));
            // mniAbout gets its final text in MainForm_Load.
            mniHelp = Drop(Mi("&Help"),
                mniUserGuide = Mi("&User Guide", btnHelp_Click, Keys.F1),
                mniLanguageGuide = Mi("WealthScript &Language Guide", mniLanguageGuide_Click),
                mniQuickRef2 = Mi("&QuickRef", mniQuickRef_Click),
                sepHelp = Sep(),
                mniFidelityCom = Mi("&Brokerage Web Site", mniFidelityCom_Click),
                mniWealthLabCom = Mi("&Back-Testing Web Site", mniWealthLabCom_Click),
                sepHelp2 = Sep(),
                mniSoftwareUpgrade = Mi("Check for Software &Upgrade", mniSoftwareUpgrade_Click),
                sepUpgrade = Sep(),
                mniAbout = Mi("&About", mniAbout_Click));
            mniDelete.ShortcutKeyDisplayString = "Del";
            mniDataWindow.Tag = "CS";
            mniNewMultiStrategyBuilder.Visible = false;
            executeStrategyHiddenMenuItem.Visible = false;
            mniCloseWorkspace.Visible = false;
            menuMain = new MenuStrip { Dock = DockStyle.Top };
            menuMain.Items.AddRange(new ToolStripItem[] {
                mniFile, mniEdit, mniView, mniWorkspaces, mniTools, mniWindow, mniHelp });
            mniEdit.Enabled = mniPrint.Enabled = false; // as EnableEditAndPrintMenu leaves them with no child window

            // Chart toolbar. Tag "*": always shown, "CS": charts and strategies, "S": strategies;
            // the style buttons get a ChartStyle Tag in MainForm_Load.
            toolbar = Bar(DockStyle.Top,
                dropdownNew = Drop(Item(new ToolStripDropDownButton(), "New", "*"),
                    mniNewChartDD = Mi("&Chart", mniNewChart_Click),
                    mniNewQuoteDD = Mi("&Quotes Window", mniNewQuote_Click),
                    sepNew = Sep(),
                    mniNewStrategyRulesDD = Mi("Strategy from &Rules", mniCreateWizard_Click),
                    newStrategyFromCodeToolStripMenuItem = Mi("Strategy from C&ode", mniNewEditor_Click),
                    sepNew2 = Sep(),
                    mniNewDataSetTB = Mi("&Data Set...", mniNewDataSourceWizard_Click),
                    mniNewWorkspaceTB = Mi("&Workspace", mniNewWorkspace_Click)),
                btnOpenStrategy = Tb("Open", "*", mniOpenStrategy_Click),
                btnSave = Tb("Save", "S", btnSave_Click),
                btnSaveAs = Tb("Save As", "S", btnSaveAs_Click),
                sepChartFile = Sep("*"),
                btnPreferencesTB = Tb("Preferences", "*", mniPreferences_Click),
                btnLogin = Tb("Log In", "*", btnFidelity_Click),
                sepSpacing = Sep("*"),
                lblSpacing = Item(new ToolStripLabel(), "Spacing:", "CS"),
                btnDecreaseSpacing = Tb("Narrower", "CS", btnDecreaseSpacing_Click, "Decrease bar spacing"),
                btnRestoreSpacing = Tb("Reset", "CS", btnRestoreSpacing_Click, "Restore bar spacing"),
                btnIncreaseSpacing = Tb("Wider", "CS", btnIncreaseSpacing_Click, "Increase bar spacing"),
                sepBarSpacing = Sep("CS"),
                tslblChartStyles = Item(new ToolStripLabel(), "Style:", "CS"),
                btnCandleStyle = Tb("Candle", null, btnChartStyle_Click),
                btnBarChart = Tb("Bar", null, btnChartStyle_Click),
                btnLineChart = Tb("Line", null, btnChartStyle_Click),
                tsmMoreChartStyles = Item(new ToolStripDropDownButton(), "More", "CS"),
                sepChartStyles = Sep("CS"),
                tslblOptions = Item(new ToolStripLabel(), "Show:", "CS"),
                btnLabelsVisible = Tb("Labels", "CS", btnLabelsVisible_Click),
                btnStatusBarVisible = Tb("Status", "CS", btnStatusBarVisible_Click),
                btnFundamentalsVisible = Tb("Items", "CS", btnFundamentalsVisible_Click),
                btnLinear = Tb("Linear", "CS", btnLinear_Click),
                btnLog = Tb("Log", "CS", btnLog_Click),
                btnIndicatorsTB2 = Tb("Indicators", "CS", mniViewIndicators_Click),
                btnFundamentalsTB2 = Tb("Fundamentals", "CS", mniViewFundamentals_Click),
                btnClearIndicators = Tb("Clear Indicators", "CS", btnClearIndicators_Click),
                btnPushCode = Tb("Push Code", "S", btnPushCode_Click),
                btnDataWindow = Tb("Data Window", "CS", btnDataWindow_Click),
                btnTradeTicket = Tb("Show Trade Ticket", "*", mniViewTradeTicket_Click),
                btnHelp = Tb("Help", "*", btnHelp_Click));
            btnTradeTicket.CheckStateChanged += btnTradeTicket_CheckStateChanged;

            // Navigation bar: the "P" items first; open windows are added to the drop-downs.
            toolbarNav = Bar(DockStyle.Top,
                btnHome = Tb("Home", "P", btnHome_Click),
                dropdownCharts = Drop(Item(new ToolStripDropDownButton(), "Charts && Strategies", "P"),
                    mniNewChart2 = Mi("New &Chart", mniNewChart_Click),
                    mniNewCode2 = Mi("New Strategy from C&ode", mniNewEditor_Click),
                    mniNewRules2 = Mi("New Strategy from &Rules", mniCreateWizard_Click),
                    mniNewMultiStrategyBuilder2 = Mi("New M&ulti-Strategy Builder"),
                    mniOpenStrategy2 = Mi("&Open Strategy...", mniOpenStrategy_Click),
                    sepChart2 = Sep(),
                    mniChartFront = Mi("&Bring All to Front", btnCharts_Click),
                    sepChartFront = Sep()),
                dropdownQuotes = Drop(Item(new ToolStripDropDownButton(), "Quotes", "P"),
                    mniNewQuote2 = Mi("New &Quotes Window", mniNewQuote_Click),
                    sepQuote2 = Sep(),
                    mniQuoteAll = Mi("&Bring All to Front", btnQuotes_Click),
                    sepQuoteFront = Sep()),
                btnStrategyCenter = Tb("Strategy Center", "P", btnStrategyCenter_Click),
                btnAcctsPositions = Tb("Accounts && Positions", "P", btnAcctsPositions_Click),
                btnOrdersAlerts = Tb("Orders && Alerts", "P", btnOrdersAlerts_Click),
                btnDataManager = Tb("Data Manager", "P", mniManageData_Click),
                btnTrade = Tb("Trade", "P", btnTrade_Click),
                sepDataManager = Sep(),
                btnIndicators = Tb("Indicators", null, mniViewIndicators_Click),
                btnFundamental = Tb("Fundamentals", null, mniViewFundamentals_Click),
                btnPreferences = Tb("Preferences", null, mniPreferences_Click));
            mniNewMultiStrategyBuilder2.Visible = false;
            btnTrade.CheckOnClick = true;

            // Drawing bar. MainForm_Load appends the helper tools, whose trend line stands in for
            // btnTrendline (it has no drawing type Tag, so it stays hidden).
            toolbarDrawing = Bar(DockStyle.Left,
                btnClearDrawingObjects = Tb("Clear", null, btnClearDrawingObjects_Click),
                btnCrossHair = Tb("Crosshair", null, btnCrossHair_Click),
                sepDeleteDrawing = Sep(),
                btnTrendline = Tb("Trend Line", null, btnChartObject_Click));
            toolbarDrawing.LayoutStyle = ToolStripLayoutStyle.VerticalStackWithOverflow;
            btnTrendline.Visible = false;

            // Status bar. Its designer items have no Tag: tagged labels are the ticker symbols.
            status = new StatusStrip { Dock = DockStyle.Bottom };
            status.Items.AddRange(new ToolStripItem[] {
                statusMessage = Sl("", statusMessage_Click),
                stlblHolder = Sl(""),
                statusSoftwareDownload = Sl("Downloading upgrade..."),
                statusDownloadProgressBar = new ToolStripProgressBar(),
                statusOrders = Sl("Orders: 0", statusOrders_Click),
                statusActive = Sl("Active Orders: 0"),
                statusStreamingProvider = Sl("Streaming", statusStreamingProvider_Click),
                statusStreamingStatus = Sl("(Disconnected)", statusStreamingStatus_Click),
                statusStreamingSymbolsOff = Sl("Symbols Off", statusStreamingSymbolsOff_Click),
                statusStreamingSymbolsOn = Sl("Symbols On", statusStreamingSymbolsOn_Click) });
            stlblHolder.Spring = true;
            statusSoftwareDownload.Visible = statusDownloadProgressBar.Visible = false;
            statusStreamingSymbolsOn.Visible = statusStreamingSymbolsOff.Visible = false;

            // Data panel: data sets strip, then the tree over the settings.
            toolbarDataSets = Bar(DockStyle.Top,
                lblDataSets = Item(new ToolStripLabel(), "Data Sets", null),
                linkNewDataSet = Item(new ToolStripLabel(), "New...", null, mniNewDataSourceWizard_Click));
            linkNewDataSet.IsLink = true;
            linkNewDataSet.Alignment = ToolStripItemAlignment.Right;
            treeDataSources = new WealthLab.DataSourceTreeView { Dock = DockStyle.Fill, AllowDrop = true };
            treeDataSources.DataSourceSelected += treeDataSources_DataSourceSelected;
            treeDataSources.SymbolSelected += treeDataSources_SymbolSelected;
            treeDataSources.DoubleClick += treeDataSources_DoubleClick;
            treeDataSources.ItemDrag += treeDataSources_ItemDrag;
            treeDataSources.DragOver += treeDataSources_DragOver;
            treeDataSources.MouseDown += treeDataSources_MouseDown;

            lblScale = Lbl("Scale", 4, 2, 164);
            scale = Ctl(new ScaleSelecter(), null, 4, 18, 164, 22);
            scale.ScaleChanged += scale_ScaleChanged;
            lblRange = Lbl("Data Range", 4, 44, 164);
            dataRange = Ctl(new BarDataRangeSelecter(), null, 4, 60, 164, 22);
            dataRange.DataRangeChanged += dataRange_DataRangeChanged;
            lblPositions = Lbl("Position Size", 4, 86, 164);
            posSize = Ctl(new PositionSizeSelecter(), null, 4, 102, 164, 22);
            posSize.PositionSizeChanged += posSize_PositionSizeChanged;
            lblSymbol = Lbl("Symbol", 4, 128, 164);
            cmbSymbol = Ctl(new ComboBox(), null, 4, 145, 118, 21);
            cmbSymbol.DropDownClosed += cmbSymbol_DropDownClosed;
            cmbSymbol.KeyPress += cmbSymbol_KeyPress;
            btnGo = Btn("Go", 126, 144, 42, btnGo_Click);
            btnGo.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            foreach (Control c in new Control[] { lblScale, scale, lblRange, dataRange, lblPositions, posSize,
                lblSymbol, cmbSymbol })
                c.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            toolbarParameters = Bar(DockStyle.Top, lblParameters = Item(new ToolStripLabel(), "Parameters", null));
            pnlParamBaseLinkParams = Ctl(new Panel(), null, 0, 0, 170, 20);
            pnlParamBaseLinkParams.Dock = DockStyle.Bottom;
            pnlParamBaseLinkParams.Controls.AddRange(new Control[] {
                linkSaveParams = Link("Save", 4, linkSaveParams_LinkClicked),
                linkResetParams = Link("Reset", 48, linkResetParams_LinkClicked),
                linkRerun = Link("Rerun", 96, linkRerun_LinkClicked) });
            popupPreferredValues = new ContextMenuStrip(components);
            mniStorePreferredValues = Mi("&Store Preferred Values", mniStorePreferredValues_Click);
            popupPreferredValues.Items.Add(mniStorePreferredValues);
            paramSliders = new WealthLab.ParameterSlidersContainer { Dock = DockStyle.Fill };
            paramSliders.ContextMenuStrip = popupPreferredValues;
            paramSliders.SliderValueChanged += paramSliders_SliderValueChanged;
            pnlParamBase = Ctl(new Panel(), null, 0, 172, 172, 149);
            pnlParamBase.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            pnlParamBase.Padding = new Padding(1);
            pnlParamBase.Paint += pnlParamBase_Paint;
            pnlParamBase.Controls.AddRange(new Control[] { paramSliders, pnlParamBaseLinkParams, toolbarParameters });

            // Sizes are set before the children are added so that their anchors hold.
            splitContainerDataPane = Ctl(new SplitContainer(), null, 0, 25, 172, 575);
            splitContainerDataPane.Orientation = Orientation.Horizontal;
            splitContainerDataPane.SplitterDistance = 250;
            splitContainerDataPane.Panel1.Controls.Add(treeDataSources);
            splitContainerDataPane.Panel2.Controls.AddRange(new Control[] { lblScale, scale, lblRange, dataRange,
                lblPositions, posSize, lblSymbol, cmbSymbol, btnGo, pnlParamBase });
            splitContainerDataPane.Dock = DockStyle.Fill;
            pnlTree = Ctl(new Panel(), null, 0, 0, 172, 600);
            pnlTree.Dock = DockStyle.Left;
            pnlTree.Controls.AddRange(new Control[] { splitContainerDataPane, toolbarDataSets });
            splitter = new Splitter { Dock = DockStyle.Left, Width = 4, MinSize = 100 };

            // Trade ticket: labels over the inputs, the quote line below.
            pnlTrade = Ctl(new Panel(), null, 0, 0, 1200, 62);
            pnlTrade.Dock = DockStyle.Top;
            pnlTrade.BorderStyle = BorderStyle.FixedSingle;
            pnlTrade.Controls.AddRange(new Control[] {
                lblTradeAcct = Lbl("Account", 6, 3, 90),
                cmbAccount = Cmb(6, 90, cmbAccount_SelectedIndexChanged),
                lblAcctType = Lbl("Type", 102, 3, 110),
                accountTypeSelector = Ctl(new AccountTypeSelector(), null, 102, 19, 110, 22),
                lblTradeSymbol = Lbl("Symbol", 218, 3, 70),
                txtTradeSymbol = Ctl(new TextBox(), null, 218, 19, 70, 21),
                lblTradeAction = Lbl("Action", 294, 3, 70),
                cmbTradeAction = Cmb(294, 70, cmbTradeAction_SelectedIndexChanged, "Buy", "Sell", "Short", "Cover"),
                lblTradeQty = Lbl("Quantity", 370, 3, 60),
                numTradeQty = Ctl(new CtrlLib.NumEdit(), null, 370, 19, 60, 21),
                lblTradeOrder = Lbl("Order", 436, 3, 70),
                cmbTradeOrder = Cmb(436, 70, cmbTradeOrder_SelectedIndexChanged, "Market", "Limit", "Stop"),
                lblTradePrice = Lbl("Price", 512, 3, 70),
                numTradePrice = Ctl(new CtrlLib.NumEdit(), null, 512, 19, 70, 21),
                lbTradeDirected = Lbl("Route", 588, 3, 90),
                cmbTradeRoute = Cmb(588, 90, cmbTradeRoute_SelectedIndexChanged),
                lblTradeTIF = Lbl("Time in Force", 684, 3, 80),
                cmbTradeTIF = Cmb(684, 80, enablePlaceButtons),
                btnPlaceOrder = Btn("Place", 772, 18, 60, btnTradePlace_Click),
                btnStageOrder = Btn("Stage", 836, 18, 60, btnStageOrder_Click),
                btnLoginTradeTicket = Btn("Log In", 900, 18, 70, btnFidelity_Click),
                lblLast = Lbl("Last: ", 6, 44, 110),
                lblBid = Lbl("Bid: ", 120, 44, 110),
                lblAsk = Lbl("Ask: ", 234, 44, 110),
                lblAsOf = Lbl("As of ", 350, 44, 240),
                btnDockDown = Btn("Dock Bottom", 1084, 3, 84, btnDockDown_Click),
                btnDockUp = Btn("Dock Top", 1084, 3, 84, btnDockUp_Click),
                btnCloseTradeTicket = Btn("X", 1172, 3, 24, btnCloseTradeTicket_Click) });
            txtTradeSymbol.CharacterCasing = CharacterCasing.Upper;
            numTradeQty.InputType = CtrlLib.NumEdit.NumEditType.Number;
            numTradePrice.InputType = CtrlLib.NumEdit.NumEditType.Decimal;
            numTradePrice.Enabled = btnPlaceOrder.Enabled = btnStageOrder.Enabled = btnDockUp.Visible = false;
            btnDockDown.Anchor = btnDockUp.Anchor = btnCloseTradeTicket.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            txtTradeSymbol.TextChanged += enablePlaceButtons;
            numTradeQty.TextChanged += enablePlaceButtons;
            numTradePrice.TextChanged += enablePlaceButtons;
            txtTradeSymbol.Leave += txtTradeSymbol_Leave;

            // Every item and control is named after its field (btnCrossHair_Click tests Name).
            foreach (FieldInfo field in typeof(MainForm).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                object value = field.GetValue(this);
                if (value is ToolStripItem item)
                    item.Name = field.Name;
                else if (value is Control control)
                    control.Name = field.Name;
            }

            // Docking runs from the last control added to the first: the menu is outermost and
            // the MDI client, added by IsMdiContainer before the others, fills the rest.
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1200, 760);
            IsMdiContainer = true;
            KeyPreview = true;
            MainMenuStrip = menuMain;
            Name = "MainForm";
            Text = "WealthLabPro";
            Controls.AddRange(new Control[] {
                toolbarDrawing, splitter, pnlTree, pnlTrade, toolbar, toolbarNav, status, menuMain });
            Load += MainForm_Load;
            MdiChildActivate += MainForm_MdiChildActivate;
            Application.Idle += MainForm_Idle;
            FormClosing += MainForm_FormClosing;
            FormClosed += MainForm_FormClosed;
            FormClosed += delegate { _formClosedRaised = true; };
            Activated += MainForm_Activated;
            KeyDown += MainForm_KeyDown;
            ResumeLayout(false);
            PerformLayout();
        }

        private static T Item<T>(T item, string text, string tag, EventHandler click = null) where T : ToolStripItem
        {
            item.Text = text;
            item.Tag = tag;
            if (click != null)
                item.Click += click;
            return item;
        }

        private static ToolStripMenuItem Mi(string text, EventHandler click = null, Keys keys = Keys.None)
        {
            ToolStripMenuItem item = Item(new ToolStripMenuItem(), text, null, click);
            item.ShortcutKeys = keys;
            return item;
        }

        private static ToolStripButton Tb(string text, string tag, EventHandler click = null, string tip = null)
        {
            ToolStripButton button = Item(new ToolStripButton(), text, tag, click);
            button.DisplayStyle = ToolStripItemDisplayStyle.Text;
            button.ToolTipText = tip;
            return button;
        }

        private static ToolStripSeparator Sep(string tag = null)
        {
            return Item(new ToolStripSeparator(), null, tag);
        }

        private static ToolStripStatusLabel Sl(string text, EventHandler click = null)
        {
            return Item(new ToolStripStatusLabel(), text, null, click);
        }

        private static T Drop<T>(T owner, params ToolStripItem[] items) where T : ToolStripDropDownItem
        {
            owner.DropDownItems.AddRange(items);
            return owner;
        }

        private static ToolStrip Bar(DockStyle dock, params ToolStripItem[] items)
        {
            ToolStrip bar = new ToolStrip { Dock = dock, GripStyle = ToolStripGripStyle.Hidden };
            bar.Items.AddRange(items);
            return bar;
        }

        private static T Ctl<T>(T c, string text, int x, int y, int w, int h) where T : Control
        {
            if (text != null)
                c.Text = text;
            c.Bounds = new Rectangle(x, y, w, h);
            return c;
        }

        private static Label Lbl(string text, int x, int y, int w)
        {
            return Ctl(new Label(), text, x, y, w, 15);
        }

        private static Button Btn(string text, int x, int y, int w, EventHandler click)
        {
            Button button = Ctl(new Button(), text, x, y, w, 23);
            button.Click += click;
            return button;
        }

        // A drop-down list preselecting its first item; the handler is wired after that.
        private static ComboBox Cmb(int x, int w, EventHandler changed, params string[] items)
        {
            ComboBox combo = Ctl(new ComboBox(), null, x, 19, w, 21);
            combo.DropDownStyle = ComboBoxStyle.DropDownList;
            combo.Items.AddRange(items);
            if (items.Length > 0)
                combo.SelectedIndex = 0;
            combo.SelectedIndexChanged += changed;
            return combo;
        }

        private static LinkLabel Link(string text, int x, LinkLabelLinkClickedEventHandler click)
        {
            LinkLabel link = Ctl(new LinkLabel(), text, x, 3, 40, 15);
            link.AutoSize = true;
            link.LinkClicked += click;
            return link;
        }
    }
}
