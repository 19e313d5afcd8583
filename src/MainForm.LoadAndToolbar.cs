/*
 * Sets up the workspace window when it loads and handles its toolbar and menu clicks. On load it
 * turns saved settings into menu checks and control visibility, builds chart-style and
 * drawing-object buttons from types found next to the executable, and fills the account and route
 * lists. The first window to load also opens the default workspace or the home page. Each
 * chart-style button keeps a ChartStyle instance in its Tag, and the two
 * CreateInstanceOfSelectedChartStyle overloads make fresh instances from those. MdiChildActivate
 * syncs the toolbar, data panel and bound controls to the active child, and the click handlers
 * push toolbar changes back to the active chart (or to every chart when Ctrl is held) and into
 * MainModule settings.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Drawing;
using System.Reflection;



using WealthLab;
using WealthLab.Indicators;
using WealthLab.ChartControl;

using Fidelity.Components;

using PreEmptive.Attributes;
using log4net;

namespace WealthLabPro
{
    [ObfuscationAttribute(Exclude = true)]
    /// <summary>
    /// Summary description for MainForm.
    /// </summary>
    public partial class MainForm : System.Windows.Forms.Form, IItemTracker<ChartForm>, IItemTracker<QuotesForm>, IConnectionStatus, INotifier
    {
        private void MainForm_Load(object sender, System.EventArgs e)
        {
            // The increment happens before the comparison, so the form whose load raises the
            // counter to exactly 1 becomes the main form. A form whose load takes it to 2 or more
            // skips the main-form-only block below.
            Interlocked.Increment(ref _mainFormCount);
            _isMainForm = (_mainFormCount == 1);

            UpdateCloseWorkspaceMenu();

            _lastActivated = this; // assume we are last activated, may be changed to call in ShowToolbarButtons
            // The new-quote menu items and the quotes dropdown are shown only when the auth
            // provider allows streaming.
            mniNewQuote.Visible = MainModule.Instance.AuthProvider.AllowStreaming;
            mniNewQuoteDD.Visible = MainModule.Instance.AuthProvider.AllowStreaming;
            dropdownQuotes.Visible = MainModule.Instance.AuthProvider.AllowStreaming;

            string sApplication;

            // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one, so only a 64-bit process
            // gets the edition suffix in its title.
            if (IntPtr.Size == 8)
            {
                sApplication = MainModule.Instance.AuthProvider.ApplicationName + "    64-bit Edition";
            }
            else
            {
                sApplication = MainModule.Instance.AuthProvider.ApplicationName;
            }
            Text = sApplication; //required for reset user interface
            mniLogin.Text = MainModule.Instance.AuthProvider.LoginPhrase;
            mniLogin.Image = (Image)MainModule.Instance.AuthProvider.Glyph;
            mniAbout.Text = "&About " + MainModule.Instance.AuthProvider.ApplicationName + " ...";
            btnHelp.ToolTipText = MainModule.Instance.AuthProvider.ApplicationName + " Help";

            // The second argument of Settings.Get is the value used when the key has never been
            // saved, so a fresh profile starts with labels, status panels and fundamentals shown.
            btnLabelsVisible.Checked = MainModule.Instance.Settings.Get("IndicatorLabelsVisible", true);
            btnStatusBarVisible.Checked = MainModule.Instance.Settings.Get("StatusBarVisible", true);
            btnFundamentalsVisible.Checked = MainModule.Instance.Settings.Get("FundamentalItemsVisible", true);

            mniOnDemand.Checked = MainModule.Instance.Settings.Get("OnDemandDataEnabled", true);

            // The data sources get the on-demand flag right away, so they match the menu check
            // from startup and not only after the first click.
            MainModule.Instance.DataSources.OnDemandUpdatesEnabled = mniOnDemand.Checked;
            // The data tree width comes from settings and defaults to 172 pixels.
            pnlTree.Width = MainModule.Instance.Settings.Get("DataTreeWidth", 172);
            // assume everything is closed
            SetDataPanelState(false, false, false, false, false);

            // only part will be happening in here by others
            if (_isMainForm)
            {
                // Only the main form reads the saved trade-ticket choice. On other forms
                // mniViewTradeTicket.Checked keeps whatever it had before, and that value still
                // decides pnlTrade.Visible below.
                mniViewTradeTicket.Checked = MainModule.Instance.Settings.Get("ShowTradeTicket", true);

                AuthenticationProvider auth = MainModule.Instance.AuthProvider;
                // The installer download events are subscribed only by the main form, so later
                // workspace windows add no handlers for them.
                auth.OnInstallerDownloadComplete += new AuthenticationProvider._DownloadFileCompleted(auth_OnInstallerDownloadComplete);
                auth.OnInstallerDownloadProgressChanged += new AuthenticationProvider._DownloadProgressChanged(auth_OnInstallerDownloadProgressChanged);


                btnLogin.Text = auth.LoginPhrase;
                btnLogin.Visible = auth.LoginButtonVisible;

                mniSoftwareUpgrade.Visible = auth.SupportsSoftwareUpgrade;
                sepUpgrade.Visible = auth.SupportsSoftwareUpgrade;
            }

            btnLogin.Image = (Image)MainModule.Instance.AuthProvider.Glyph;

            ShowLoggedInState(MainModule.Instance.IsAuthenticated);

            bool visibleTradeTicket = MainModule.Instance.AuthProvider.ShowTradeTicket;
            // The trade panel needs both the user's menu check and the provider's permission. For
            // example, if the menu is checked but ShowTradeTicket is false, the panel stays hidden
            // and its menu item and buttons are hidden too.
            pnlTrade.Visible = (mniViewTradeTicket.Checked) ? visibleTradeTicket : false;
            mniViewTradeTicket.Visible = visibleTradeTicket;
            btnTrade.Visible = visibleTradeTicket;
            btnTradeTicket.Visible = visibleTradeTicket;

            // The dock side is set before the two buttons copy pnlTrade.Visible, so their checked
            // state reflects the final panel state.
            SetTradeTicketDockState(MainModule.Instance.Settings.Get("TradeTicketDockBottom", false));

            btnTradeTicket.Checked = pnlTrade.Visible;
            btnTrade.Checked = pnlTrade.Visible;

            mniViewNavBar.Checked = MainModule.Instance.Settings.Get("ShowNavBar", true);
            toolbarNav.Visible = mniViewNavBar.Checked;

            mniNavIcons.Checked = MainModule.Instance.Settings.Get("ShowNavBarIcons", false);
            // The nav-icon check is restored first because ShowNavBarIcons is called right after
            // it to apply the setting.
            ShowNavBarIcons();

            mniViewToolbar.Checked = MainModule.Instance.Settings.Get("ShowToolbar", true);
            toolbar.Visible = mniViewToolbar.Checked;

            mniViewDataPanel.Checked = MainModule.Instance.Settings.Get("ShowDataPanel", true);
            pnlTree.Visible = mniViewDataPanel.Checked;

            mniViewDrawingBar.Checked = MainModule.Instance.Settings.Get("ShowDrawingBar", true);
            toolbarDrawing.Visible = mniViewDrawingBar.Checked;

            mniViewStatusBar.Checked = MainModule.Instance.Settings.Get("ShowStatusBar", true);
            status.Visible = mniViewStatusBar.Checked;

            BuildParameterSliders();

            posSize.PositionSize = MainModule.Instance.Executor.PosSize;
            dataRange.DataRange = MainModule.Instance.DataRange;

            // The tree is registered as an observer of the data sources before it is populated
            // from them further down.
            MainModule.Instance.DataSources.RegisterObserver(treeDataSources);

            // determine screen resolution and adjust window size accordingly
            Rectangle r = Screen.PrimaryScreen.Bounds;
            // The window is sized from the primary screen, less 40 pixels of width and 80 of
            // height. For example, a 1920x1080 screen gives an 1880x1000 window.
            Width = r.Width - 40;
            Height = r.Height - 80;

            drawingObjects.RootPath = MainModule.Instance.DataPath;

            // The first data set is expanded only when the setting allows it and the tree has at
            // least one node. With an empty tree, Nodes[0] is never touched.
            treeDataSources.Populate(MainModule.Instance.DataSources);
            if (MainModule.Instance.Settings.Get("ExpandFirstDataSet", true) &&
                treeDataSources.Nodes.Count > 0)
                treeDataSources.Nodes[0].Expand();

            // load chart styles
            asmChartStyles.Path = Path.GetDirectoryName(Application.ExecutablePath);
            // The saved style name is compared with each style's FriendlyName to decide which
            // button starts checked. It defaults to "CandleStick".
            string chartStyleSelected = MainModule.Instance.Settings.Get("ChartStyleSelected", "CandleStick");

            // One instance is created for each chart-style type found. The candle, bar and line
            // styles go into the Tags of their fixed buttons. Every other style gets a new button
            // in the "more" dropdown, wired to btnChartStyle_Click. Later code casts these Tags
            // back to ChartStyle.
            foreach (Type type in asmChartStyles.Types)
            {
                ChartStyle chartStyle = (ChartStyle)asmChartStyles.CreateInstance(type);

                if (chartStyle is WealthLab.ChartStyles.CandleChartStyle)
                {
                    btnCandleStyle.Tag = chartStyle;
                    btnCandleStyle.Checked = (chartStyle.FriendlyName == chartStyleSelected);
                }
                else if (chartStyle is WealthLab.ChartStyles.BarChartStyle)
                {
                    btnBarChart.Tag = chartStyle;
                    btnBarChart.Checked = (chartStyle.FriendlyName == chartStyleSelected);
                }
                else if (chartStyle is WealthLab.ChartStyles.LineChartStyle)
                {
                    btnLineChart.Tag = chartStyle;
                    btnLineChart.Checked = (chartStyle.FriendlyName == chartStyleSelected);
                }
                else
                {
                    ToolStripButton btn = new ToolStripButton(chartStyle.FriendlyName, (Image)chartStyle.Glyph);
                    btn.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                    tsmMoreChartStyles.DropDownItems.Add(btn);
                    // Fuchsia pixels in the style glyph are drawn as transparent.
                    btn.ImageTransparentColor = Color.Fuchsia;

                    btn.Tag = chartStyle;
                    btn.Click += new System.EventHandler(btnChartStyle_Click);
                    btn.Checked = (chartStyle.FriendlyName == chartStyleSelected);
                }
            }

            // The Workspaces folder lives under DataPath. It is created here if missing, so
            // loading Default.ws below and any later workspace saves have a folder to use.
            _workspaceFolder = MainModule.Instance.DataPath + "\\Workspaces";

            if (!Directory.Exists(_workspaceFolder))
            {
                Directory.CreateDirectory(_workspaceFolder);
            }

            // _firstWindow is cleared inside this block, so the default-workspace and home-page
            // startup runs for the first window that reaches it, and that window is marked with
            // _isFirstMainForm.
            if (_firstWindow) // only do this part the first time a window is created
            {
                /* It appears that it is not necessary to explicitly assign
                 * an Instance... It happens as as side efffect. */
                MainModule.Instance.Settings.Get(this, "MainForm");

                _firstWindow = false; // we are done, effectively
                _isFirstMainForm = true;

                // Startup order: if Default.ws exists it is loaded, and if it opened no MDI
                // children the general ("G") toolbar is shown. If it doesn't exist, the home page
                // opens when ShowHomePage is on; otherwise the general toolbar is shown.
                string workspace = MainModule.Instance.DataPath + "\\Workspaces\\Default.ws";
                if (File.Exists(workspace))
                {
                    LoadWorkspace(workspace);

                    if (MdiChildren.Length == 0)
                    {
                        ShowToolbarButtons("G");
                    }
                }
                else if (MainModule.Instance.Settings.Get("ShowHomePage", true))
                {
                    // PerformClick raises btnHome's Click event as if the user had pressed it, so
                    // the home page opens through the normal button path.
                    btnHome.PerformClick();
                }
                else
                {
                    ShowToolbarButtons("G");
                }
            }

            // find all drawing objects
            var assembly = new AssemblyLoader();
            // The loader is pointed at DrawingObjectHelper subclasses in the executable's folder.
            // Each one is created below to read its group, name, glyph and drawing type.
            assembly.BaseClass = "DrawingObjectHelper";
            assembly.Path = Path.GetDirectoryName(Application.ExecutablePath);

            // create the drawing object toolbar buttons
            ToolStripButton button;
            // The loop walks the group enum from Lines to Candles inclusive by incrementing it, so
            // the buttons come out grouped in enum order. Every type is scanned again for each
            // group, creating a new helper each time.
            for (DrawingObjectHelper.ToolBarGroup group = DrawingObjectHelper.ToolBarGroup.Lines; group <= DrawingObjectHelper.ToolBarGroup.Candles; group++)
            {
                int n = 0;
                DrawingObjectHelper instance = null;
                foreach (Type type in assembly.Types)
                {
                    // After the inner loop, instance holds the last helper created, whatever its
                    // group. GroupSeparator(group) below is asked of that helper with the current
                    // group.
                    instance = (DrawingObjectHelper)assembly.CreateInstance(type);
                    if (instance.Grouping == group)
                    {
                        // Clicks go to btnChartObject_Click, which reads the drawing object Type
                        // stored in the Tag.
                        button = new ToolStripButton(instance.FriendlyName, (Image)instance.Glyph, new EventHandler(btnChartObject_Click));
                        string tip = string.Format("{0} \nGroup: {1}", instance.Description, instance.Grouping.ToString());
                        button.ToolTipText = tip;
                        button.Tag = instance.DrawingObjectType;
                        button.DisplayStyle = ToolStripItemDisplayStyle.Image;
                        // White pixels in drawing-tool glyphs are drawn as transparent.
                        button.ImageTransparentColor = Color.White;
                        toolbarDrawing.Items.Add(button);
                        n++;
                    }
                }

                // A separator follows a group only when that group produced at least one button.
                // Since n > 0 means the inner loop created at least one helper, instance is not
                // null when GroupSeparator is called.
                if (n > 0 && instance.GroupSeparator(group))
                    toolbarDrawing.Items.Add(new ToolStripSeparator());
            }

            // Only the first main form keeps its status bar. Every other window hides it and also
            // clears the menu check, so that check no longer mirrors the saved setting.
            status.Visible = IsFirstMainForm && mniViewStatusBar.Checked;
            mniViewStatusBar.Checked = IsFirstMainForm && mniViewStatusBar.Checked;

            // IgnoreCalls stays true while the account and route combos are refilled, so the
            // selector does not react to those changes. It is switched back on and initialised
            // only when a broker provider exists.
            accountTypeSelector.IgnoreCalls = true;
            cmbAccount.Items.Clear();
            foreach (string acctNumber in MainModule.Instance.AccountNumbers)
            {
                cmbAccount.Items.Add(acctNumber);
            }

            // IndexOf gives -1 when the default account is not in the list. The next line then
            // falls back to the first account; if the list is empty, the selection stays at -1.
            cmbAccount.SelectedIndex = cmbAccount.Items.IndexOf(MainModule.Instance.DefaultAccountNumber);
            if (cmbAccount.SelectedIndex == -1 && cmbAccount.Items.Count > 0) cmbAccount.SelectedIndex = 0;
            if (MainModule.Instance.BrokerProvider != null)
            {
                cmbTradeRoute.Items.Clear();
                foreach (string route in MainModule.Instance.BrokerProvider.Routes)
                    cmbTradeRoute.Items.Add(route);

                // The first route is selected only when the broker lists at least one.
                if (cmbTradeRoute.Items.Count > 0) cmbTradeRoute.SelectedIndex = 0;

                accountTypeSelector.IgnoreCalls = false;
                accountTypeSelector.InitAccountTradeType(cmbAccount.Text, cmbTradeAction.Text);
            }

            OrdersUpdated();

            // The dynamic menu items and workspace plugin entries held by MainModule are added to
            // this window on every load, so each workspace window gets its own copy.
            foreach (DynamicMenuItem dmi in MainModule.Instance.DynamicMenuitems)
                AddDynamicMenuItem(dmi);

            foreach (string plugin in MainModule.Instance.WorkspaceMenuItems)
                AddWorkspaceMenuItem(plugin);

            // The loader is disposed when the using block ends. The only thing kept is whether
            // drag-and-drop fundamentals exist, which controls whether the fundamental button and
            // menu are shown.
            using (FundamentalsLoader fl = new FundamentalsLoader())
            {
                fl.DataHost = MainModule.Instance.DataSources;
                _foundDragDropFundamentals = fl.HasDragDropFundamentals;
                btnFundamental.Visible = _foundDragDropFundamentals;
                mniFundamentals.Visible = _foundDragDropFundamentals;
            }
        }

        /// <summary>
        /// Finds the checked style button in this order: bar, candle, line, then the "more"
        /// dropdown. It returns a new instance of that style's type, so a chart never holds the
        /// shared instance kept in a button's Tag. It returns null when no style is checked.
        /// </summary>
        private ChartStyle CreateInstanceOfSelectedChartStyle()
        {
            ChartStyle chart = null;
            if (btnBarChart.Checked)
                chart = (ChartStyle)btnBarChart.Tag;
            else if (btnCandleStyle.Checked)
                chart = (ChartStyle)btnCandleStyle.Tag;
            else if (btnLineChart.Checked)
                chart = (ChartStyle)btnLineChart.Tag;
            else
            {
                // In the dropdown, only ToolStripButton items are considered, and the first
                // checked one wins.
                foreach (ToolStripItem item in tsmMoreChartStyles.DropDownItems)
                {
                    if (item is ToolStripButton)
                    {
                        var btn = item as ToolStripButton;
                        if (btn.Checked)
                        {
                            chart = (ChartStyle)btn.Tag;
                            break;
                        }
                    }
                }
            }

            if (chart == null)
                return null;

            // A new object is created from the matched instance's runtime type through the style
            // assembly loader.
            Type type = chart.GetType();
            chart = (ChartStyle)asmChartStyles.CreateInstance(type);
            return chart;
        }

        /// <summary>
        /// Works like the parameterless overload but matches by FriendlyName instead of checked
        /// state. It expects MainForm_Load to have put a ChartStyle in all three fixed button Tags,
        /// since they are cast and read without a null check. It returns null when no name matches.
        /// </summary>
        private ChartStyle CreateInstanceOfSelectedChartStyle(string chartStyle)
        {
            ChartStyle chart = null;

            ChartStyle style;

            style = (ChartStyle)btnBarChart.Tag;
            if (style.FriendlyName == chartStyle)
                chart = style;
            else
            {
                style = (ChartStyle)btnCandleStyle.Tag;
                if (style.FriendlyName == chartStyle)
                    chart = style;
                else
                {
                    style = (ChartStyle)btnLineChart.Tag;
                    if (style.FriendlyName == chartStyle)
                        chart = style;
                    else
                    {
                        foreach (ToolStripItem item in tsmMoreChartStyles.DropDownItems)
                        {
                            if (item is ToolStripButton)
                            {
                                // Every ToolStripButton in the dropdown is expected to carry a
                                // ChartStyle Tag, as the load code sets.
                                style = (ChartStyle)item.Tag;
                                if (style.FriendlyName == chartStyle)
                                {
                                    chart = style;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            if (chart == null)
                return null;

            Type type = chart.GetType();
            chart = (ChartStyle)asmChartStyles.CreateInstance(type);
            return chart;
        }

        /// <summary>
        /// Keeps a single indicators window: the existing one is brought forward, or a new one is
        /// shown if none exists.
        /// </summary>
        private void mniViewIndicators_Click(object sender, System.EventArgs e)
        {
            if (IndicatorsForm.Instance != null)
            {
                IndicatorsForm.Instance.BringToFront();
            }
            else
            {
                IndicatorsForm form = new IndicatorsForm();
                form.Show();
            }
        }

        private void mniManageData_Click(object sender, EventArgs e)
        {
            CreateDataManager();
        }

        /// <summary>
        /// The requested state is the opposite of the current check. This handler does not flip the
        /// check itself.
        /// </summary>
        private void mniOnDemand_Click(object sender, System.EventArgs e)
        {
            MainModule.Instance.SetOnDemand(!mniOnDemand.Checked);
        }

        private void mniNewDataSourceWizard_Click(object sender, System.EventArgs e)
        {
            MainModule.Instance.CreateNewDataSource();
        }

        private void mniCreateWizard_Click(object sender, System.EventArgs e)
        {
            CreateNewStrategyWindow(false);
        }

        /// <summary>
        /// Same single-window pattern as the indicators handler, for the fundamentals window.
        /// </summary>
        private void mniViewFundamentals_Click(object sender, System.EventArgs e)
        {
            if (FundamentalsForm.Instance != null)
            {
                FundamentalsForm.Instance.BringToFront();
            }
            else
            {
                FundamentalsForm form = new FundamentalsForm();
                form.Show();
            }
        }

        /// <summary>
        /// ShowToolbarButtons("G") is called after Show, so it runs after the new form's load
        /// handler has set up its toolbars.
        /// </summary>
        private void mniNewWorkspace_Click(object sender, System.EventArgs e)
        {
            MainForm form = new MainForm();
            form.Show();
            form.ShowToolbarButtons("G");
        }

        /// <summary>
        /// All navigation buttons are first reset to the unchecked colour. Then the branch for the
        /// active child's type highlights one button and sets the data panel flags. A chart window
        /// is handled after this chain through ActiveChartWindow, so its settings override anything
        /// set here.
        /// </summary>
        private void MainForm_MdiChildActivate(object sender, System.EventArgs e) // just a generic update
        {
            // un-check toolstrip buttons
            btnAcctsPositions.BackColor = _colorUnchecked;
            btnOrdersAlerts.BackColor = _colorUnchecked;
            btnStrategyCenter.BackColor = _colorUnchecked;
            btnHome.BackColor = _colorUnchecked;
            dropdownCharts.BackColor = _colorUnchecked;
            dropdownQuotes.BackColor = _colorUnchecked;
            btnDataManager.BackColor = _colorUnchecked;

            BuildParameterSliders();

            // With no active child, the window falls back to the general toolbar, enabled controls
            // and a data panel with everything off.
            if (ActiveMdiChild == null)
            {
                ShowToolbarButtons("G");
                EnableControls(true);
                SetDataPanelState(false, false, false, false, false);
            }
            else
            {
                if (ActiveMdiChild is HomeForm)
                {
                    ShowToolbarButtons("G");
                    EnableControls(true);
                    btnHome.BackColor = _colorChecked;
                    SetDataPanelState(false, false, false, false, false);
                }
                else if (ActiveMdiChild is SymbolManagerForm)
                {
                    ShowToolbarButtons("G");
                    EnableControls(true);
                    SetDataPanelState(false, false, false, false, false);
                }
                else if (ActiveMdiChild is AccountsPositionsForm)
                {
                    ShowToolbarButtons("G");
                    EnableControls(true);
                    btnAcctsPositions.BackColor = _colorChecked;
                    SetDataPanelState(false, false, false, false, false);
                }
                else if (ActiveMdiChild is OrdersAlertsForm)
                {
                    ShowToolbarButtons("G");
                    EnableControls(true);
                    btnOrdersAlerts.BackColor = _colorChecked;
                    SetDataPanelState(false, false, false, false, false);
                }
                else if (ActiveMdiChild is StrategyCenterForm)
                {
                    ShowToolbarButtons("G");
                    EnableControls(true);
                    btnStrategyCenter.BackColor = _colorChecked;
                    SetDataPanelState(false, false, false, false, false);
                }
                else if (ActiveMdiChild is DataManagerForm)
                {
                    ShowToolbarButtons("G");
                    EnableControls(true);
                    btnDataManager.BackColor = _colorChecked;
                    SetDataPanelState(false, false, false, false, false);
                }
                else if (ActiveMdiChild is QuotesForm)
                {
                    ShowToolbarButtons("G");
                    EnableControls(true);
                    dropdownQuotes.BackColor = _colorChecked;
                    // Each quotes menu item's Tag holds its window, so only the item whose Tag is
                    // the active child by reference gets checked.
                    foreach (ToolStripItem item in dropdownQuotes.DropDownItems)
                    {
                        var menuItem = item as ToolStripMenuItem;
                        if (menuItem != null)
                        {
                            menuItem.Checked = (menuItem.Tag == ActiveMdiChild);
                        }
                    }
                    SetDataPanelState(false, true, false, false, false);
                }
                else if (ActiveMdiChild is StrategyRanking)
                {
                    ShowToolbarButtons("G");
                    EnableControls(true);
                    SetDataPanelState(true, true, true, true, false);
                    var sr = ActiveMdiChild as StrategyRanking;
                    sr.Activate(true);
                    // The tree selects the symbol when the ranking has both a data set and a
                    // symbol. With only a data set, the data source is selected instead. This
                    // happens before UpdateToolBarForDataSource, which reads the current data
                    // source.
                    if ((sr.DataSet != null) && (sr.Symbol != ""))
                    {
                        treeDataSources.SelectSymbol(sr.DataSet, sr.Symbol);
                        cmbSymbol.Text = sr.Symbol;
                    }
                    else if (sr.DataSet != null)
                        treeDataSources.SelectDataSource(sr.DataSet);

                    UpdateToolBarForDataSource();

                    if (sr.DataRange != null)
                        dataRange.DataRange = sr.DataRange;

                    if (sr.PositionSize != null)
                        posSize.PositionSize = sr.PositionSize;

                    scale.DataScale = sr.BarDataScale;

                    // In multi-symbol mode the symbol box is cleared even if a symbol was just
                    // written into it above.
                    if (sr.MultiSymbolMode)
                        cmbSymbol.Text = "";
                    sr.Activate(false);
                }
            }

            ChartForm child = ActiveChartWindow;
            if (child != null)
            {
                // Controls are disabled while the chart is busy. EnableControls is applied again
                // at the end, after all bindings.
                EnableControls(!child.IsBusy);

                dropdownCharts.BackColor = _colorChecked;
                foreach (ToolStripItem item in dropdownCharts.DropDownItems)
                {
                    var menuItem = item as ToolStripMenuItem;
                    if (menuItem != null)
                    {
                        menuItem.Checked = (menuItem.Tag == child);
                    }
                }

                if (child.Strategy != null)
                {
                    ShowToolbarButtons("S");
                    // Advice strategies turn on all five data-panel flags. Backtest and any other
                    // type turn on the first four.
                    switch (child.Strategy.StrategyType)
                    {
                        case StrategyType.Backtest:
                        default:
                            {
                                SetDataPanelState(true, true, true, true, false);
                                break;
                            }
                        case StrategyType.Advice:
                            {
                                SetDataPanelState(true, true, true, true, true);
                                break;
                            }
                    }
                }
                else
                {
                    ShowToolbarButtons("C");
                    SetDataPanelState(true, true, false, false, false);
                }

                // The tree and symbol box follow the chart only when it has a data source and a
                // non-empty symbol.
                if ((child.DataSource != null) && (child.Symbol != ""))
                {
                    treeDataSources.SelectSymbol(child.DataSource, child.Symbol);
                    cmbSymbol.Text = child.Symbol;
                }

                UpdateToolBarForDataSource();

                // bind style buttons
                Type activeStyle = child.ChartStyle.GetType();
                // The style buttons are checked by comparing runtime types with the chart's style
                // rather than names, so exactly the button whose Tag has the same type as the
                // chart's style ends up checked.
                btnBarChart.Checked = ((ChartStyle)btnBarChart.Tag).GetType() == activeStyle;
                btnCandleStyle.Checked = ((ChartStyle)btnCandleStyle.Tag).GetType() == activeStyle;
                btnLineChart.Checked = ((ChartStyle)btnLineChart.Tag).GetType() == activeStyle;

                // Every dropdown item is cast to ToolStripButton without a null check, which
                // relies on the dropdown holding only the buttons added at load.
                foreach (ToolStripItem item in tsmMoreChartStyles.DropDownItems)
                {
                    var btnChartStyle = item as ToolStripButton;
                    btnChartStyle.Checked = ((ChartStyle)btnChartStyle.Tag).GetType() == activeStyle;
                }

                // bind data controls
                dataRange.DataRange = child.DataRange;
                dataRange.IsStreaming = child.IsStreaming;
                posSize.PositionSize = child.PositionSize;
                scale.DataScale = child.BarDataScale;

                // bind control states
                btnLabelsVisible.Checked = child.Renderer.IndicatorLabelsVisible;
                btnStatusBarVisible.Checked = child.StatusPanelsVisible;
                btnFundamentalsVisible.Checked = child.Renderer.FundamentalsVisible;

                if (child.MultiSymbolMode)
                    cmbSymbol.Text = "";

                // The linear and log buttons are kept opposite to each other, following the
                // renderer's LogScale flag.
                btnLinear.Checked = !child.Renderer.LogScale;
                btnLog.Checked = !btnLinear.Checked;

                EnableControls(!child.IsBusy);
            }

            EnableEditAndPrintMenu();
        }

        /// <summary>
        /// The style buttons act like radio buttons: all are unchecked, then the sender is checked.
        /// The active chart gets a fresh instance of the chosen style, unless its current style has
        /// the same FriendlyName, in which case nothing changes and no setting is saved.
        /// </summary>
        private void btnChartStyle_Click(object sender, System.EventArgs e)
        {
            // uncheck all other buttons
            btnBarChart.Checked = false;
            btnCandleStyle.Checked = false;
            btnLineChart.Checked = false;

            foreach (ToolStripItem item in tsmMoreChartStyles.DropDownItems)
            {
                var btnChartStyle = item as ToolStripButton;
                if (btnChartStyle != null)
                    btnChartStyle.Checked = false;
            }

            // depress this button
            ((ToolStripButton)sender).Checked = true;

            ChartForm form = ActiveChartWindow;
            if (form != null)
            {
                ChartStyle cs = CreateInstanceOfSelectedChartStyle();

                if ((form.Renderer.ChartStyle != null) && (cs.FriendlyName == form.Renderer.ChartStyle.FriendlyName))
                    return;

                form.ChartStyle = cs;
                // The choice is saved only when a chart actually switches style, so that style
                // becomes the default for the next load.
                MainModule.Instance.Settings.Set("ChartStyleSelected", form.ChartStyle.FriendlyName);
                form.UpdateChartColorsAndStyle(true);
            }
        }

        private void btnDecreaseSpacing_Click(object sender, System.EventArgs e)
        {
            ChartForm form = ActiveChartWindow;
            if (form != null)
            {
                form.DecreaseBarSpacing();
            }
        }

        private void btnRestoreSpacing_Click(object sender, System.EventArgs e)
        {
            ChartForm form = ActiveChartWindow;
            if (form != null)
            {
                form.RestoreBarSpacing();
            }
        }

        private void btnIncreaseSpacing_Click(object sender, System.EventArgs e)
        {
            ChartForm form = ActiveChartWindow;
            if (form != null)
            {
                form.IncreaseBarSpacing();
            }
        }

        private void btnGo_Click(object sender, System.EventArgs e)
        {
            if (ActiveMdiChild != null)
            {
                if (ActiveMdiChild is ChartForm)
                {
                    ChartForm form = ActiveChartWindow;
                    if (form != null)
                    {
                        // A chart with no data source falls back to the first data source node in
                        // the tree before running.
                        if ((form.DataSource == null) && (treeDataSources.Nodes.Count > 0))
                            form.DataSource = ((DataSource)treeDataSources.Nodes[0].Tag);

                        form.ResetStreaming();
                        // The chart is reset and re-run for the typed symbol. The rerun link is
                        // then hidden and the tree is synced to the symbol.
                        form.GoButtonPressed(cmbSymbol.Text, true);
                        linkRerun.Visible = false;
                        treeDataSources.SelectSymbol(form.DataSource, cmbSymbol.Text);
                    }
                }
                else if (ActiveMdiChild is StrategyRanking)
                {
                    var sr = ActiveMdiChild as StrategyRanking;
                    if (sr != null) sr.ExecuteRankings();
                }

                // Linked charts are updated and the symbol is added to the dropdown history only
                // when some child is active. A duplicate symbol is not added twice.
                NotifyChartsOfSymbolChange();

                // Add to dropdown list?
                if (!cmbSymbol.Items.Contains(cmbSymbol.Text))
                    cmbSymbol.Items.Add(cmbSymbol.Text);
            }
        }

        /// <summary>
        /// Every chart other than the active one that has LinkedToSymbol set is switched to this
        /// form's data source and the typed symbol. The active chart is skipped because the Go
        /// handler has already run it.
        /// </summary>
        private void NotifyChartsOfSymbolChange()
        {
            foreach (Form form in MdiChildren)
            {
                if (form is ChartForm)
                {
                    ChartForm chart = form as ChartForm;
                    if ((chart != ActiveChartWindow) && (chart.LinkedToSymbol))
                    {
                        chart.ResetStreaming();
                        chart.DataSource = DataSource;
                        chart.GoButtonPressed(cmbSymbol.Text, false); // no multisymmode option available for others windows right now
                    }
                }
            }
        }

        /// <summary>
        /// The scale control takes the active chart's bar scale, but only when a data source is
        /// selected and a chart is active.
        /// </summary>
        private void UpdateToolBarForDataSource()
        {
            DataSource ds = DataSource;
            if (ds != null)
            {
                ChartForm child = ActiveChartWindow;
                if (child != null)
                {
                    BarDataScale = child.BarDataScale;
                }
            }
        }

        private void mniNewChart_Click(object sender, EventArgs e)
        {
            CreateChartWindow(true);
        }

        private void mniNewEditor_Click(object sender, EventArgs e)
        {
            CreateNewStrategyWindow(true);
        }

        /// <summary>
        /// The range becomes the global default first. The active chart gets it and reruns unless
        /// it runs an Advice strategy. A ranking window only stores the range and does not execute.
        /// </summary>
        private void dataRange_DataRangeChanged(object sender, EventArgs e)
        {
            MainModule.Instance.DataRange = dataRange.DataRange;
            ChartForm child = ActiveChartWindow;
            if (child != null)
            {
                child.DataRange = dataRange.DataRange;
                child.ResetStreaming();
                if (child.Strategy == null || child.Strategy.StrategyType != StrategyType.Advice)
                    child.GoButtonPressed(cmbSymbol.Text, true);
            }
            else if (ActiveMdiChild is StrategyRanking)
            {
                var sr = ActiveMdiChild as StrategyRanking;
                sr.DataRange = dataRange.DataRange;
            }
        }

        /// <summary>
        /// Advice charts are skipped completely, so their position size stays as it was. Other
        /// charts take the new size and are told about it along with the current symbol.
        /// </summary>
        private void posSize_PositionSizeChanged(object sender, EventArgs e)
        {
            MainModule.Instance.Executor.PosSize = posSize.PositionSize;

            ChartForm child = ActiveChartWindow;
            if (child != null)
            {
                if (child.Strategy == null || child.Strategy.StrategyType != StrategyType.Advice)
                {
                    child.PositionSize = posSize.PositionSize;
                    child.PositionSizeChanged(cmbSymbol.Text);
                }
            }
            else if (ActiveMdiChild is StrategyRanking)
            {
                var sr = ActiveMdiChild as StrategyRanking;
                sr.PositionSize = posSize.PositionSize;
            }
        }

        /// <summary>
        /// Toggles the labels and saves the setting. Holding Ctrl applies it to every chart window;
        /// otherwise only the active chart changes. The status-bar and fundamentals buttons below
        /// follow the same pattern.
        /// </summary>
        private void btnLabelsVisible_Click(object sender, EventArgs e)
        {
            btnLabelsVisible.Checked = !btnLabelsVisible.Checked;
            MainModule.Instance.Settings.Set("IndicatorLabelsVisible", btnLabelsVisible.Checked);
            // ModifierKeys is read at the moment of the click, and masking with Keys.Control tests
            // only the Ctrl bit.
            bool ctrlHeld = (Control.ModifierKeys & Keys.Control) > 0;
            if (ctrlHeld)
            {
                foreach (Form form in MdiChildren)
                {
                    if (form is ChartForm)
                    {
                        ChartForm chart = form as ChartForm;
                        chart.Renderer.IndicatorLabelsVisible = btnLabelsVisible.Checked;
                        chart.RefreshChart();
                    }
                }
            }
            else
            {
                ChartForm child = ActiveChartWindow;
                if (child != null)
                {
                    child.Renderer.IndicatorLabelsVisible = btnLabelsVisible.Checked;
                    child.RefreshChart();
                }
            }
        }

        /// <summary>
        /// Switches to the clicked drawing tool: the previous tool is cleared, this button is
        /// checked, the Type from its Tag becomes the object to draw, and every chart gets a cross
        /// cursor.
        /// </summary>
        private void btnChartObject_Click(object sender, System.EventArgs e)
        {
            ClearDrawingObjectSelectedTool();
            ToolStripButton btn = sender as ToolStripButton;
            btn.Checked = true;
            Chart.TypeOfObjectToDraw = (Type)btn.Tag;
            SetChartCursors(Cursors.Cross);

            // Calling the crosshair handler with this button as sender skips its toggle, because
            // the sender's name is not "btnCrossHair". The crosshair is then re-applied from
            // btnCrossHair.Checked and every chart is redrawn.
            if (Chart.DisplayCrossHair)
                btnCrossHair_Click(sender, e);
        }

        /// <summary>
        /// The cursor is set on every chart window, not just the active one, so the chosen tool
        /// shows wherever the user points.
        /// </summary>
        private void SetChartCursors(Cursor cursor)
        {
            foreach (Form form in MdiChildren)
            {
                if (form is ChartForm)
                {
                    ChartForm chart = form as ChartForm;
                    chart.SetChartCursor(cursor);
                }
            }
        }

        private void btnStatusBarVisible_Click(object sender, System.EventArgs e)
        {
            btnStatusBarVisible.Checked = !btnStatusBarVisible.Checked;
            MainModule.Instance.Settings.Set("StatusBarVisible", btnStatusBarVisible.Checked);
            bool ctrlHeld = (Control.ModifierKeys & Keys.Control) > 0;
            if (ctrlHeld)
            {
                foreach (Form form in MdiChildren)
                {
                    if (form is ChartForm)
                    {
                        ChartForm chart = form as ChartForm;
                        chart.StatusPanelsVisible = btnStatusBarVisible.Checked;
                    }
                }
            }
            else
            {
                ChartForm child = ActiveChartWindow;
                if (child != null)
                {
                    child.StatusPanelsVisible = btnStatusBarVisible.Checked;
                }
            }
        }

        private void btnClearDrawingObjects_Click(object sender, System.EventArgs e)
        {
            // Only the active chart's drawing objects are cleared.
            ChartForm child = ActiveChartWindow;
            if (child != null)
            {
                child.ClearDrawingObjects();
            }
        }

        /// <summary>
        /// Only a click on the crosshair button itself toggles its check. Other callers just
        /// re-apply the current check. The flag is set through Chart rather than a single chart, so
        /// every chart window is redrawn.
        /// </summary>
        private void btnCrossHair_Click(object sender, System.EventArgs e)
        {
            if ((sender as ToolStripItem).Name == "btnCrossHair")
                btnCrossHair.Checked = !btnCrossHair.Checked;

            Chart.DisplayCrossHair = btnCrossHair.Checked;
            foreach (Form form in MdiChildren)
            {
                if (form is ChartForm)
                {
                    ChartForm chart = form as ChartForm;
                    chart.RefreshChart();
                }
            }
        }

        private void btnClearIndicators_Click(object sender, System.EventArgs e)
        {
            // Only the active chart's drag-and-drop indicators are removed.
            ChartForm child = ActiveChartWindow;
            if (child != null)
            {
                child.ClearDragDropIndicators();
            }
        }

        private void btnPushCode_Click(object sender, System.EventArgs e)
        {
            // The active chart's drag-and-drop indicators are turned into strategy code.
            ChartForm child = ActiveChartWindow;
            if (child != null)
            {
                child.PushDragDropIndicatorsCode();
            }
        }

        /// <summary>
        /// Same toggle, save and Ctrl-for-all pattern as the labels button, applied to fundamental
        /// items.
        /// </summary>
        private void btnFundamentalsVisible_Click(object sender, System.EventArgs e)
        {
            btnFundamentalsVisible.Checked = !btnFundamentalsVisible.Checked;
            MainModule.Instance.Settings.Set("FundamentalItemsVisible", btnFundamentalsVisible.Checked);
            bool ctrlHeld = (Control.ModifierKeys & Keys.Control) > 0;
            if (ctrlHeld)
            {
                foreach (Form form in MdiChildren)
                {
                    if (form is ChartForm)
                    {
                        ChartForm chart = form as ChartForm;
                        chart.Renderer.FundamentalsVisible = btnFundamentalsVisible.Checked;
                        chart.RefreshChart();
                    }
                }
            }
            else
            {
                ChartForm child = ActiveChartWindow;
                if (child != null)
                {
                    child.Renderer.FundamentalsVisible = btnFundamentalsVisible.Checked;
                    child.RefreshChart();
                }
            }
        }

        private void mniCascade_Click(object sender, System.EventArgs e)
        {
            // Arranges the MDI child windows in a cascade. The next handler tiles them
            // horizontally.
            LayoutMdi(System.Windows.Forms.MdiLayout.Cascade);
        }

        private void mniTileHorizontally_Click(object sender, System.EventArgs e)
        {
            LayoutMdi(MdiLayout.TileHorizontal);
        }
    }
}
