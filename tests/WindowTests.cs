using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;
using WealthLab;

namespace WealthLabPro.Tests
{
    /// <summary>The data panel and data windows (issue 3); workspaces, windows, help, Edit/Print and MainForm's public calls (issue 9).</summary>
    public class WindowTests
    {
        private static T Get<T>(object target, string name)
        {
            return Harness.Get<T>(target, name);
        }

        private static string LastDialog
        {
            get { return Harness.Dialogs.LastOrDefault() ?? ""; }
        }

        private static string[] Rows(ListForm form)
        {
            return form.Rows.Select(r => string.Join("|", r)).ToArray();
        }

        private static DataSource Dow
        {
            get { return MainModule.Instance.DataSources.FindDataSource("Dow 30"); }
        }

        private static string Workspace(string name)
        {
            return Path.Combine(MainModule.Instance.DataPath, "Workspaces", name + ".ws");
        }

        private static void Pick(object selecter, string text)
        {
            ComboBox list = (ComboBox)((Control)selecter).Controls[0];
            list.SelectedIndex = list.Items.IndexOf(text);
            Harness.Pump(50);
        }

        /// <summary>Fills the next form with this text when it opens, before the harness answers it.</summary>
        private static void WhenOpen(string text, Action<Form> fill)
        {
            Timer watcher = (Timer)typeof(Harness).GetField("_watcher", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            watcher.Stop();
            EventHandler idle = null;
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
        public void TreeListsDataSetsAndSelectionRaisesHandlers()
        {
            MainForm form = Harness.Start();
            DataSourceTreeView tree = Get<DataSourceTreeView>(form, "treeDataSources");
            TreeNode dow = tree.Nodes[0];
            Assert.AreEqual("Dow 30", dow.Text);
            Assert.IsTrue(dow.IsExpanded);
            CollectionAssert.AreEqual(new[] { "AA", "GE", "IBM" }, dow.Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.IsTrue(dow.Nodes.Cast<TreeNode>().All(n => n.Tag == Dow));
            tree.SelectedNode = null;
            form.SelectNode();
            Assert.AreEqual("AA", form.Symbol);
            tree.SelectedNode = dow.Nodes[1];
            Assert.AreEqual("GE", form.Symbol);
            tree.SelectedNode = dow;
            Assert.AreEqual("", form.Symbol);
            Assert.AreSame(Dow, form.DataSource);
        }

        [Test]
        public void TypedSymbolIsUpperCasedAndGoKeepsItInTheHistory()
        {
            MainForm form = Harness.Start();
            ComboBox symbol = Get<ComboBox>(form, "cmbSymbol");
            KeyPressEventArgs key = new KeyPressEventArgs('g');
            Harness.Call(form, "cmbSymbol_KeyPress", symbol, key);
            Assert.AreEqual('G', key.KeyChar);
            Harness.Click(form, "mniNewChart");
            symbol.Text = "GE";
            Harness.Click(form, "btnGo");
            CollectionAssert.Contains(symbol.Items, "GE");
        }

        [Test]
        public void ScaleTheDataCannotGiveIsRefusedAndReverts()
        {
            MainForm form = Harness.Start();
            ChartForm chart = form.CreateChartWindow(true);
            object scale = Get<object>(form, "scale");
            Pick(scale, "Weekly");
            Assert.AreEqual(new BarDataScale(BarScale.Weekly, 0), chart.BarDataScale);
            Pick(scale, "1 Minute");
            StringAssert.Contains("1 Minute data scales are not supported by the data provider: Local Files", LastDialog);
            Assert.AreEqual(new BarDataScale(BarScale.Weekly, 0), form.BarDataScale);
        }

        [Test]
        public void DataRangeAndPositionSizeReachTheModuleAndChart()
        {
            MainForm form = Harness.Start();
            ChartForm chart = form.CreateChartWindow(true);
            Pick(Get<object>(form, "dataRange"), "Most Recent 100 Bars");
            Pick(Get<object>(form, "posSize"), "100 shares");
            Assert.AreEqual(100, MainModule.Instance.DataRange.RecentBars);
            Assert.AreEqual("100 shares", MainModule.Instance.Executor.PosSize.ToString());
            Assert.AreEqual(100, chart.DataRange.RecentBars);
            Assert.AreEqual("100 shares", chart.PositionSize.ToString());
        }

        [Test]
        public void NewDataSetShowsInEveryTreeAndABadNameIsRefused()
        {
            MainForm form = Harness.Start();
            Harness.Call(form, "mniNewWorkspace_Click", form, EventArgs.Empty);
            WhenOpen("New Data Set", f =>
            {
                TextBox[] boxes = Harness.AllControls(f).OfType<TextBox>().ToArray();
                boxes[0].Text = "Mine";
                boxes[1].Text = "aa, ibm";
            });
            Harness.Click(form, "mniNewDataSet");
            foreach (MainForm main in MainModule.MainForms)
            {
                TreeNode node = Get<DataSourceTreeView>(main, "treeDataSources").Nodes[1];
                Assert.AreEqual("Mine", node.Text);
                CollectionAssert.AreEqual(new[] { "AA", "IBM" }, node.Nodes.Cast<TreeNode>().Select(n => n.Text));
            }
            Harness.Click(form, "mniNewDataSet");
            StringAssert.Contains("is not a valid file name", LastDialog);
            Assert.AreEqual(2, MainModule.Instance.DataSources.DataSources.Count);
        }

        [Test]
        public void OnDemandTogglesAndIsRemembered()
        {
            MainForm form = Harness.Start();
            Assert.IsTrue(Get<ToolStripMenuItem>(form, "mniOnDemand").Checked);
            Harness.Click(form, "mniOnDemand");
            Assert.IsFalse(Get<ToolStripMenuItem>(form, "mniOnDemand").Checked);
            Assert.IsFalse(MainModule.Instance.DataSources.OnDemandUpdatesEnabled);
            form = Harness.Start(false);
            Assert.IsFalse(Get<ToolStripMenuItem>(form, "mniOnDemand").Checked);
            Assert.IsFalse(MainModule.Instance.DataSources.OnDemandUpdatesEnabled);
        }

        [Test]
        public void DataWindowsOpenOnceComeForwardAndShowTheData()
        {
            MainForm form = Harness.Start();
            Harness.Click(form, "mniDataManager");
            Harness.Click(form, "symbolInfoManagerToolStripMenuItem");
            Harness.Click(form, "mniIndexManager");
            Harness.Click(form, "btnDataWindow");
            Assert.IsNotNull(DataWindowForm.Instance);
            Harness.Click(form, "mniDataManager");
            Assert.AreSame(DataManagerForm.Instance, form.ActiveMdiChild);
            Harness.Click(form, "symbolInfoManagerToolStripMenuItem");
            Assert.AreSame(SymbolManagerForm.Instance, form.ActiveMdiChild);
            Assert.AreSame(IndexManagerForm.Instance, form.CreateIndexManager());
            Assert.AreSame(IndexManagerForm.Instance, form.ActiveMdiChild);
            Assert.AreEqual(3, form.MdiChildren.Count(f => f is DataManagerForm || f is SymbolManagerForm || f is IndexManagerForm));
            CollectionAssert.Contains(Rows(DataManagerForm.Instance), "Dow 30|Daily|Local Files|AA, GE, IBM");
            CollectionAssert.Contains(Rows(SymbolManagerForm.Instance), "AA|Dow 30|120|2026-06-01|2026-11-13");
            CollectionAssert.Contains(Rows(IndexManagerForm.Instance), "Dow 30|3|2026-11-13|143.50");
            Harness.Click(form, "btnDataWindow");
            Assert.IsNull(DataWindowForm.Instance);
        }

        [Test]
        public void SaveWorkspaceWritesTheTicketAndEachWindow()
        {
            MainForm form = Harness.Start();
            form.CreateDataManager().SetBounds(10, 20, 300, 200);
            Harness.Call(form, "SaveWorkspace", Workspace("Mine"));
            string[] lines = File.ReadAllLines(Workspace("Mine"));
            StringAssert.StartsWith("TradeTicketBottom=", lines[0]);
            StringAssert.StartsWith("TradeTicketState=", lines[1]);
            int i = Array.IndexOf(lines, "Type=DataManagerForm");
            CollectionAssert.AreEqual(new[] { "Bounds=10,20,300,200", "Version=1", "ItemCount=1" }, lines.Skip(i + 1).Take(3));
        }

        [Test]
        public void OpenWorkspaceClosesTheWindowsAndBringsThemBack()
        {
            MainForm form = Harness.Start();
            ChartForm chart = form.CreateChartWindow(true);
            chart.SetBounds(5, 5, 400, 300);
            Pick(Get<object>(form, "scale"), "Weekly");
            Harness.Click(form, "btnLineChart");
            form.CreateDataManager().SetBounds(10, 20, 300, 200);
            Harness.Click(form, "btnDataWindow");
            DataWindowForm.Instance.SetBounds(50, 60, 200, 250);
            Harness.Click(form, "btnDockDown");
            Harness.Call(form, "SaveWorkspace", Workspace("Mine"));
            Harness.Click(form, "btnDockUp");
            Harness.Click(form, "mniViewTradeTicket");
            Harness.Call(form, "LoadWorkspace", Workspace("Mine"));
            Assert.IsTrue(chart.IsDisposed);
            ChartForm back = form.MdiChildren.OfType<ChartForm>().Single();
            Assert.AreEqual("AA", back.Symbol);
            Assert.AreEqual(new BarDataScale(BarScale.Weekly, 0), back.BarDataScale);
            Assert.IsInstanceOf<WealthLab.ChartStyles.LineChartStyle>(back.ChartStyle);
            Assert.AreEqual(new Rectangle(5, 5, 400, 300), back.Bounds);
            Assert.AreEqual(new Rectangle(10, 20, 300, 200), DataManagerForm.Instance.Bounds);
            Assert.AreEqual(new Rectangle(50, 60, 200, 250), DataWindowForm.Instance.Bounds);
            Assert.IsTrue(Get<Panel>(form, "pnlTrade").Visible);
            Assert.AreEqual(DockStyle.Bottom, Get<Panel>(form, "pnlTrade").Dock);
        }

        [Test]
        public void UnreadableWorkspaceShowsItsMessageAndLeavesTheWindows()
        {
            MainForm form = Harness.Start();
            DataManagerForm manager = form.CreateDataManager();
            Harness.Call(form, "LoadWorkspace", Workspace("None"));
            StringAssert.Contains("None.ws", LastDialog);
            Assert.AreSame(manager, DataManagerForm.Instance);
        }

        [Test]
        public void DefaultWorkspaceOpensAtTheNextStartAndFromTheMenu()
        {
            MainForm form = Harness.Start();
            form.CreateDataManager();
            Harness.Click(form, "mniSetDefaultWorkspace");
            StringAssert.Contains("Default Workspace saved", LastDialog);
            form = Harness.Start(false);
            DataManagerForm.Instance.Close();
            Get<ToolStripMenuItem>(form, "mniWorkspaces").DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "Default").PerformClick();
            Assert.IsNotNull(DataManagerForm.Instance);
        }

        [Test]
        public void NewWorkspaceOpensASecondWindowThatClosesAndClosingBothAsks()
        {
            MainForm first = Harness.Start();
            Harness.Click(first, "mniNewWorkspace2");
            MainForm second = MainModule.MainForms.Single(f => f != first);
            Assert.IsFalse(Get<ToolStripMenuItem>(first, "mniCloseWorkspace").Available);
            Assert.IsTrue(Get<ToolStripMenuItem>(second, "mniCloseWorkspace").Available);
            Harness.Answer = DialogResult.No;
            first.Close();
            Harness.Pump();
            StringAssert.Contains("Close all Workspaces", LastDialog);
            Assert.IsFalse(first.IsDisposed);
            Harness.Click(second, "mniCloseWorkspace");
            Assert.AreEqual(new[] { first }, MainModule.MainForms);
        }

        [Test]
        public void HomeQuickRefAboutPreferencesAndDebugOpen()
        {
            MainForm form = Harness.Start();
            HomeForm.Instance.Close();
            Harness.Click(form, "btnHome");
            Assert.IsNotNull(HomeForm.Instance);
            Harness.Click(form, "mniQuickRef");
            Assert.IsTrue(QuickRefForm.Instance.Visible);
            Harness.Click(form, "mniAbout");
            StringAssert.Contains("About WealthLabPro: WealthLabPro Version 1.0.0", LastDialog);
            Harness.Click(form, "mniDebug");
            Assert.IsTrue(DebugForm.Instance.Visible);
            WhenOpen("Preferences", f => ((CheckBox)f.Controls["ShowHomePage"]).Checked = false);
            Harness.Click(form, "mniPreferences");
            Harness.Start(false);
            Assert.IsNull(HomeForm.Instance);
        }

        [Test]
        public void HelpNamesTheTopicOfTheWindowAndTabAndTheLinksAsk()
        {
            MainForm form = Harness.Start();
            Action<string> help = topic =>
            {
                Harness.Click(form, "btnHelp");
                StringAssert.Contains("\"" + topic + "\"", LastDialog);
            };
            help("home_page.htm");
            form.CreateDataManager();
            help("datamanager.htm");
            Harness.Click(form, "symbolInfoManagerToolStripMenuItem");
            help("symbol_info_manager.htm");
            form.CreateIndexManager();
            help("INDEXLAB.htm");
            form.CreateStrategyCenter();
            help("strategymonitor.htm");
            form.OpenOrderManager();
            help("orders.htm");
            form.GetQuoteForm(AutoTradingMode.Manual);
            help("quotes.htm");
            form.OpenStrategyRanking();
            help("introduction.htm");
            form.CreateChartWindow(true);
            help("Charting.htm");
            ChartForm strategy = form.CreateNewStrategyWindow(true);
            help("editor.htm");
            strategy.SelectTab("Chart");
            help("strategywindow.htm");
            Harness.Click(form, "mniLanguageGuide");
            StringAssert.Contains("Language Guide is not currently available", LastDialog);
            Harness.Answer = DialogResult.No;
            Harness.Click(form, "mniWealthLabCom");
            StringAssert.Contains("third-party site:\nhttp://www.backtester.example", LastDialog);
        }

        [Test]
        public void EditAndPrintMenusFollowTheActiveWindowAndReachIt()
        {
            MainForm form = Harness.Start();
            Func<string, bool> on = name => Get<ToolStripMenuItem>(form, name).Enabled;
            Assert.IsFalse(on("mniEdit") || on("mniPrint"));
            form.CreateStrategyCenter();
            Assert.IsTrue(on("mniEdit") && on("mniCopy") && on("mniPrint") && !on("mniCut"));
            Harness.Click(form, "mniCopy");
            StringAssert.StartsWith("Strategy", Clipboard.GetText());
            int count = Harness.Dialogs.Count;
            Harness.Click(form, "mniPrint");
            Assert.AreEqual(count + 1, Harness.Dialogs.Count);
            form.CreateChartWindow(true);
            Assert.IsTrue(on("mniEdit") && on("mniCopy") && on("mniPrint") && !on("mniCut") && !on("mniPaste"));
            form.CreateNewStrategyWindow(true);
            Assert.IsTrue(on("mniCut") && on("mniPaste") && on("mniFind") && on("mniSetTemplate"));
        }

        [Test]
        public void OpenStrategyWindowShowsAndRemembersTheStrategy()
        {
            MainForm form = Harness.Start();
            Strategy s = new Strategy { Name = "Mine" };
            ChartForm chart = form.OpenStrategyWindow(s, false);
            Assert.AreSame(s, chart.Strategy);
            Assert.AreSame(chart, form.ActiveMdiChild);
            Assert.AreEqual("Mine", MainModule.Instance.RecentStrategies[0]);
        }

        [Test]
        public void CloseAndReopenStrategyKeepsTheBoundsAndShowsTheEditor()
        {
            MainForm form = Harness.Start();
            Strategy s = new Strategy { Name = "Mine", StrategyType = StrategyType.CSharp };
            ChartForm chart = form.OpenStrategyWindow(s, false);
            chart.SetBounds(5, 5, 400, 300);
            form.CloseAndReopenStrategy(chart, s);
            Assert.IsTrue(chart.IsDisposed);
            Assert.AreSame(s, form.ActiveChartWindow.Strategy);
            Assert.AreEqual(new Rectangle(5, 5, 400, 300), form.ActiveChartWindow.Bounds);
            Assert.AreEqual("Editor", form.ActiveChartWindow.CurrentTabName);
        }

        [Test]
        public void FindStrategyFormByTagMatchesTagAndStrategy()
        {
            MainForm form = Harness.Start();
            Strategy s = new Strategy();
            ChartForm chart = form.OpenStrategyWindow(s, false);
            chart.Tag = "run";
            Assert.AreSame(chart, form.FindStrategyFormByTag(s, "run"));
            Assert.IsNull(form.FindStrategyFormByTag(new Strategy(), "run"));
        }

        [Test]
        public void GetQuoteFormReusesTheWindowOfTheMode()
        {
            MainForm form = Harness.Start();
            QuotesForm manual = form.GetQuoteForm(AutoTradingMode.Manual);
            Assert.AreSame(manual, form.GetQuoteForm(AutoTradingMode.Manual));
            Assert.AreEqual(AutoTradingMode.Auto, form.GetQuoteForm(AutoTradingMode.Auto).AutoTradingMode);
        }

        [Test]
        public void CreateStrategyCenterKeepsOneWindow()
        {
            MainForm form = Harness.Start();
            StrategyCenterForm center = form.CreateStrategyCenter();
            form.CreateDataManager();
            Assert.AreSame(center, form.CreateStrategyCenter());
            Assert.AreSame(center, form.ActiveMdiChild);
        }

        [Test]
        public void ShowAutoTradingStateReachesChartsQuotesAndCenter()
        {
            MainForm form = Harness.Start();
            form.CreateChartWindow(true);
            form.GetQuoteForm(AutoTradingMode.Manual);
            form.CreateStrategyCenter();
            form.ShowAutoTradingState(AutoTradingMode.Auto);
        }

        [Test]
        public void SetStreamingGlobalSetsEveryChart()
        {
            MainForm form = Harness.Start();
            ChartForm[] charts = { form.CreateChartWindow(true), form.CreateChartWindow(true) };
            form.SetStreamingGlobal(true);
            Assert.IsTrue(charts.All(c => c.IsStreaming));
            form.SetStreamingGlobal(false);
            Assert.IsFalse(charts.Any(c => c.IsStreaming));
        }

        [Test]
        public void SelectTreeNodeRaisesTheSelectionEvenForTheSameNode()
        {
            MainForm form = Harness.Start();
            form.SelectTreeNode(Dow, "GE");
            Get<ComboBox>(form, "cmbSymbol").Text = "";
            form.SelectTreeNode(Dow, "GE");
            Assert.AreEqual("GE", form.Symbol);
            form.SelectTreeNode(Dow, "XYZ");
            Assert.AreEqual("GE", Get<DataSourceTreeView>(form, "treeDataSources").Symbol);
        }

        [Test]
        public void UpdateChartColorsAndStyleReachesEveryChart()
        {
            MainForm form = Harness.Start();
            form.CreateChartWindow(true);
            form.CreateChartWindow(true);
            form.UpdateChartColorsAndStyle();
        }

        [Test]
        public void SynchDataRangeControlShowsTheChartRange()
        {
            MainForm form = Harness.Start();
            ChartForm chart = form.CreateChartWindow(true);
            chart.DataRange = new DataRange(250);
            form.SynchDataRangeControl(chart);
            Assert.AreEqual(250, Get<BarDataRangeSelecter>(form, "dataRange").DataRange.RecentBars);
        }

        [Test]
        public void SetLogScaleButtonStateChecksOneOfTheTwo()
        {
            MainForm form = Harness.Start();
            form.SetLogScaleButtonState(true);
            Assert.IsTrue(Get<ToolStripButton>(form, "btnLog").Checked);
            Assert.IsFalse(Get<ToolStripButton>(form, "btnLinear").Checked);
        }

        [Test]
        public void PrintStatusShowsTheMessage()
        {
            MainForm form = Harness.Start();
            form.PrintStatus("Loading AA");
            Assert.AreEqual("Loading AA", Get<ToolStripStatusLabel>(form, "statusMessage").Text);
        }

        [Test]
        public void PrintDebugOpensTheDebugWindowWithTheLine()
        {
            MainForm form = Harness.Start();
            ((INotifier)form).PrintDebug("hello");
            CollectionAssert.AreEqual(new[] { "hello" }, Get<ListBox>(DebugForm.Instance, "_lines").Items);
        }

        [Test]
        public void UpdateTradeTicketQuoteShowsQuotesOfTheTicketSymbol()
        {
            MainForm form = Harness.Start();
            Get<TextBox>(form, "txtTradeSymbol").Text = "AA";
            form.UpdateTradeTicketQuote(new Quote { Symbol = "AA", Price = 12.5 });
            form.UpdateTradeTicketQuote(new Quote { Symbol = "GE", Price = 30 });
            Assert.AreEqual("Last: $12.5", Get<Label>(form, "lblLast").Text);
        }
    }
}
