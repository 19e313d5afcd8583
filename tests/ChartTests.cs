/*
 * Drives the chart windows of a freshly started main window: each test calls Harness.Start with a
 * new data folder, then clicks toolbar items, calls handlers by name through reflection, and
 * checks what the chart, its renderer and the tool windows hold afterwards. The helpers cover the
 * steps that recur: opening a chart from the New Chart menu item, selecting a tree node, picking a
 * combo entry, sending left-button mouse events to the chart and double-clicking the first row of
 * a list form. Every step that posts work pumps the message loop, so the assertions see its
 * effect.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NUnit.Framework;
using WealthLab;
using WealthLab.ChartControl;
using WealthLab.ChartStyles;

namespace WealthLabPro.Tests
{
    public class ChartTests
    {
        private static ChartForm NewChart(MainForm f)
        {
            // Harness.Click pumps 50 ms after the click, so the new window is already the active
            // chart when it is read back.
            Harness.Click(f, "mniNewChart");
            return f.ActiveChartWindow;
        }

        private static Chart ChartOf(ChartForm c)
        {
            // Reads the window's member named Chart through reflection, whether it is a field or a
            // property, public or not.
            return Harness.Get<Chart>(c, "Chart");
        }

        private static void SelectNode(MainForm f, string dataSet, string symbol)
        {
            DataSourceTreeView tree = Harness.Get<DataSourceTreeView>(f, "treeDataSources");
            // A null symbol is passed where a test wants the data-set node itself rather than one
            // of its symbols.
            tree.SelectedNode = tree.FindNode(MainModule.Instance.DataSources.FindDataSource(dataSet), symbol);
            // Pumps 100 ms so the handlers that load the selection into charts have run before the
            // caller asserts.
            Harness.Pump();
        }

        private static void Pick(MainForm f, string selector, int index)
        {
            ((ComboBox)Harness.Get<Control>(f, selector).Controls[0]).SelectedIndex = index;
            // The selector must hold a ComboBox as its first child control; setting SelectedIndex
            // and pumping lets its change handler apply the new entry.
            Harness.Pump();
        }

        private static void Mouse(Chart chart, string handler, int x, int y)
        {
            // Invokes the chart's own mouse handler directly with one left click at (x, y) in
            // chart coordinates, bypassing real input.
            Harness.Call(chart, handler, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        private static void DoubleClickFirst(ListForm form)
        {
            ListView list = Harness.Get<ListView>(form, "List");
            // Selects the first row before calling the double-click handler, so that row is the
            // selected one; a list with no rows throws here.
            list.Items[0].Selected = true;
            Harness.Call(form, "List_DoubleClick", list, EventArgs.Empty);
        }

        [Test]
        public void NewChartDoubleClickAndChartsDropdown()
        {
            // Double-clicking the GE node must open a chart on GE with 120 bars, and a chart
            // opened from the menu afterwards inherits GE.
            MainForm f = Harness.Start();
            SelectNode(f, "Dow 30", "GE");
            Harness.Call(f, "treeDataSources_DoubleClick", f, EventArgs.Empty);
            ChartForm a = f.ActiveChartWindow;
            Assert.AreEqual("GE", a.Symbol);
            Assert.AreEqual(120, a.Bars.Count);
            ChartForm b = NewChart(f);
            Assert.AreEqual("GE", b.Symbol);
            ToolStripDropDownButton charts = Harness.Get<ToolStripDropDownButton>(f, "dropdownCharts");
            // Only dropdown items tagged with a ChartForm are counted, so the fixed entries of the
            // Charts dropdown are ignored.
            ToolStripItem[] items = charts.DropDownItems.Cast<ToolStripItem>().Where(i => i.Tag is ChartForm).ToArray();
            CollectionAssert.AreEqual(new[] { "GE (Daily)", "GE (Daily)" }, items.Select(i => i.Text));
            // Clicking the first item must bring its window, chart a, to the front.
            items[0].PerformClick();
            Assert.AreSame(a, f.ActiveMdiChild);
            a.Close();
            b.Close();
            // Pumped after both closes so the dropdown has dropped the closed windows before it is
            // checked.
            Harness.Pump();
            Assert.IsFalse(charts.DropDownItems.Cast<ToolStripItem>().Any(i => i.Tag is ChartForm));
            // With no chart left open, the Charts button must open a new one that still shows GE,
            // the last symbol.
            Harness.Call(f, "btnCharts_Click", f, EventArgs.Empty);
            Assert.AreEqual("GE", f.ActiveChartWindow.Symbol);
        }

        [Test]
        public void TreeAndGoLoadActiveAndLinkedChartsAndSymbolWithoutDataIsRefused()
        {
            MainForm f = Harness.Start();
            ChartForm linked = NewChart(f);
            // Linked before the second chart opens; the second becomes the active chart, and the
            // first follows only through its link.
            Harness.Get<CheckBox>(linked, "_link").Checked = true;
            ChartForm c = NewChart(f);
            SelectNode(f, "Dow 30", "GE");
            Assert.AreEqual("GE", c.Symbol);
            Assert.AreEqual("GE", linked.Symbol);
            Harness.Get<ComboBox>(f, "cmbSymbol").Text = "IBM";
            // The Go button loads the symbol typed in the combo, and the linked chart must follow
            // it too.
            Harness.Click(f, "btnGo");
            Assert.AreEqual("IBM", c.Symbol);
            Assert.AreEqual("IBM", linked.Symbol);

            // Selecting the data-set node must switch the active chart to multi-symbol mode on its
            // DataSet tab, listing AA, GE and IBM.
            SelectNode(f, "Dow 30", null);
            Assert.IsTrue(c.MultiSymbolMode);
            Assert.AreEqual("DataSet", c.CurrentTabName);
            CollectionAssert.AreEqual(new[] { "AA", "GE", "IBM" }, Harness.Get<ListView>(c, "_symbols").Items.Cast<ListViewItem>().Select(i => i.Text));

            SelectNode(f, "Dow 30", "IBM");
            // The new data set Mine lists XYZ, a symbol the test expects to have no data, so
            // loading it must be refused.
            MainModule.Instance.DataSources.AddDataSource("Mine", new[] { "XYZ" });
            SelectNode(f, "Mine", "XYZ");
            // Pumps 300 ms so the Harness timer, ticking every 50 ms, finds the modal box, records
            // it once and answers it.
            Harness.Pump(300);
            Assert.AreEqual(1, Harness.Dialogs.Count);
            // After the refusal the chart, its data source and the tree selection must all be back
            // on IBM in Dow 30.
            Assert.IsTrue(c.AbortedRequest);
            Assert.AreEqual("IBM", c.Symbol);
            Assert.AreEqual("Dow 30", c.DataSource.Name);
            Assert.AreEqual("IBM", Harness.Get<TreeView>(f, "treeDataSources").SelectedNode.Text);
        }

        [Test]
        public void TreeNodeDroppedOnAChartLoadsThere()
        {
            MainForm f = Harness.Start();
            ChartForm first = NewChart(f), second = NewChart(f);
            // The first node of the tree is Dow 30; its child at index 1 is GE.
            TreeNode dow = Harness.Get<DataSourceTreeView>(f, "treeDataSources").Nodes[0];
            foreach (TreeNode node in new[] { dow.Nodes[1], dow })
            {
                // The drop carries the TreeNode in a DataObject, with Copy as both the allowed and
                // the current effect.
                Harness.Call(first, "Chart_DragDrop", ChartOf(first), new DragEventArgs(new DataObject(node), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
                Assert.AreSame(first, f.ActiveChartWindow);
                // Dropping the level-0 data-set node leaves an empty symbol, since the chart
                // switches to multi-symbol mode.
                Assert.AreEqual(node.Level == 0 ? "" : "GE", first.Symbol);
            }
            Assert.IsTrue(first.MultiSymbolMode);
            // The second chart keeps AA, the symbol a new chart gets here, because every drop went
            // to the first chart.
            Assert.AreEqual("AA", second.Symbol);
        }

        [Test]
        public void StyleSpacingAxisAndToggles()
        {
            MainForm f = Harness.Start();
            ChartForm c = NewChart(f);
            Assert.IsInstanceOf<CandleChartStyle>(c.ChartStyle);
            Harness.Click(f, "btnBarChart");
            Assert.IsInstanceOf<BarChartStyle>(c.Renderer.ChartStyle);
            Harness.Click(f, "btnLineChart");
            Assert.IsInstanceOf<LineChartStyle>(c.Renderer.ChartStyle);
            // The last style chosen must be kept for new charts; c.Activate then makes the first
            // chart active again for the buttons below.
            Assert.IsInstanceOf<LineChartStyle>(NewChart(f).ChartStyle, "saved for new charts");
            c.Activate();
            Harness.Pump();

            Harness.Click(f, "btnDecreaseSpacing");
            // One decrease and then two increases take the spacing from D to D-1, then D, then
            // D+1, where D is the default.
            Assert.AreEqual(ChartRenderer.DefaultBarSpacing - 1, c.Renderer.BarSpacing);
            Harness.Click(f, "btnIncreaseSpacing");
            Harness.Click(f, "btnIncreaseSpacing");
            Assert.AreEqual(ChartRenderer.DefaultBarSpacing + 1, c.Renderer.BarSpacing);
            Harness.Click(f, "btnRestoreSpacing");
            Assert.AreEqual(ChartRenderer.DefaultBarSpacing, c.Renderer.BarSpacing);
            Harness.Click(f, "btnLog");
            Assert.IsTrue(c.Renderer.LogScale);
            Harness.Click(f, "btnLinear");
            Assert.IsFalse(c.Renderer.LogScale);

            // The current states are recorded first, so the checks hold whatever the defaults are:
            // each button must flip its flag.
            bool labels = c.Renderer.IndicatorLabelsVisible, status = c.StatusPanelsVisible, fund = c.Renderer.FundamentalsVisible;
            Harness.Click(f, "btnLabelsVisible");
            Harness.Click(f, "btnStatusBarVisible");
            Harness.Click(f, "btnFundamentalsVisible");
            Assert.AreEqual(!labels, c.Renderer.IndicatorLabelsVisible);
            // The status flag is checked through the Visible state of the window's own status
            // strip.
            Assert.AreEqual(!status, Harness.Get<StatusStrip>(c, "_status").Visible);
            Assert.AreEqual(!fund, c.Renderer.FundamentalsVisible);
        }

        [Test]
        public void ScaleCompressesAndRangeShortens()
        {
            MainForm f = Harness.Start();
            ChartForm c = NewChart(f);
            Pick(f, "scale", 1);
            Assert.AreEqual(BarScale.Weekly, c.Bars.Scale.Scale);
            // Weekly compression of the 120 daily bars must give 24 to 26 bars; the range allows
            // for partial weeks at either end.
            Assert.That(c.Bars.Count, Is.InRange(24, 26));
            Assert.AreEqual("AA (Weekly)", c.Text);
            Pick(f, "scale", 2);
            // The third scale entry must leave only 6 or 7 bars.
            Assert.That(c.Bars.Count, Is.InRange(6, 7));
            Pick(f, "scale", 0);
            Pick(f, "dataRange", 1);
            // Back on the first scale entry, the second data-range entry must cut the chart to 50
            // bars.
            Assert.AreEqual(50, c.Bars.Count);
        }

        [Test]
        public void TrendLineIsKeptPerSymbolEscapeCancelsClearRemoves()
        {
            MainForm f = Harness.Start();
            Chart chart = ChartOf(NewChart(f));
            ToolStripButton tool = Harness.Get<ToolStrip>(f, "toolbarDrawing").Items.OfType<ToolStripButton>().Single(i => i.Tag as Type == typeof(TrendLine));
            tool.PerformClick();
            // The line goes from (100, 100) to (300, 50). The second point is right of the first
            // and, because screen y grows downwards, above it, so it gets the later date and the
            // higher price.
            Mouse(chart, "OnMouseDown", 100, 100);
            Mouse(chart, "OnMouseDown", 300, 50);
            Assert.AreEqual(1, chart.Drawings.Count);
            // Placing the second point must finish the line and release the drawing tool.
            Assert.IsFalse(tool.Checked);
            Assert.Less(chart.Drawings[0].Date1, chart.Drawings[0].Date2);
            Assert.Greater(chart.Drawings[0].Price2, chart.Drawings[0].Price1);

            tool.PerformClick();
            Mouse(chart, "OnMouseDown", 100, 100);
            // Escape sent to the main form cancels the line that was begun; the click after it
            // must start nothing.
            Harness.Call(f, "MainForm_KeyDown", f, new KeyEventArgs(Keys.Escape));
            Mouse(chart, "OnMouseDown", 200, 100);
            Assert.IsFalse(chart.Drawing);
            Assert.AreEqual(1, chart.Drawings.Count);

            f.ActiveChartWindow.Close();
            // A new chart on the same symbol must show the saved line again.
            chart = ChartOf(NewChart(f));
            Assert.AreEqual(1, chart.Drawings.Count);
            // Clearing removes the line for charts opened later as well, as the next new chart
            // shows.
            Harness.Click(f, "btnClearDrawingObjects");
            Assert.AreEqual(0, chart.Drawings.Count);
            f.ActiveChartWindow.Close();
            Assert.AreEqual(0, ChartOf(NewChart(f)).Drawings.Count);

            Harness.Click(f, "btnCrossHair");
            // The cross hair is a static switch on Chart, so it is shared by every chart.
            Assert.IsTrue(Chart.DisplayCrossHair);
            Harness.Click(f, "btnCrossHair");
            Assert.IsFalse(Chart.DisplayCrossHair);
        }

        [Test]
        public void IndicatorPlotsFollowsSymbolAndClears()
        {
            MainForm f = Harness.Start();
            ChartForm c = NewChart(f);
            Harness.Click(f, "btnIndicators");
            // The indicator list holds only Simple Moving Average; double-clicking it adds the
            // chart's single series.
            CollectionAssert.AreEqual(new[] { "Simple Moving Average" }, IndicatorsForm.Instance.Rows.Select(r => r[0]));
            DoubleClickFirst(IndicatorsForm.Instance);
            ChartSeries sma = ChartOf(c).Series.Single();
            // The last of 120 values, at bar 119, equals the mean of the last 20 closes (120 -
            // 100), a 20-bar average. Bar 18 has fewer than 20 bars behind it, so it stays NaN.
            Assert.AreEqual(c.Bars.Close.Skip(100).Average(), sma.Values[119], 1e-9);
            Assert.IsNaN(sma.Values[18]);
            SelectNode(f, "Dow 30", "GE");
            sma = ChartOf(c).Series.Single();
            // After the switch to GE the series must be recomputed on GE's closes, so the same
            // check holds on the new bars.
            Assert.AreEqual(c.Bars.Close.Skip(100).Average(), sma.Values[119], 1e-9);
            Harness.Click(f, "btnClearIndicators");
            Assert.IsEmpty(ChartOf(c).Series);
        }

        [Test]
        public void FundamentalsShowOnlyWithDataPlotAndHide()
        {
            MainForm f = Harness.Start();
            // The Fundamentals button must be available at start, because fundamental data comes
            // with Dow 30.
            Assert.IsTrue(Harness.Get<ToolStripItem>(f, "btnFundamental").Available, "AA.fund ships with Dow 30");
            ChartForm c = NewChart(f);
            Harness.Click(f, "btnFundamental");
            CollectionAssert.AreEqual(new[] { "Dividend", "EPS" }, FundamentalsForm.Instance.Rows.Select(r => r[0]));
            DoubleClickFirst(FundamentalsForm.Instance);
            ChartSeries dividend = ChartOf(c).Series.Single();
            // The dividend series must be NaN at bar 0, 0.10 at bar 2 and 0.12 at the last bar,
            // bar 119.
            Assert.IsNaN(dividend.Values[0]);
            Assert.AreEqual(0.10, dividend.Values[2]);
            Assert.AreEqual(0.12, dividend.Values[119]);
            bool shown = c.Renderer.FundamentalsVisible;
            // The series must count as visible only while fundamentals are shown, and the
            // visibility button must flip that.
            Assert.AreEqual(shown, ChartOf(c).VisibleSeries.Contains(dividend));
            Harness.Click(f, "btnFundamentalsVisible");
            Assert.AreEqual(!shown, ChartOf(c).VisibleSeries.Contains(dividend));
        }

        // File > Print is not run here: with no printer installed, Mono's preview reopens its error box when the harness closes it.
        [Test]
        public void CopyPutsTheChartOnTheClipboard()
        {
            MainForm f = Harness.Start();
            NewChart(f);
            // The clipboard is cleared first, so any image found afterwards must come from the
            // Copy menu item.
            Clipboard.Clear();
            Harness.Click(f, "mniCopy");
            Assert.IsTrue(Clipboard.ContainsImage());
        }

        [Test]
        public void DataWindowShowsTheBarUnderTheMouse()
        {
            MainForm f = Harness.Start();
            ChartForm c = NewChart(f);
            Harness.Click(f, "btnDataWindow");
            // Opening the data window must make the main form its owner.
            Assert.AreSame(f, DataWindowForm.Instance.Owner);
            Chart chart = ChartOf(c);
            // The point 70 pixels left of the chart's right edge must map to a bar past 100, near
            // the end of the 120 bars.
            int bar = chart.BarAt(chart.Width - 70);
            Assert.Greater(bar, 100);
            Mouse(chart, "OnMouseMove", chart.Width - 70, 50);
            // Moving the mouse there must fill rows whose second column holds that bar's close to
            // two decimals and its short date.
            CollectionAssert.Contains(DataWindowForm.Instance.Rows.Select(r => r[1]), c.Bars.Close[bar].ToString("0.00"));
            CollectionAssert.Contains(DataWindowForm.Instance.Rows.Select(r => r[1]), c.Bars.Date[bar].ToShortDateString());
            Harness.Click(f, "btnDataWindow");
            // A second click must close the data window and clear its single-instance property.
            Assert.IsNull(DataWindowForm.Instance);
        }

        [Test]
        public void WorkspaceBringsTheChartBack()
        {
            MainForm f = Harness.Start();
            ChartForm c = NewChart(f);
            SelectNode(f, "Dow 30", "GE");
            Pick(f, "scale", 1);
            Harness.Click(f, "btnBarChart");
            Harness.Get<CheckBox>(c, "_link").Checked = true;
            var items = new System.Collections.Generic.List<string>();
            c.SaveWorkspaceItems(items);
            Assert.AreEqual("False", items[9]);
            // The file is saved under the data folder of this test's fresh start. SaveWorkspace
            // must return true, and loading the file must open a new window that restores the GE
            // symbol, the weekly scale, the bar style and the link.
            string file = Path.Combine(MainModule.Instance.DataPath, "Workspaces", "t.ws");
            Assert.IsTrue((bool)Harness.Call(f, "SaveWorkspace", file));
            Harness.Call(f, "LoadWorkspace", file);
            ChartForm r = f.ActiveChartWindow;
            Assert.AreNotSame(c, r);
            Assert.AreEqual("GE (Weekly)", r.Text);
            Assert.AreEqual(BarScale.Weekly, r.Bars.Scale.Scale);
            Assert.IsInstanceOf<BarChartStyle>(r.ChartStyle);
            Assert.IsTrue(r.LinkedToSymbol);
        }
    }
}
