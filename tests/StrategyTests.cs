/*
 * Drives the main window through its private event handlers, via Harness, to check strategy
 * features end to end. It covers new code, rules and combination strategies, saving and opening
 * strategy files, parameter sliders, remembered settings, editor commands, optimization counts,
 * the ranking window and the strategy center. Each test begins with Harness.Start(), and several
 * call Harness.Start(false) midway to reopen the window and check what was kept on disk or in
 * settings. Strategies are named "Strategy 1", "Strategy 2" and so on in the order they are saved,
 * so tests that open, combine or rank strategies first save them through SaveTwo.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;
using WealthLab;
using WealthLab.ChartControl;

namespace WealthLabPro.Tests
{
    [TestFixture]
    public class StrategyTests
    {
        /// <summary>
        /// Shared event argument passed to every handler invoked without a specific one.
        /// </summary>
        private static readonly EventArgs E = EventArgs.Empty;

        /// <summary>
        /// Calls the named handler on the main form with the form itself as sender, as a menu click
        /// would.
        /// </summary>
        private static void Do(MainForm main, string handler)
        {
            Harness.Call(main, handler, main, E);
        }

        /// <summary>
        /// Whatever ActiveChartWindow is after the handler runs is returned, so the handler must
        /// leave the chart window it opened active.
        /// </summary>
        private static ChartForm New(MainForm main, string handler)
        {
            Do(main, handler);
            return main.ActiveChartWindow;
        }

        /// <summary>
        /// Reads the form's non-public Chart member by name through Harness.
        /// </summary>
        private static Chart ChartOf(ChartForm cf)
        {
            return Harness.Get<Chart>(cf, "Chart");
        }

        /// <summary>
        /// Strategy files live as "&lt;name&gt;.txt" under the Strategies folder of the data path,
        /// so "Strategy 1" maps to DataPath\Strategies\Strategy 1.txt.
        /// </summary>
        private static string FileOf(string name)
        {
            return Path.Combine(MainModule.Instance.DataPath, "Strategies", name + ".txt");
        }

        /// <summary>
        /// Looked up by name on every access; tests compare it with AreSame against what a window
        /// holds.
        /// </summary>
        private static DataSource Dow
        {
            get { return MainModule.Instance.DataSources.FindDataSource("Dow 30"); }
        }

        // Saves a new code strategy ("Strategy 1") and a new rules strategy ("Strategy 2"), each run on AA.
        private static ChartForm[] SaveTwo(MainForm main)
        {
            // The second slot stays null until the rules strategy is created, because each New
            // call makes its window the active one and Go acts on the active window.
            ChartForm[] forms = { New(main, "mniNewEditor_Click"), null };
            // Running before saving gives each window results, such as NetProfit, that later tests
            // read.
            Harness.Click(main, "btnGo");
            forms[0].SaveStrategy();
            forms[1] = New(main, "mniCreateWizard_Click");
            Harness.Click(main, "btnGo");
            forms[1].SaveStrategy();
            return forms;
        }

        private static TrackBar Slider(MainForm main, string name)
        {
            // First throws when no slider has that parameter name, so a renamed parameter fails
            // the test here.
            return Harness.Get<ParameterSlidersContainer>(main, "paramSliders").Controls.OfType<ParameterSlider>().First(s => s.Parameter.Name == name).Track;
        }

        // Opens Open Strategy, checks the named strategies and presses OK; gives the names it listed.
        private static List<string> OpenChecked(MainForm main, params string[] names)
        {
            // Reads the harness's private static timer by reflection and stops it while this
            // dialog is handled, restarting it as soon as the dialog is found.
            Timer watcher = (Timer)typeof(Harness).GetField("_watcher", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            List<string> listed = new List<string>();
            watcher.Stop();
            // The local timer starts before the handler, so its ticks, delivered while the modal
            // dialog runs its own message loop, can find the Open Strategy form; ticks that come
            // before the form exists return early.
            using (Timer t = new Timer { Interval = 20 })
            {
                t.Tick += delegate
                {
                    StrategyExplorerForm f = Application.OpenForms.OfType<StrategyExplorerForm>().FirstOrDefault();
                    if (f == null)
                        return;
                    t.Stop();
                    watcher.Start();
                    // Records every listed name and checks only the requested ones; a requested
                    // name missing from the list is simply not checked.
                    foreach (ListViewItem item in Harness.Get<ListView>(f, "_list").Items)
                    {
                        listed.Add(item.Text);
                        item.Checked = names.Contains(item.Text);
                    }
                    // Setting DialogResult closes the modal dialog, which lets the handler call
                    // return.
                    f.DialogResult = DialogResult.OK;
                };
                t.Start();
                Do(main, "mniOpenStrategy_Click");
            }
            return listed;
        }

        [Test]
        public void NewCodeStrategy_GoTradesAndShowsPerformance()
        {
            MainForm main = Harness.Start();
            ChartForm cf = New(main, "mniNewEditor_Click");
            Assert.AreEqual("Editor", cf.CurrentTabName);
            // The new code strategy starts from a moving average crossover template, and the later
            // asserts depend on its series names and parameters.
            StringAssert.Contains("class MovingAverageCrossover : WealthScript", cf.EditorCode);
            Harness.Click(main, "btnGo");
            List<Position> positions = cf.WealthScript.Positions;
            Assert.That(positions.Count, Is.GreaterThan(0));
            // Expects one marker per entry plus one more per closed position: 5 positions with 3
            // no longer active give 8 markers.
            Assert.AreEqual(positions.Count + positions.Count(p => !p.Active), ChartOf(cf).Markers.Count);
            CollectionAssert.IsSubsetOf(new[] { "Fast Average", "Slow Average" }, ChartOf(cf).Series.Select(s => s.Name));
            // Performance rows are name/value pairs, with the figure name in column 0 and its
            // formatted value in column 1.
            Dictionary<string, string> figures = Harness.Get<ListForm>(cf, "_performance").Rows.ToDictionary(r => r[0], r => r[1]);
            // Net profit must equal the plain sum of (exit − entry) × shares over all positions,
            // formatted with two decimals.
            Assert.AreEqual(positions.Sum(p => (p.ExitPrice - p.EntryPrice) * p.Shares).ToString("N2"), figures["Net Profit"]);
            Assert.AreEqual(positions.Count.ToString(), figures["Trades"]);
        }

        [Test]
        public void NewRulesStrategy_ChosenRulesRunOnGo()
        {
            MainForm main = Harness.Start();
            ChartForm cf = New(main, "mniCreateWizard_Click");
            Assert.AreEqual("Rules", cf.CurrentTabName);
            // The rule controls are arrays with one entry per rule, and index 0 is the first rule.
            Harness.Get<ComboBox[]>(cf, "_ruleIndicator")[0].SelectedItem = "Exponential Average";
            Harness.Get<NumericUpDown[]>(cf, "_rulePeriod")[0].Value = 10;
            Harness.Click(main, "btnGo");
            // Go copies the chosen period into the strategy's first parameter and names the
            // plotted series after the indicator and the period.
            Assert.AreEqual(10, cf.WealthScript.Parameters[0].Value);
            CollectionAssert.Contains(ChartOf(cf).Series.Select(s => s.Name), "Exponential Average(10)");
            double[] ema = WealthScript.ExponentialAverage(cf.Bars.Close, 10);
            // The first entry is expected on the bar after the close crosses above the 10-bar
            // exponential average, hence EntryBar - 1.
            Assert.IsTrue(WealthScript.CrossesAbove(cf.Bars.Close, ema, cf.WealthScript.Positions[0].EntryBar - 1));
        }

        [Test]
        public void NewCombinationStrategy_CheckedStrategiesRunTogether()
        {
            MainForm main = Harness.Start();
            ChartForm[] parts = SaveTwo(main);
            // Activating the window and pumping messages makes the sliders show Strategy 1's
            // parameters before one is moved.
            parts[0].Activate();
            Harness.Pump();
            // Slider position 0 is saved as a Fast Period of 2, so the file must hold
            // "Parameters=2;20".
            Slider(main, "Fast Period").Value = 0;
            Harness.Call(main, "linkSaveParams_LinkClicked", main, null);
            StringAssert.Contains("Parameters=2;20", File.ReadAllText(FileOf("Strategy 1")));
            ChartForm cf = New(main, "mniNewCombinationStrategy_Click");
            Assert.AreEqual("Combination Strategy", cf.CurrentTabName);
            CheckedListBox list = Harness.Get<CheckedListBox>(cf, "_combination");
            // Checks every saved strategy in the combination list.
            for (int i = 0; i < list.Items.Count; i++)
                list.SetItemChecked(i, true);
            Harness.Click(main, "btnGo");
            // The combination's net profit must equal the sum of its parts' profits to within
            // 0.001.
            Assert.AreEqual(parts.Sum(p => Harness.Get<double?>(p, "NetProfit").Value), Harness.Get<double?>(cf, "NetProfit").Value, 0.001);
        }

        [Test]
        public void SaveThenOpen_ListsOpensSeveralAndReportsRemovedFile()
        {
            MainForm main = Harness.Start();
            SaveTwo(main);
            // Both saved files must exist before the window is reopened.
            Assert.IsTrue(File.Exists(FileOf("Strategy 1")) && File.Exists(FileOf("Strategy 2")));
            // Reopening with false keeps the files saved above, so the Open Strategy dialog lists
            // exactly these two.
            main = Harness.Start(false);
            CollectionAssert.AreEquivalent(new[] { "Strategy 1", "Strategy 2" }, OpenChecked(main, "Strategy 1", "Strategy 2"));
            CollectionAssert.AreEquivalent(new[] { "Strategy 1", "Strategy 2" }, main.MdiChildren.OfType<ChartForm>().Select(c => c.Strategy.Name));
            // The home list is compared in order, with Strategy 2 ahead of Strategy 1.
            CollectionAssert.AreEqual(new[] { "Strategy 2", "Strategy 1" }, HomeForm.Instance.Rows.Select(r => r[0]));
            // The list still offers Strategy 1 after its file is deleted, and opening it must show
            // an error dialog that names it.
            File.Delete(FileOf("Strategy 1"));
            OpenChecked(main, "Strategy 1");
            Assert.That(Harness.Dialogs, Has.Some.Contains("Could not open the Strategy: \"Strategy 1\""));
        }

        [Test]
        public void SaveAsAndSetTemplate()
        {
            MainForm main = Harness.Start();
            ChartForm cf = New(main, "mniNewEditor_Click");
            cf.SaveStrategy();
            // Editing the text box changes the code without saving it; Save As then writes the
            // edited code under the next free name.
            Harness.Get<TextBox>(cf, "_editor").Text = cf.EditorCode.Replace("Fast Period", "Quick Period");
            Do(main, "btnSaveAs_Click");
            // Save As takes the next name, Strategy 2, and leaves Strategy 1's file unchanged.
            Assert.AreEqual("Strategy 2", cf.Strategy.Name);
            StringAssert.Contains("Quick Period", File.ReadAllText(FileOf("Strategy 2")));
            StringAssert.DoesNotContain("Quick Period", File.ReadAllText(FileOf("Strategy 1")));
            // Answers Yes to the template confirmation, then sets the answer back to OK for the
            // rest of the test.
            Harness.Answer = DialogResult.Yes;
            Do(main, "mniSetTemplate_Click");
            Harness.Answer = DialogResult.OK;
            // A new code strategy now starts from the saved template text.
            StringAssert.Contains("Quick Period", New(main, "mniNewEditor_Click").EditorCode);
        }

        [Test]
        public void ParameterSliders_RerunSaveResetAndRerunLink()
        {
            MainForm main = Harness.Start();
            ChartForm cf = New(main, "mniNewEditor_Click");
            Harness.Click(main, "btnGo");
            // Slider position 4 gives a Fast Period of 6 (position plus 2), and the pump lets the
            // change run the strategy again.
            Slider(main, "Fast Period").Value = 4;
            Harness.Pump();
            Assert.AreEqual(6, cf.WealthScript.Parameters[0].Value);
            // Bar 30 of the plotted fast average must match a 6-bar moving average of the closes,
            // which shows the chart was redrawn with the new value.
            Assert.AreEqual(WealthScript.MovingAverage(cf.Bars.Close, 6)[30], ChartOf(cf).Series.First(s => s.Name == "Fast Average").Values[30]);
            Assert.IsTrue(cf.ParametersNeedSave);
            // The parameters label turns red while changed values are unsaved.
            Assert.AreEqual(Color.Red, Harness.Get<ToolStripLabel>(main, "lblParameters").ForeColor);
            // Reset restores the last saved values, or the default of 5 here before any save.
            Harness.Call(main, "linkResetParams_LinkClicked", main, null);
            Assert.AreEqual(5, cf.WealthScript.Parameters[0].Value);
            Slider(main, "Fast Period").Value = 4;
            Harness.Call(main, "linkSaveParams_LinkClicked", main, null);
            Assert.IsFalse(cf.ParametersNeedSave);
            // Save writes both parameters, Fast 6 and Slow 20, into Strategy 1's file and clears
            // the unsaved flag.
            StringAssert.Contains("Parameters=6;20", File.ReadAllText(FileOf("Strategy 1")));
            Slider(main, "Fast Period").Value = 8;
            // After a save, reset returns to the saved 6 instead of the default.
            Harness.Call(main, "linkResetParams_LinkClicked", main, null);
            Assert.AreEqual(6, cf.WealthScript.Parameters[0].Value);
            // With the Dow 30 data set selected and run, moving a slider must show the Rerun link.
            Harness.Call(main, "treeDataSources_DataSourceSelected", main, new DataSourceEventArgs(Dow));
            Harness.Click(main, "btnGo");
            Slider(main, "Slow Period").Value = 1;
            Assert.IsTrue(Harness.Get<LinkLabel>(main, "linkRerun").Visible);
        }

        [Test]
        public void RememberSettings_OpenOnRememberedScaleSizeRangeAndData()
        {
            MainForm main = Harness.Start();
            ChartForm cf = New(main, "mniNewEditor_Click");
            Harness.Call(main, "treeDataSources_SymbolSelected", main, new DataSourceSymbolEventArgs(Dow, "GE"));
            // Weekly scale, 100 shares and the last 50 bars are set on the window before saving,
            // so they are stored with the strategy.
            cf.BarDataScale = new BarDataScale(BarScale.Weekly, 0);
            cf.PositionSize = new PositionSize(PosSizeMode.Shares, 100);
            cf.DataRange = new DataRange(50);
            cf.SaveStrategy();
            // Turns on the four remember settings after saving; they are read when the strategy is
            // opened again.
            foreach (string s in new[] { "Scale", "PositionSize", "Range", "Data" })
                MainModule.Instance.Settings.Set("RememberStrategy" + s, true);
            // Reopens the window, then opens Strategy 1 directly; each remembered setting must
            // come back.
            main = Harness.Start(false);
            cf = main.OpenStrategyWindow(MainModule.Instance.Strategies.Find("Strategy 1"));
            Assert.AreEqual("Dow 30/GE", cf.DataSource.Name + "/" + cf.Symbol);
            Assert.AreEqual(new BarDataScale(BarScale.Weekly, 0), cf.BarDataScale);
            Assert.AreEqual("100 shares", cf.PositionSize.ToString());
            Assert.AreEqual(50, cf.DataRange.RecentBars);
        }

        [Test]
        public void EditorCommands_ActOnCode_AndCompileErrorIsShown()
        {
            MainForm main = Harness.Start();
            ChartForm cf = New(main, "mniNewEditor_Click");
            TextBox editor = Harness.Get<TextBox>(cf, "_editor");
            string code = editor.Text;
            // Select All then Cut must empty the editor, and Paste must bring back the same text.
            Do(main, "mniSelectAll_Click");
            Do(main, "mniCut_Click");
            Assert.AreEqual("", editor.Text);
            Do(main, "mniPaste_Click");
            Assert.AreEqual(code, editor.Text);
            // Find searches for the selected text from after the selection, so it lands on the
            // second occurrence.
            int first = code.IndexOf("OpenPositions");
            editor.Select(first, "OpenPositions".Length);
            Do(main, "mniFind_Click");
            Assert.AreEqual(code.IndexOf("OpenPositions", first + 1), editor.SelectionStart);
            editor.Select(code.IndexOf("Slow Period"), "Slow Period".Length);
            Do(main, "mniDelete_Click");
            StringAssert.DoesNotContain("Slow Period", editor.Text);
            // Find and Replace acts on the selected text; the test only requires that no "Fast
            // Average" remains.
            editor.Select(editor.Text.IndexOf("Fast Average"), "Fast Average".Length);
            Do(main, "mniFindReplace_Click");
            StringAssert.DoesNotContain("Fast Average", editor.Text);
            // A misspelled member makes Go fail to compile: the error dialog must mention it, and
            // no WealthScript instance is left on the window.
            editor.Text = code.Replace("Bars.Count", "Bars.Cnt");
            Harness.Click(main, "btnGo");
            Assert.IsTrue(Harness.Dialogs.Any(d => d.StartsWith("Compile Error") && d.Contains("Cnt")));
            Assert.IsNull(cf.WealthScript);
        }

        [Test]
        public void Optimization_RunsRequiredFromParameterStepsAndSymbols()
        {
            MainForm main = Harness.Start();
            ChartForm cf = New(main, "mniNewEditor_Click");
            // The expected run count is the product of the two parameters' step counts, 19 × 16 =
            // 304, for one symbol.
            Assert.AreEqual(19 * 16, cf.Optimization.RunsRequired);
            Harness.Call(main, "treeDataSources_DataSourceSelected", main, new DataSourceEventArgs(Dow));
            Harness.Click(main, "btnGo");
            // After the Dow 30 data set is selected and run, that count is multiplied by its
            // symbol count, which the test expects to be 3.
            Assert.AreEqual(19 * 16 * 3, cf.Optimization.RunsRequired);
        }

        [Test]
        public void StrategyRanking_RanksFollowsDataPanelAndSyncsItBack()
        {
            MainForm main = Harness.Start();
            SaveTwo(main);
            Do(main, "btnStrategyRanking_Click");
            // The ranking opens as the active MDI child.
            StrategyRanking sr = (StrategyRanking)main.ActiveMdiChild;
            CheckedListBox list = Harness.Get<CheckedListBox>(sr, "_strategies");
            for (int i = 0; i < list.Items.Count; i++)
                list.SetItemChecked(i, true);
            Harness.Call(main, "treeDataSources_DataSourceSelected", main, new DataSourceEventArgs(Dow));
            Harness.Click(main, "btnGo");
            // Column 1 holds the strategy name and column 2 a numeric score, and rows must come in
            // descending score order.
            List<string[]> rows = sr.Rows.ToList();
            CollectionAssert.AreEquivalent(new[] { "Strategy 1", "Strategy 2" }, rows.Select(r => r[1]));
            Assert.That(double.Parse(rows[0][2]), Is.GreaterThanOrEqualTo(double.Parse(rows[1][2])));
            // Each data panel change is raised through its own handler, and the ranking must take
            // on the new range, size and scale.
            Harness.Get<BarDataRangeSelecter>(main, "dataRange").DataRange = new DataRange(60);
            Do(main, "dataRange_DataRangeChanged");
            Harness.Get<PositionSizeSelecter>(main, "posSize").PositionSize = new PositionSize(PosSizeMode.Shares, 50);
            Do(main, "posSize_PositionSizeChanged");
            main.ChangeScale(BarScale.Weekly, 0);
            Assert.AreEqual("60/50 shares/Weekly", sr.DataRange.RecentBars + "/" + sr.PositionSize + "/" + sr.BarDataScale);
            // Saves a third strategy while the ranking is open, then sets the range to 0 and picks
            // the single symbol GE.
            New(main, "mniNewEditor_Click").SaveStrategy();
            Harness.Get<BarDataRangeSelecter>(main, "dataRange").DataRange = new DataRange(0);
            Do(main, "dataRange_DataRangeChanged");
            Harness.Call(main, "treeDataSources_SymbolSelected", main, new DataSourceSymbolEventArgs(Dow, "GE"));
            // Bringing the ranking back to the front must list the new strategy and push the
            // ranking's own settings back to the data panel: 60 bars, no symbol and the Dow 30
            // data set.
            sr.BringToFront();
            Harness.Pump();
            Assert.AreSame(sr, main.ActiveMdiChild);
            CollectionAssert.Contains(list.Items, "Strategy 3", "saved after the ranking opened");
            Assert.AreEqual(60, Harness.Get<BarDataRangeSelecter>(main, "dataRange").DataRange.RecentBars);
            Assert.AreEqual("", Harness.Get<ComboBox>(main, "cmbSymbol").Text);
            Assert.AreSame(Dow, sr.DataSet);

            // The workspace file must restore the ranking window with its checked strategies;
            // Strategy 3 was saved after the boxes were checked, so only the first two are ranked
            // after loading.
            string workspace = Path.Combine(MainModule.Instance.DataPath, "Ranking.ws");
            Harness.Call(main, "SaveWorkspace", workspace);
            sr.Close();
            Harness.Call(main, "LoadWorkspace", workspace);
            sr = main.MdiChildren.OfType<StrategyRanking>().Single();
            sr.BringToFront();
            Harness.Pump();
            Harness.Click(main, "btnGo");
            CollectionAssert.AreEquivalent(new[] { "Strategy 1", "Strategy 2" }, sr.Rows.Select(r => r[1]));
        }

        [Test]
        public void StrategyCenter_ListsStrategyWindowsAndStaysSingle()
        {
            MainForm main = Harness.Start();
            ChartForm cf = New(main, "mniNewEditor_Click");
            Harness.Click(main, "btnGo");
            Do(main, "btnStrategyCenter_Click");
            StrategyCenterForm sc = StrategyCenterForm.Instance;
            // The single row holds strategy name, symbol, scale and net profit formatted with two
            // decimals.
            CollectionAssert.AreEqual(new[] { "New Strategy", "AA", "Daily", Harness.Get<double?>(cf, "NetProfit").Value.ToString("N2") }, sc.Rows.Single());
            cf.Activate();
            Harness.Pump();
            // Closing the active chart removes its row and leaves the center as the active child.
            cf.Close();
            Harness.Pump();
            Assert.AreSame(sc, main.ActiveMdiChild);
            Assert.IsEmpty(sc.Rows, "a closed strategy window leaves the list");
            Do(main, "btnStrategyCenter_Click");
            // A new workspace opens a second main form; asking it for the center must give back
            // the same instance, still parented by the first main form, with only one open.
            Do(main, "mniNewWorkspace_Click");
            MainForm second = MainModule.MainForms.First(m => m != main);
            Do(second, "btnStrategyCenter_Click");
            Assert.AreSame(sc, StrategyCenterForm.Instance);
            Assert.AreSame(main, sc.MdiParent);
            Assert.AreEqual(1, Application.OpenForms.OfType<StrategyCenterForm>().Count());
        }

        [Test]
        public void EditCopy_ActsOnRankingAndCenter_AndPrintIsOffered()
        {
            MainForm main = Harness.Start();
            New(main, "mniNewEditor_Click");
            // Opens each window in turn, then Copy acts on it as the active ListForm.
            foreach (string open in new[] { "btnStrategyRanking_Click", "btnStrategyCenter_Click" })
            {
                Harness.Call(main, open, main, E);
                Do(main, "mniCopy_Click");
                ListForm list = (ListForm)main.ActiveMdiChild;
                // The clipboard holds a header line followed by one tab-separated line per row;
                // the header is skipped and trailing carriage returns are removed before
                // comparing.
                Assert.AreEqual(list.Rows.Select(r => string.Join("\t", r)), Clipboard.GetText().Split('\n').Skip(1).Select(l => l.TrimEnd('\r')));
                Assert.IsTrue(Harness.Get<ToolStripMenuItem>(main, "mniPrint").Enabled);
            }
            // The last list copied is the strategy center, whose row starts with the strategy name
            // and symbol.
            StringAssert.Contains("New Strategy\tAA", Clipboard.GetText());
        }
    }
}
