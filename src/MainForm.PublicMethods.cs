/*
 * Keeps the main window's shared toolbar, side panel, menus and status bar in step with whichever
 * MDI child is active, and with login, streaming and order events. Some methods act only on
 * ActiveMdiChild or ActiveChartWindow, while others walk every MDI child and dispatch by form
 * type. ShowLoggedInState and OrdersUpdated hand their work to the UI thread through Invoke before
 * any control is touched. The IItemTracker methods keep the Charts and Quotes dropdowns and their
 * counters in step with child windows, so each Added call must be paired with one Removed call for
 * the counts to stay right. UpdateStreamingSymbols compares the new symbol list with the stored
 * one, so only changed symbols are subscribed or unsubscribed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ServiceModel;
using System.Resources;
using System.Collections;
using System.Collections.Generic;
using WealthLab;


namespace WealthLabPro
{
    public partial class MainForm : System.Windows.Forms.Form, IItemTracker<ChartForm>, IItemTracker<QuotesForm>, IConnectionStatus, INotifier
    {
        /// <summary>
        /// Binds the parameter slider panel to the WealthScript of the active child, or to null
        /// when the child provides none. Save and reset links are shown only when that script has
        /// at least one parameter, so a script with zero parameters hides both. EnableSliders then
        /// runs and sets the links' Enabled state to match the panel.
        /// </summary>
        public void BuildParameterSliders()
        {
            linkRerun.Visible = false;

            WealthScript ws = null;
            Form form = ActiveMdiChild;

            // The `is` test is also false when there is no active child, so ws stays null in that
            // case.
            if (form is IWealthScriptProvider)
            {
                IWealthScriptProvider isp = form as IWealthScriptProvider;
                ws = isp.WealthScript;
            }

            paramSliders.WealthScript = ws;
            if (ws != null)
            {
                linkSaveParams.Visible = ws.Parameters.Count > 0;
                linkResetParams.Visible = linkSaveParams.Visible;
                linkSaveParams.Enabled = false;
                linkResetParams.Enabled = false;
            }
            else
            {
                linkSaveParams.Visible = false;
                linkResetParams.Visible = false;
            }

            EnableSliders();
            // The label colour and the save state are refreshed only while the sliders are
            // enabled. The label turns red when the provider reports parameter changes that are
            // not yet saved.
            if (paramSliders.Enabled)
            {
                if (form is IWealthScriptProvider)
                {
                    if ((form as IWealthScriptProvider).ParametersNeedSave)
                    {
                        lblParameters.ForeColor = Color.Red;
                        EnableSaveParameters(true);
                    }
                    else
                    {
                        lblParameters.ForeColor = Color.FromKnownColor(KnownColor.ControlText);
                        EnableSaveParameters(false);
                    }
                }
                else
                {
                    lblParameters.ForeColor = Color.FromKnownColor(KnownColor.ControlText);
                    EnableSaveParameters(false);
                }
            }
        }

        /// <summary>
        /// Sliders are locked while the active chart is streaming. When there is no active chart
        /// window, for example with another child type or no child at all, they are enabled. The
        /// rerun, reset and save links always follow the panel's state.
        /// </summary>
        public void EnableSliders()
        {
            if (ActiveChartWindow != null)
                paramSliders.Enabled = !ActiveChartWindow.IsStreaming;
            else
                paramSliders.Enabled = true;

            linkRerun.Enabled = paramSliders.Enabled;
            linkResetParams.Enabled = paramSliders.Enabled;
            linkSaveParams.Enabled = paramSliders.Enabled;
        }

        /// <summary>
        /// Runs the MdiChildActivate handler with this form as sender, so state tied to the current
        /// child is refreshed without an actual change of active window.
        /// </summary>
        public void ActivateMdiChild()
        {
            MainForm_MdiChildActivate(this, EventArgs.Empty);
        }

        /// <summary>
        /// Scans MdiChildren from the last element to the first and returns the first QuotesForm
        /// whose mode matches. If none matches, a new window is created, parented, given the mode
        /// and shown, so a form is always returned.
        /// </summary>
        public QuotesForm GetQuoteForm(AutoTradingMode mode)
        {
            for (int i = MdiChildren.Length - 1; i >= 0; i--)
            {
                if (MdiChildren[i] is QuotesForm)
                {
                    QuotesForm qf = MdiChildren[i] as QuotesForm;
                    if (qf.AutoTradingMode == mode)
                        return qf;
                }
            }

            // Need a new one
            QuotesForm quotes = new QuotesForm();
            quotes.MdiParent = this;
            quotes.AutoTradingMode = mode;
            quotes.Show();
            return quotes;
        }

        /// <summary>
        /// Tag is compared with object ==, which is reference equality, so a tag only matches the
        /// very same instance. Two separately boxed values with equal content do not match. Returns
        /// null when no chart matches both the tag and the strategy.
        /// </summary>
        public ChartForm FindStrategyFormByTag(Strategy s, object tag)
        {
            foreach (Form form in this.MdiChildren)
            {
                if (form is ChartForm)
                {
                    ChartForm cf = form as ChartForm;
                    if (form.Tag == tag)
                    {
                        if (cf.Strategy == s)
                            return cf;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Does nothing when there is no active chart window.
        /// </summary>
        public void PlotIndicator(IndicatorHelper helper)
        {
            ChartForm cf = ActiveChartWindow;
            if (cf == null) return;

            cf.PlotIndicator(helper);
        }

        /// <summary>
        /// Creates the strategy center once and keeps it in the static Instance. Later calls reuse
        /// that window, bring it to front and restore it to Normal from a minimized or maximized
        /// state.
        /// </summary>
        public StrategyCenterForm CreateStrategyCenter()
        {
            if (StrategyCenterForm.Instance == null)
            {
                StrategyCenterForm.Instance = new StrategyCenterForm();
                StrategyCenterForm.Instance.MdiParent = this;
                StrategyCenterForm.Instance.Show();
            }
            StrategyCenterForm.Instance.BringToFront();
            StrategyCenterForm.Instance.WindowState = FormWindowState.Normal;
            return StrategyCenterForm.Instance;
        }

        /// <summary>
        /// Delegate type used to marshal ShowLoggedInStateThreadSafe through Control.Invoke.
        /// </summary>
        private delegate void ShowLoggedInStateCallback(bool loggedIn);

        /// <summary>
        /// Invoke blocks the caller until the UI thread has run the update, so this can be called
        /// from a non-UI thread such as an authentication callback.
        /// </summary>
        public void ShowLoggedInState(bool loggedIn)
        {
            ShowLoggedInStateCallback d = new ShowLoggedInStateCallback(ShowLoggedInStateThreadSafe);
            this.Invoke(d, new object[] { loggedIn });
        }

        /// <summary>
        /// Shows the auth provider's phrases on both the button and the menu item. On logout only
        /// the active chart's streaming is stopped. On login the account and route lists are
        /// rebuilt, and the previous choices are kept where they still exist.
        /// </summary>
        public void ShowLoggedInStateThreadSafe(bool loggedIn)
        {
            btnLogin.Checked = loggedIn;
            if (loggedIn)
            {
                btnLogin.Text = MainModule.Instance.AuthProvider.LoggedInPhrase;
                mniLogin.Text = MainModule.Instance.AuthProvider.LoggedInPhrase;
            }
            else
            {
                btnLogin.Text = MainModule.Instance.AuthProvider.LoginPhrase;
                mniLogin.Text = MainModule.Instance.AuthProvider.LoginPhrase;
            }

            if (!loggedIn)
            {
                ChartForm cf = ActiveChartWindow;
                if (cf != null)
                {
                    if (cf.IsStreaming)
                        cf.IsStreaming = false;
                }
            }

            if (loggedIn)
            {
                if (MainModule.Instance.BrokerProvider != null)
                {
                    // The current text is captured before Clear, because clearing the items also
                    // drops the selection.
                    String preferred = cmbAccount.Text;
                    cmbAccount.Items.Clear();
                    foreach (Account account in MainModule.Instance.BrokerProvider.Accounts)
                    {
                        cmbAccount.Items.Add(account.AccountNumber);
                    }

                    // Fallback order is the previous account, then the module's default account
                    // number, then the first item. For example, if the previous "A1" is gone but
                    // the default "B2" exists, B2 is selected. An empty list leaves the index at
                    // -1.
                    cmbAccount.SelectedIndex = cmbAccount.Items.IndexOf(preferred);
                    if (cmbAccount.SelectedIndex == -1)
                        cmbAccount.SelectedIndex = cmbAccount.Items.IndexOf(MainModule.Instance.DefaultAccountNumber);
                    if (cmbAccount.SelectedIndex == -1 && cmbAccount.Items.Count > 0)
                        cmbAccount.SelectedIndex = 0;

                    String preferredRoute = cmbTradeRoute.Text;
                    cmbTradeRoute.Items.Clear();
                    IList<String> routes = MainModule.Instance.BrokerProvider.Routes;

                    foreach (String route in routes)
                        cmbTradeRoute.Items.Add(route);

                    // Routes have no default-account step: the previous route is kept if present,
                    // otherwise the first route is chosen.
                    cmbTradeRoute.SelectedIndex = cmbTradeRoute.Items.IndexOf(preferredRoute);
                    if (cmbTradeRoute.SelectedIndex == -1 && cmbTradeRoute.Items.Count > 0)
                        cmbTradeRoute.SelectedIndex = 0;
                }

                // Clear the Trade Types box so it can be repopulated properly on re-login.
                if (WealthSignalsForm.Instance != null && WealthSignalsForm.Instance.MyMainForm == this)
                    WealthSignalsForm.Instance.PopulateTradeTypes();
            }

            // Runs on both login and logout so the trade ticket reflects the new state.
            SetTradeTicketState();

            // Every chart child is told the new state, not only the active one.
            foreach (Form form in MdiChildren)
            {
                if (form is ChartForm)
                {
                    ChartForm cf = form as ChartForm;
                    cf.ShowLoggedInState(loggedIn);
                }
            }
        }

        /// <summary>
        /// Forwards the mode to each chart, quote and strategy center child. Other child types are
        /// skipped.
        /// </summary>
        public void ShowAutoTradingState(AutoTradingMode mode)
        {
            foreach (Form form in MdiChildren)
            {
                if (form is ChartForm)
                {
                    ChartForm cf = form as ChartForm;
                    cf.ShowAutoTradingState(mode);
                }
                else if (form is QuotesForm)
                {
                    QuotesForm qf = form as QuotesForm;
                    qf.ShowAutoTradingState(mode);
                }
                else if (form is StrategyCenterForm)
                {
                    StrategyCenterForm scf = form as StrategyCenterForm;
                    scf.ShowAutoTradingState(mode);
                }
            }
        }

        /// <summary>
        /// When no instance exists, a new one is created, parented to this form, shown and
        /// returned. Otherwise the instance's own MdiParent, which need not be this form, is
        /// brought forward first, then the instance itself, which is also restored to Normal.
        /// </summary>
        public DataManagerForm CreateDataManager()
        {
            if (DataManagerForm.Instance == null)
            {
                DataManagerForm dmf = new DataManagerForm();
                dmf.MdiParent = this;
                dmf.Show();
                return dmf;
            }

            DataManagerForm.Instance.MdiParent.BringToFront();
            DataManagerForm.Instance.BringToFront();
            DataManagerForm.Instance.WindowState = FormWindowState.Normal;

            return DataManagerForm.Instance;
        } // CreateDataManager

        /// <summary>
        /// Follows the same create-or-surface pattern as CreateDataManager.
        /// </summary>
        public IndexManagerForm CreateIndexManager()
        {
            if (IndexManagerForm.Instance == null)
            {
                IndexManagerForm imf = new IndexManagerForm();
                imf.MdiParent = this;
                imf.Show();
                return imf;
            }

            IndexManagerForm.Instance.MdiParent.BringToFront();
            IndexManagerForm.Instance.BringToFront();
            IndexManagerForm.Instance.WindowState = FormWindowState.Normal;
            return IndexManagerForm.Instance;
        }

        /// <summary>
        /// The new menu entry is tagged with the form itself so ItemChanged and ItemRemoved can
        /// find it by reference. It reads "Quote" until ItemChanged copies the window's caption
        /// onto it.
        /// </summary>
        public void ItemAdded(QuotesForm item)
        {
            _quoteWindowCount++;
            // For example, the third quote window makes the button read "Quotes (3)".
            dropdownQuotes.Text = "Quotes (" + _quoteWindowCount + ")";
            ToolStripMenuItem menu = new ToolStripMenuItem(item.Text);
            menu.Text = "Quote";
            menu.Tag = item;
            menu.Click += new EventHandler(QuoteWindowDropDown_Click);
            menu.Checked = true;
            dropdownQuotes.DropDownItems.Add(menu);
        }

        public void ItemChanged(QuotesForm item)
        {
            // Updates only the first entry whose Tag is this same form.
            foreach (ToolStripItem entry in dropdownQuotes.DropDownItems)
            {
                if (entry.Tag == item)
                {
                    entry.Text = item.Text;
                    break;
                }
            }
        }

        /// <summary>
        /// Removal breaks right after changing the collection so enumeration does not continue over
        /// it. The counter is decremented even if no entry was found, and at zero the label reverts
        /// to plain "Quotes".
        /// </summary>
        public void ItemRemoved(QuotesForm item)
        {
            foreach (ToolStripItem entry in dropdownQuotes.DropDownItems)
            {
                if (entry.Tag == item)
                {
                    dropdownQuotes.DropDownItems.Remove(entry);
                    break;
                }
            }
            _quoteWindowCount--;
            if (_quoteWindowCount == 0)
            {
                dropdownQuotes.Text = "Quotes";
            }
            else
            {
                dropdownQuotes.Text = "Quotes (" + _quoteWindowCount + ")";
            }
        }

        /// <summary>
        /// "&amp;&amp;" shows as a single ampersand, because a lone &amp; in ToolStrip text marks a
        /// mnemonic. Two charts therefore display "Charts &amp; Strategies (2)".
        /// </summary>
        public void ItemAdded(ChartForm item)
        {
            _chartWindowCount++;
            dropdownCharts.Text = "Charts && Strategies (" + _chartWindowCount + ")";
            ToolStripMenuItem menu = new ToolStripMenuItem(item.Text);
            menu.Text = "Chart";
            menu.Tag = item;
            menu.Click += new EventHandler(ChartWindowDropDown_Click);
            menu.Checked = true;
            dropdownCharts.DropDownItems.Add(menu);
        }

        public void ItemChanged(ChartForm item)
        {
            foreach (ToolStripItem entry in dropdownCharts.DropDownItems)
            {
                if (entry.Tag == item)
                {
                    entry.Text = item.Text;
                    break;
                }
            }
        }

        /// <summary>
        /// Mirrors ItemRemoved for quotes: breaks after removing the entry, and drops the count
        /// suffix when it reaches zero.
        /// </summary>
        public void ItemRemoved(ChartForm item)
        {
            foreach (ToolStripItem entry in dropdownCharts.DropDownItems)
            {
                if (entry.Tag == item)
                {
                    dropdownCharts.DropDownItems.Remove(entry);
                    break;
                }
            }
            _chartWindowCount--;
            if (_chartWindowCount == 0)
            {
                dropdownCharts.Text = "Charts && Strategies";
            }
            else
            {
                dropdownCharts.Text = "Charts && Strategies (" + _chartWindowCount + ")";
            }
        }

        /// <summary>
        /// While connected, symbols no longer wanted are unsubscribed, the status-bar symbol labels
        /// are rebuilt, and only newly added symbols are subscribed. For example, old {A,B} and new
        /// {B,C} unsubscribe A, subscribe C and leave B alone. The stored list is replaced whether
        /// or not a connection exists.
        /// </summary>
        public void UpdateStreamingSymbols(IList<string> symbols)
        {
            if (_streamingConnected)
            {
                foreach (string symbol in _streamingSymbols)
                {
                    if (!symbols.Contains(symbol))
                        streamer.Unsubscribe(symbol);
                }

                // Walks backwards so that removing an item does not shift the indexes still to be
                // visited. Only labels with a non-null Tag, which are the symbol labels, are
                // removed.
                for (int i = status.Items.Count - 1; i >= 0; i--)
                {
                    if (status.Items[i].Tag != null)
                        status.Items.Remove(status.Items[i]);
                }

                foreach (String s in symbols)
                {
                    ToolStripStatusLabel label = new ToolStripStatusLabel(s);
                    label.BorderSides = ToolStripStatusLabelBorderSides.Right;
                    status.Items.Add(label);
                    // The symbol stored in Tag marks this label for removal on the next call.
                    label.Tag = s;
                }
        
                // The status sink and provider are assigned before any new subscription is made.
                streamer.ConnectionStatus = this;
                streamer.Provider = MainModule.Instance.StreamingProvider;
                foreach (String s in symbols)
                {
                    if(!_streamingSymbols.Contains(s))
                        streamer.Subscribe(s);
                }
            }
            // Copies the symbols element by element, so later changes to the caller's list do not
            // affect the next comparison.
            _streamingSymbols.Clear();
            foreach (string s in symbols)
                _streamingSymbols.Add(s);
        }

        private delegate void OrdersUpdatedCallback();

        /// <summary>
        /// Reads the counts from the trade manager and must run on the UI thread.
        /// </summary>
        public void OrdersUpdatedThreadSafe()
        {
            statusOrders.Text = "Orders: " + MainModule.Instance.TradeManager.OrderCount;
            statusActive.Text = "Active Orders: " + MainModule.Instance.TradeManager.ActiveOrderCount;
        }
 
        /// <summary>
        /// Marshals the status update onto the UI thread with a blocking Invoke.
        /// </summary>
        public void OrdersUpdated()
        {
            this.Invoke(new OrdersUpdatedCallback(this.OrdersUpdatedThreadSafe));
        }

        /// <summary>
        /// Greys out each group of the data panel whose flag is false. Only the symbol box is
        /// actually disabled. A combination strategy greys the scale and position controls whatever
        /// the other flags say.
        /// </summary>
        public void SetDataPanelState(bool settings, bool tree, bool positions, bool parameters, bool combinationStrategy)
        {
            Color clrNormal = Color.FromKnownColor(KnownColor.ControlText);
            Color clrGray = Color.FromKnownColor(KnownColor.GrayText);
            
            Color color = settings ? clrNormal : clrGray;
            lblRange.ForeColor = color;
            dataRange.ForeColor = color;
            lblSymbol.ForeColor = color;
            cmbSymbol.ForeColor = color;
            btnGo.ForeColor = color;

            lblScale.ForeColor = combinationStrategy ? clrGray : color;
            scale.ForeColor = lblScale.ForeColor;

            cmbSymbol.Enabled = settings;

            color = tree ? clrNormal : clrGray;
            lblDataSets.ForeColor = color;
            treeDataSources.ForeColor = color;

            color = positions ? clrNormal : clrGray;
            if (combinationStrategy)
                color = clrGray;
            this.lblPositions.ForeColor = color;
            this.posSize.ForeColor = color;

            // Red replaces the normal colour only after the other groups have used it, so only the
            // parameters label can turn red.
            if ((ActiveMdiChild is IWealthScriptProvider) && (ActiveMdiChild as IWealthScriptProvider).ParametersNeedSave)
                clrNormal = Color.Red;

            color = parameters ? clrNormal : clrGray;
            this.lblParameters.ForeColor = color;

            // Saving is enabled only when the parameters flag is true and the active child has
            // unsaved parameters. A false flag turns the label grey and disables saving even with
            // pending changes.
            EnableSaveParameters(color == Color.Red);
        }

        /// <summary>
        /// For an active chart, the scale is changed, streaming is reset and the run is repeated
        /// with the symbol box text. Combination strategies are left unchanged. A StrategyRanking
        /// child receives the interval, the scale and the combined BarDataScale.
        /// ShowMultiSymbolControls runs in every case.
        /// </summary>
        public void ChangeScale(BarScale scale, int barInterval)
        {
            ChartForm cf = ActiveChartWindow;
            if (cf != null)
            {
                // A chart with no strategy counts as a non-combination chart and is rescaled.
                if (cf.Strategy == null || cf.Strategy.StrategyType != StrategyType.Combination)
                {

                    cf.BarDataScale = new BarDataScale(scale, barInterval);

                    cf.ResetStreaming();
                    cf.GoButtonPressed(cmbSymbol.Text, false);
                }
            }
            else if (ActiveMdiChild is StrategyRanking)
            {
                StrategyRanking sr = ActiveMdiChild as StrategyRanking;
                
                sr.BarInterval = barInterval;
                sr.BarScale = scale;
                sr.BarDataScale = new BarDataScale(scale, barInterval);
            }
            ShowMultiSymbolControls();
        }

        /// <summary>
        /// Only toolbar items tagged "P" are switched. The loop stops entirely at the first item
        /// whose Tag is not a string, null included, so items after it are left as they are.
        /// </summary>
        public void ShowNavBarIcons()
        {
            foreach (ToolStripItem item in toolbarNav.Items)
            {
                if (!(item.Tag is String))
                    return;

                String str = item.Tag as String;

                if (str != "P")
                    continue;


                // With icons on, items show image and text with no padding. With icons off, they
                // show text only, with 16 pixels of right padding.
                if (mniNavIcons.Checked)
                {
                    item.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                    item.Padding = new Padding(0, 0, 0, 0);
                }
                else
                {
                    item.DisplayStyle = ToolStripItemDisplayStyle.Text;
                    item.Padding = new Padding(0, 0, 16, 0);
                }
            }
        }
    
        /// <summary>
        /// Copies the chart's range and streaming flag into the shared range control, then
        /// refreshes its text.
        /// </summary>
        public void SynchDataRangeControl(ChartForm cf)
        {
            dataRange.DataRange = cf.DataRange;
            dataRange.IsStreaming = cf.IsStreaming;
            dataRange.UpdateText();
        }
    
        /// <summary>
        /// Sets streaming on every chart child, then EnableSliders locks the sliders if the active
        /// chart is now streaming.
        /// </summary>
        public void SetStreamingGlobal(bool streaming)
        {
            foreach (Form frm in MdiChildren)
            {
                if (frm is ChartForm)
                {
                    ChartForm cf = frm as ChartForm;
                    cf.IsStreaming = streaming;
                }
            }
            EnableSliders();
        }

        /// <summary>
        /// The bounds are captured before Close so the reopened window lands in the same place and
        /// size, on its Editor tab.
        /// </summary>
        public void CloseAndReopenStrategy(ChartForm cf, Strategy s)
        {
            Rectangle bounds = cf.Bounds;
            cf.Close();
            ChartForm form = OpenStrategyWindow(s);
            form.SelectTab("Editor");
            form.Bounds = bounds;
        }

        /// <summary>
        /// Hides the rerun link once an execution has finished.
        /// </summary>
        public void ExecuteCompleted()
        {
            linkRerun.Visible = false;
        }

        /// <summary>
        /// The checks run in order, and the first match decides. Listed non-chart forms get print
        /// plus a copy-only Edit menu. A chart on its Editor tab enables everything, and on its
        /// Chart tab copy and print. Tabs containing Alert or Strategy Summary behave like list
        /// forms. Any other tab takes its capabilities from the selected visualizer.
        /// </summary>
        public void EnableEditAndPrintMenu()
        {
            // With no child, only the two top menus are disabled; the sub-items keep their
            // previous state.
            if (ActiveMdiChild == null)
            {
                mniEdit.Enabled = false;
                mniPrint.Enabled = false;
                return;
            }

            if (ActiveMdiChild is AccountsPositionsForm)
            {
                mniPrint.Enabled = true;
                EnableEditCopy();
                return;
            }

            if (ActiveMdiChild is OrdersAlertsForm)
            {
                mniPrint.Enabled = true;
                EnableEditCopy();
                return;
            }

            if (ActiveMdiChild is StrategyCenterForm)
            {
                mniPrint.Enabled = true;
                EnableEditCopy();
                return;
            }

            if (ActiveMdiChild is QuotesForm)
            {
                mniPrint.Enabled = true;
                EnableEditCopy();
                return;
            }

            if (ActiveMdiChild is StrategyRanking)
            {
                mniPrint.Enabled = true;
                EnableEditCopy();
                return;
            }
    
            // A remaining child that yields no chart window gets both Edit and Print disabled.
            ChartForm cf = ActiveChartWindow;
            if (cf == null)
            {
                mniEdit.Enabled = false;
                mniPrint.Enabled = false;
                return;
            }

            if (cf.CurrentTabName == "Editor")
            {
                mniEdit.Enabled = true;
                mniPrint.Enabled = true;
                mniUndoDelete.Enabled = true;
                mniCut.Enabled = true;
                mniCopy.Enabled = true;
                mniPaste.Enabled = true;
                mniDelete.Enabled = true;
                mniSelectAll.Enabled = true;
                mniFind.Enabled = true;
                mniFindReplace.Enabled = true;
                mniSetTemplate.Enabled = true;
                return;
            }
    
            // Checking "Chart" is necessary if the strategy doesn't have any visualizers
            if (cf.CurrentTabName == "Chart")
            {
                mniEdit.Enabled = true;
                mniUndoDelete.Enabled = false;
                mniCut.Enabled = false;
                mniCopy.Enabled = true;
                mniPaste.Enabled = false;
                mniDelete.Enabled = false;
                mniSelectAll.Enabled = false;
                mniFind.Enabled = false;
                mniFindReplace.Enabled = false;
                mniSetTemplate.Enabled = false;
                mniPrint.Enabled = true;
                return;
            }
    
            // This is a substring match, so any tab whose name contains "Alert" qualifies.
            if (cf.CurrentTabName.Contains("Alert"))
            {
                mniPrint.Enabled = true;
                EnableEditCopy();
                return;
            }

            if (cf.CurrentTabName.Contains("Strategy Summary"))
            {
                mniPrint.Enabled = true;
                EnableEditCopy();
                return;
            }
    
            IPerformanceVisualizer visualizer = cf.SelectedVisualizer;
            if (visualizer == null)
            {
                mniEdit.Enabled = false;
                mniPrint.Enabled = false;
                return;
            }
    
            mniUndoDelete.Enabled = false;
            mniCut.Enabled = false;
            mniCopy.Enabled = visualizer.SupportClipboardCopy;
            // Edit is enabled only when copy is supported, since copy is the only item that can be
            // enabled here.
            mniEdit.Enabled = mniCopy.Enabled;
            mniPrint.Enabled = visualizer.SupportsPrint;
            mniPaste.Enabled = false;
            mniDelete.Enabled = false;
            mniSelectAll.Enabled = false;
            mniFind.Enabled = false;
            mniFindReplace.Enabled = false;
            mniSetTemplate.Enabled = false;
        }

        /// <summary>
        /// Configures a copy-only Edit menu. mniPrint is not touched, so callers set it themselves.
        /// </summary>
        private void EnableEditCopy()
        {
                mniEdit.Enabled = true;
                mniCopy.Enabled = true;
                mniUndoDelete.Enabled = false;
                mniCut.Enabled = false;
                mniPaste.Enabled = false;
                mniDelete.Enabled = false;
                mniSelectAll.Enabled = false;
                mniFind.Enabled = false;
                mniFindReplace.Enabled = false;
                mniSetTemplate.Enabled = false;
        }

        /// <summary>
        /// Appends the workspace name to the Workspaces menu, with every entry sharing
        /// WorkspaceMenuItemClick as its click handler.
        /// </summary>
        public void AddWorkspaceMenuItem(String workspace)
        {
            ToolStripMenuItem menu = new ToolStripMenuItem(workspace);
            menu.Click += new EventHandler(WorkspaceMenuItemClick);
            mniWorkspaces.DropDownItems.Add(menu);
        }

        /// <summary>
        /// Inserts the new item just above the first sub-item whose text equals SubMenuItemText,
        /// under the first top-level item whose text equals MainMenuItemText. The search ends at
        /// that top-level item even if the sub-item is not found, and nothing is added when either
        /// text has no match.
        /// </summary>
        public void AddDynamicMenuItem(DynamicMenuItem dmi)
        {
            // Locate the menu item where it goes and insert the menu.
            foreach (ToolStripItem item in menuMain.Items)
            {
                if (item is ToolStripMenuItem)
                {
                    ToolStripMenuItem menu = item as ToolStripMenuItem;
                    if (item.Text == dmi.MainMenuItemText)
                    {
                        for (int i = 0; i < menu.DropDownItems.Count; i++)
                        {
                            if (menu.DropDownItems[i] is ToolStripMenuItem)
                            {
                                ToolStripMenuItem other = menu.DropDownItems[i] as ToolStripMenuItem;
                                if (other.Text == dmi.SubMenuItemText)
                                {
                                    ToolStripMenuItem added = new ToolStripMenuItem(dmi.Text);
                                    // Binds dmi.OnClick's Invoke method as the click handler.
                                    added.Click += new EventHandler(dmi.OnClick.Invoke);
                                    if (dmi.ItemImage != null) added.Image = dmi.ItemImage;
                                    // Skips the insert if the item just above already has the same
                                    // text. For example, after "Foo" is placed at 3 above "Bar", a
                                    // repeat call finds "Bar" at 4 with "Foo" at 3 and adds
                                    // nothing.
                                    if (i == 0 || menu.DropDownItems[i - 1].Text != dmi.Text)
                                        menu.DropDownItems.Insert(i, added);
                                    return;
                                }
                            }
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the linear and log buttons mutually exclusive.
        /// </summary>
        public void SetLogScaleButtonState(bool logScale)
        {
            btnLinear.Checked = !logScale;
            btnLog.Checked = logScale;
        }

        /// <summary>
        /// Creates the debug window lazily, without an MDI parent, so it opens as a top-level
        /// window. Later messages are appended to that same window.
        /// </summary>
        private void PrintDebugSafe(String message)
        {
            if (DebugForm.Instance == null)
            {
                DebugForm.Instance = new DebugForm();
                DebugForm.Instance.Show();
            }
            DebugForm.Instance.AddLine(message);
        }
    
        /// <summary>
        /// Refresh repaints the status bar at once, so the message appears even if the UI thread
        /// stays busy afterwards.
        /// </summary>
        private void PrintStatusSafe(String message)
        {
            statusMessage.Text = message;
            status.Refresh();
        }
    

        /// <summary>
        /// _hardExit is set before Application.Exit, so it is already true when the forms' closing
        /// events run during the exit.
        /// </summary>
        private void mniExit_Click(object sender, System.EventArgs e)
        {
            _hardExit = true;
            Application.Exit();
        }
    }
}
