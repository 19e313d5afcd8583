/*
 * NUnit tests that drive the main window of the application through its menus, buttons, selectors
 * and public methods, then check the resulting windows, module state, saved files and dialog text.
 * Each test begins with Harness.Start, and some call Start(false) again partway through to check
 * what survives a second start. Helpers reach controls by name through the harness, turn display
 * text into selector choices, and fill a dialog before the harness handles it. Assertions on
 * messages read the harness's recorded dialog texts, most often the latest one.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;
using WealthLab;
using static WealthLabPro.Tests.Harness;

namespace WealthLabPro.Tests
{
    public class WindowTests
    {
        /// <summary>
        /// True when every named item, looked up as "mni" plus the name, is enabled; with no names,
        /// All returns true. To check that several items are all disabled, callers combine separate
        /// calls with ||.
        /// </summary>
        private static bool On(MainForm form, params string[] items)
        {
            return items.All(i => Get<ToolStripMenuItem>(form, "mni" + i).Enabled);
        }

        /// <summary>
        /// Latest recorded dialog text; Last throws InvalidOperationException when nothing has been
        /// recorded yet.
        /// </summary>
        private static string LastDialog
        {
            get { return Dialogs.Last(); }
        }

        /// <summary>
        /// Workspace file path for a name, for example "Mine" gives DataPath/Workspaces/Mine.ws.
        /// </summary>
        private static string Ws(string name)
        {
            return Path.Combine(MainModule.Instance.DataPath, "Workspaces", name + ".ws");
        }

        /// <summary>
        /// The named selector holds its ComboBox as its first child control. IndexOf returns -1 for
        /// text that is not in the list, which sets SelectedIndex to -1 and clears the selection.
        /// </summary>
        private static void Pick(MainForm form, string selecter, string text)
        {
            ComboBox list = (ComboBox)Get<Control>(form, selecter).Controls[0];
            list.SelectedIndex = list.Items.IndexOf(text);
            Pump(50);
        }

        // Fills the form of this title before the harness answers it.
        private static void WhenOpen(string text, Action<Form> fill)
        {
            // Reads the harness's private static timer through reflection and stops it, so the
            // harness cannot act on the form until fill has run.
            Timer watcher = (Timer)typeof(Harness).GetField("_watcher", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            watcher.Stop();
            EventHandler idle = null;
            // Runs on every idle pass and matches the window title exactly. It unsubscribes before
            // calling fill, so fill runs once, and restarts the timer afterwards. It must be
            // registered before the click that opens the form.
            idle = delegate
            {
                Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(o => o.Text == text);
                if (f == null)
                    return;
                Application.Idle -= idle;
                fill(f);
                watcher.Start();
            };
            Application.Idle += idle;
        }

        [Test]
        public void TreeListsDataSetsAndSelectionReachesHandlers()
        {
            MainForm form = Harness.Start();
            DataSourceTreeView tree = Get<DataSourceTreeView>(form, "treeDataSources");
            TreeNode dow = tree.Nodes[0];
            Assert.AreEqual("Dow 30", dow.Text);
            // The first data set arrives expanded, with its symbols in the order shown.
            Assert.IsTrue(dow.IsExpanded);
            CollectionAssert.AreEqual(new[] { "AA", "GE", "IBM" }, dow.Nodes.Cast<TreeNode>().Select(n => n.Text));
            tree.SelectedNode = null;
            // With no node selected, SelectNode leaves the first symbol, AA, as the current
            // symbol.
            form.SelectNode();
            Assert.AreEqual("AA", form.Symbol);
            // Assigning SelectedNode on its own has to reach the form's handler; no other call
            // follows. Selecting the data set node itself gives an empty symbol.
            tree.SelectedNode = dow.Nodes[1];
            Assert.AreEqual("GE", form.Symbol);
            tree.SelectedNode = dow;
            Assert.AreEqual("", form.Symbol);
        }

        [Test]
        public void TypedSymbolGoesToHistory()
        {
            MainForm form = Harness.Start();
            ComboBox symbol = Get<ComboBox>(form, "cmbSymbol");
            KeyPressEventArgs key = new KeyPressEventArgs('g');
            // The key-press handler changes the character in the event args, so a lowercase 'g'
            // reads back as 'G'.
            Call(form, "cmbSymbol_KeyPress", symbol, key);
            Assert.AreEqual('G', key.KeyChar);
            Click(form, "mniNewChart");
            symbol.Text = "GE";
            Click(form, "btnGo");
            // Go adds the typed symbol to the combo's history items.
            CollectionAssert.Contains(symbol.Items, "GE");
        }

        [Test]
        public void UnsupportedScaleIsRefused()
        {
            MainForm form = Harness.Start();
            ChartForm chart = form.CreateChartWindow(true);
            Pick(form, "scale", "Weekly");
            // Picking Weekly while a chart is open passes the scale to that chart.
            Assert.AreEqual("Weekly", chart.BarDataScale.ToString());
            Pick(form, "scale", "1 Minute");
            // The provider "Local Files" rejects a 1 Minute scale with a dialog, and the form
            // keeps the previous Weekly scale.
            StringAssert.Contains("1 Minute data scales are not supported by the data provider: Local Files", LastDialog);
            Assert.AreEqual("Weekly", form.BarDataScale.ToString());
        }

        [Test]
        public void RangeAndPositionSizeReachTheModule()
        {
            MainForm form = Harness.Start();
            Pick(form, "dataRange", "Most Recent 100 Bars");
            Pick(form, "posSize", "100 shares");
            // Range and position size choices are stored on the shared MainModule instance, not on
            // the form.
            Assert.AreEqual(100, MainModule.Instance.DataRange.RecentBars);
            Assert.AreEqual("100 shares", MainModule.Instance.Executor.PosSize.ToString());
        }

        [Test]
        public void NewDataSetShowsInTree()
        {
            MainForm form = Harness.Start();
            // Registered before the menu click, so the dialog's first two text boxes get a name
            // and a lowercase, comma-separated symbol list.
            WhenOpen("New Data Set", f =>
            {
                TextBox[] boxes = AllControls(f).OfType<TextBox>().ToArray();
                boxes[0].Text = "Mine";
                boxes[1].Text = "aa, ibm";
            });
            Click(form, "mniNewDataSet");
            // The new set is the third root node, and its symbols come back uppercase and without
            // the spaces.
            TreeNode node = Get<DataSourceTreeView>(form, "treeDataSources").Nodes[2];
            Assert.AreEqual("Mine", node.Text);
            CollectionAssert.AreEqual(new[] { "AA", "IBM" }, node.Nodes.Cast<TreeNode>().Select(n => n.Text));
            // A second data set with an existing name is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => MainModule.Instance.DataSources.AddDataSource("Mine", new string[0]));
            // This second click has no WhenOpen registered, because the earlier handler removed
            // itself. The dialog complains about the file name, and the count stays at three.
            Click(form, "mniNewDataSet");
            StringAssert.Contains("is not a valid file name", LastDialog);
            Assert.AreEqual(3, MainModule.Instance.DataSources.DataSources.Count);
        }

        [Test]
        public void OnDemandTogglesAndIsRemembered()
        {
            MainForm form = Harness.Start();
            // On-demand updates start checked, so one click turns both the menu check and the
            // module flag off.
            Click(form, "mniOnDemand");
            Assert.IsFalse(Get<ToolStripMenuItem>(form, "mniOnDemand").Checked);
            Assert.IsFalse(MainModule.Instance.DataSources.OnDemandUpdatesEnabled);
            // The unchecked state is still shown after Start(false) is called again.
            form = Harness.Start(false);
            Assert.IsFalse(Get<ToolStripMenuItem>(form, "mniOnDemand").Checked);
        }

        [Test]
        public void DataWindowsOpenOnceAndShowData()
        {
            MainForm form = Harness.Start();
            // Opens each window once; the data window button toggles, so it is clicked only here
            // and once more at the end.
            foreach (string item in new[] { "mniDataManager", "symbolInfoManagerToolStripMenuItem", "mniIndexManager", "btnDataWindow" })
                Click(form, item);
            Assert.IsNotNull(DataWindowForm.Instance);
            // Clicking a manager that is already open activates the existing instance. The count
            // of four MDI children shows that these clicks added none.
            Click(form, "mniDataManager");
            Assert.AreSame(DataManagerForm.Instance, form.ActiveMdiChild);
            Click(form, "symbolInfoManagerToolStripMenuItem");
            Assert.AreSame(SymbolManagerForm.Instance, form.ActiveMdiChild);
            Click(form, "mniIndexManager");
            Assert.AreSame(IndexManagerForm.Instance, form.ActiveMdiChild);
            Assert.AreEqual(4, form.MdiChildren.Length);
            // Each row is joined with "|" so that a whole row can be compared as one string.
            Func<ListForm, string[]> rows = f => f.Rows.Select(r => string.Join("|", r)).ToArray();
            CollectionAssert.Contains(rows(DataManagerForm.Instance), "Dow 30|Daily|Local Files|AA, GE, IBM");
            CollectionAssert.Contains(rows(SymbolManagerForm.Instance), "AA|Dow 30|120|2026-06-01|2026-11-13");
            CollectionAssert.Contains(rows(IndexManagerForm.Instance), "Dow 30|3|2026-11-13|143.50");
            // The second click on the data window button closes it and clears Instance.
            Click(form, "btnDataWindow");
            Assert.IsNull(DataWindowForm.Instance);
        }

        [Test]
        public void WorkspaceSavesAndReopens()
        {
            MainForm form = Harness.Start();
            form.CreateChartWindow(true).SetBounds(5, 5, 400, 300);
            form.CreateDataManager().SetBounds(10, 20, 300, 200);
            Click(form, "btnDataWindow");
            DataWindowForm.Instance.SetBounds(50, 60, 200, 250);
            // Docking the trade panel down before saving is what writes TradeTicketBottom=Yes.
            Call(form, "btnDockDown_Click", form, EventArgs.Empty);
            Call(form, "SaveWorkspace", Ws("Mine"));
            string[] lines = File.ReadAllLines(Ws("Mine"));
            // The file starts with the trade ticket flags and the data window bounds, written
            // left, top, width, height.
            CollectionAssert.AreEqual(new[] { "TradeTicketBottom=Yes", "TradeTicketState=Yes", "DataWindow=50,60,200,250" }, lines.Take(3));
            int i = Array.IndexOf(lines, "Type=DataManagerForm");
            // Each window block begins with a Type line, followed by its bounds, a version and an
            // item count.
            CollectionAssert.AreEqual(new[] { "Bounds=10,20,300,200", "Version=1", "ItemCount=1" }, lines.Skip(i + 1).Take(3));
            // Docking up and toggling the trade ticket change the state, so that loading has to
            // restore it.
            Call(form, "btnDockUp_Click", form, EventArgs.Empty);
            Click(form, "mniViewTradeTicket");
            Call(form, "LoadWorkspace", Ws("Mine"));
            ChartForm back = form.MdiChildren.OfType<ChartForm>().Single();
            Assert.AreEqual("AA", back.Symbol);
            Assert.AreEqual(new Rectangle(5, 5, 400, 300), back.Bounds);
            Assert.AreEqual(new Rectangle(10, 20, 300, 200), DataManagerForm.Instance.Bounds);
            Assert.AreEqual(new Rectangle(50, 60, 200, 250), DataWindowForm.Instance.Bounds);
            Assert.IsTrue(Get<Panel>(form, "pnlTrade").Visible);
            Assert.AreEqual(DockStyle.Bottom, Get<Panel>(form, "pnlTrade").Dock);
            // Loading a file that does not exist shows a dialog naming the file and leaves the
            // open windows undisposed.
            Call(form, "LoadWorkspace", Ws("None"));
            StringAssert.Contains("None.ws", LastDialog);
            Assert.IsFalse(back.IsDisposed);
        }

        [Test]
        public void DefaultWorkspaceOpensAtStart()
        {
            MainForm form = Harness.Start();
            form.CreateDataManager();
            Click(form, "mniSetDefaultWorkspace");
            StringAssert.Contains("Default Workspace saved", LastDialog);
            // After the default workspace is saved, a second Start(false) call opens it, so
            // DataManagerForm.Instance exists again.
            form = Harness.Start(false);
            DataManagerForm.Instance.Close();
            // The test expects the last item in the Workspaces drop-down to reopen the default
            // workspace.
            Get<ToolStripMenuItem>(form, "mniWorkspaces").DropDownItems.Cast<ToolStripItem>().Last().PerformClick();
            Assert.IsNotNull(DataManagerForm.Instance);
        }

        [Test]
        public void SecondWorkspaceClosesAndExitAsks()
        {
            MainForm first = Harness.Start();
            Click(first, "mniNewWorkspace2");
            MainForm second = MainModule.MainForms.Single(f => f != first);
            // Only a workspace opened as a second one shows Close Workspace; the first does not.
            Assert.IsFalse(Get<ToolStripMenuItem>(first, "mniCloseWorkspace").Available);
            Assert.IsTrue(Get<ToolStripMenuItem>(second, "mniCloseWorkspace").Available);
            // The prompt raised by closing the first form is answered No, so that form stays open.
            Answer = DialogResult.No;
            first.Close();
            StringAssert.Contains("Close all Workspaces", LastDialog);
            Click(second, "mniCloseWorkspace");
            // Closing the second workspace removes it from MainForms and leaves only the first.
            Assert.AreEqual(new[] { first }, MainModule.MainForms);
        }

        [Test]
        public void SecondaryWindowsOpen()
        {
            MainForm form = Harness.Start();
            // Closes the home page that Start opened, so the Home button has to open it again.
            HomeForm.Instance.Close();
            Click(form, "btnHome");
            Assert.IsNotNull(HomeForm.Instance);
            Click(form, "mniQuickRef");
            Assert.IsTrue(QuickRefForm.Instance.Visible);
            Click(form, "mniAbout");
            StringAssert.Contains("About WealthLabPro: WealthLabPro Version 1.0.0", LastDialog);
            Click(form, "mniDebug");
            ((INotifier)form).PrintDebug("hello");
            CollectionAssert.AreEqual(new[] { "hello" }, Get<ListBox>(DebugForm.Instance, "_lines").Items);
            // Unchecks ShowHomePage in Preferences before the harness handles that dialog; the
            // next start then shows no home page.
            WhenOpen("Preferences", f => ((CheckBox)f.Controls["ShowHomePage"]).Checked = false);
            Click(form, "mniPreferences");
            Harness.Start(false);
            Assert.IsNull(HomeForm.Instance);
        }

        [Test]
        public void HelpTopicsAndLinks()
        {
            MainForm form = Harness.Start();
            // Help opens the topic of the active window, and the dialog shows that topic's file
            // name in quotes.
            Action<string> help = topic =>
            {
                Click(form, "btnHelp");
                StringAssert.Contains("\"" + topic + "\"", LastDialog);
            };
            help("home_page.htm");
            form.CreateDataManager();
            help("datamanager.htm");
            Click(form, "symbolInfoManagerToolStripMenuItem");
            help("symbol_info_manager.htm");
            form.CreateStrategyCenter();
            help("strategymonitor.htm");
            form.CreateChartWindow(true);
            help("Charting.htm");
            ChartForm strategy = form.CreateNewStrategyWindow(true);
            // A new strategy window opens on its editor. After the Chart tab is selected, the
            // topic changes to strategywindow.htm.
            help("editor.htm");
            strategy.SelectTab("Chart");
            help("strategywindow.htm");
            Click(form, "mniLanguageGuide");
            StringAssert.Contains("Language Guide is not currently available", LastDialog);
            // The answer is set to No before the link, so the third-party site prompt is declined.
            Answer = DialogResult.No;
            Click(form, "mniWealthLabCom");
            StringAssert.Contains("third-party site:\nhttp://www.backtester.example", LastDialog);
        }

        [Test]
        public void EditAndPrintMenusFollowWindow()
        {
            Harness.Start();
            // The setting is changed directly and the form started again, so no home page is there
            // to enable the menus.
            MainModule.Instance.Settings.Set("ShowHomePage", false);
            MainForm form = Harness.Start(false);
            Assert.IsNull(HomeForm.Instance);
            Assert.IsFalse(On(form, "Edit") || On(form, "Print"), "no child window at start");
            form.CreateStrategyCenter();
            // The strategy center enables Copy and Print but not Cut.
            Assert.IsTrue(On(form, "Edit", "Copy", "Print") && !On(form, "Cut"));
            Click(form, "mniCopy");
            StringAssert.StartsWith("Strategy", Clipboard.GetText());
            Click(form, "mniPrint");
            // The print output is looked for among all recorded dialogs, not just the latest one.
            Assert.That(Dialogs, Has.Some.Contains("Page 1"));
            form.CreateChartWindow(true);
            Assert.IsTrue(On(form, "Edit", "Copy", "Print") && !On(form, "Cut"));
            form.CreateNewStrategyWindow(true);
            // Only a strategy window enables the editing items Cut, Paste, Find and SetTemplate.
            Assert.IsTrue(On(form, "Cut", "Paste", "Find", "SetTemplate"));
        }

        [Test]
        public void OpenFindAndReopenStrategyWindow()
        {
            MainForm form = Harness.Start();
            Strategy s = new Strategy { Name = "Mine", StrategyType = StrategyType.CSharp };
            ChartForm chart = form.OpenStrategyWindow(s, false);
            // Opening a strategy puts its name first in the recent list.
            Assert.AreEqual("Mine", MainModule.Instance.RecentStrategies[0]);
            chart.Tag = "run";
            Assert.AreSame(chart, form.FindStrategyFormByTag(s, "run"));
            // The lookup needs both the strategy and the tag to match, so a different Strategy
            // with the same tag gives null.
            Assert.IsNull(form.FindStrategyFormByTag(new Strategy(), "run"));
            chart.SetBounds(5, 5, 400, 300);
            // The old window is disposed. The new active window holds the same Strategy object and
            // the same bounds, and opens on the Editor tab.
            form.CloseAndReopenStrategy(chart, s);
            Assert.IsTrue(chart.IsDisposed);
            Assert.AreSame(s, form.ActiveChartWindow.Strategy);
            Assert.AreEqual(new Rectangle(5, 5, 400, 300), form.ActiveChartWindow.Bounds);
            Assert.AreEqual("Editor", form.ActiveChartWindow.CurrentTabName);
        }

        [Test]
        public void QuoteAndCenterWindowsAreReused()
        {
            MainForm form = Harness.Start();
            // Asking twice for Manual mode returns the same quote form, and the mode requested is
            // the one the form shows.
            Assert.AreSame(form.GetQuoteForm(AutoTradingMode.Manual), form.GetQuoteForm(AutoTradingMode.Manual));
            Assert.AreEqual(AutoTradingMode.Auto, form.GetQuoteForm(AutoTradingMode.Auto).AutoTradingMode);
            StrategyCenterForm center = form.CreateStrategyCenter();
            form.CreateDataManager();
            // An existing strategy center is returned and brought back to the front, even after
            // the data manager was opened over it.
            Assert.AreSame(center, form.CreateStrategyCenter());
            Assert.AreSame(center, form.ActiveMdiChild);
        }

        [Test]
        public void CallsReachEveryChild()
        {
            MainForm form = Harness.Start();
            ChartForm[] charts = { form.CreateChartWindow(true), form.CreateChartWindow(true) };
            form.GetQuoteForm(AutoTradingMode.Manual);
            form.CreateStrategyCenter();
            // Each of these calls is made on the form and has to reach every open child, checked
            // here on the strategy center and both charts.
            form.ShowAutoTradingState(AutoTradingMode.Auto);
            StringAssert.Contains("Auto", StrategyCenterForm.Instance.Text);
            form.UpdateChartColorsAndStyle();
            form.SetStreamingGlobal(true);
            Assert.IsTrue(charts.All(c => c.IsStreaming));
            form.SetStreamingGlobal(false);
            Assert.IsFalse(charts.Any(c => c.IsStreaming));
        }

        [Test]
        public void SelectTreeNodeRaisesTheSelectionAgain()
        {
            MainForm form = Harness.Start();
            DataSource dow = MainModule.Instance.DataSources.FindDataSource("Dow 30");
            form.SelectTreeNode(dow, "GE");
            // Clearing the symbol box shows whether the second, identical selection is raised
            // again.
            Get<ComboBox>(form, "cmbSymbol").Text = "";
            form.SelectTreeNode(dow, "GE");
            Assert.AreEqual("GE", form.Symbol);
            // An unknown symbol changes nothing: the tree keeps GE.
            form.SelectTreeNode(dow, "XYZ");
            Assert.AreEqual("GE", Get<DataSourceTreeView>(form, "treeDataSources").Symbol);
        }

        [Test]
        public void PanelCallsShowTheirValues()
        {
            MainForm form = Harness.Start();
            ChartForm chart = form.CreateChartWindow(true);
            chart.DataRange = new DataRange(250);
            // Copies the chart's range, 250 recent bars, into the form's range selector.
            form.SynchDataRangeControl(chart);
            Assert.AreEqual(250, Get<BarDataRangeSelecter>(form, "dataRange").DataRange.RecentBars);
            form.SetLogScaleButtonState(true);
            // Log and linear buttons are exclusive: setting log checks btnLog and unchecks
            // btnLinear.
            Assert.IsTrue(Get<ToolStripButton>(form, "btnLog").Checked && !Get<ToolStripButton>(form, "btnLinear").Checked);
            form.PrintStatus("Loading AA");
            Assert.AreEqual("Loading AA", Get<ToolStripStatusLabel>(form, "statusMessage").Text);
            Get<TextBox>(form, "txtTradeSymbol").Text = "AA";
            form.UpdateTradeTicketQuote(new Quote { Symbol = "AA", Price = 12.5 });
            // The trade ticket only takes quotes for the symbol in its text box. The GE quote is
            // ignored, so the label still shows AA's 12.5.
            form.UpdateTradeTicketQuote(new Quote { Symbol = "GE", Price = 30 });
            Assert.AreEqual("Last: $12.5", Get<Label>(form, "lblLast").Text);
        }
    }
}
