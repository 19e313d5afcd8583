using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using WealthLab;
using WealthLab.ChartControl;

namespace WealthLabPro
{
    /// <summary>The strategy part of the chart window: its tabs, its runs and their results.</summary>
    public partial class ChartForm
    {
        private Strategy _strategy;
        private WealthScript _script;
        private bool _scriptChanged;
        private bool _sliderRun;
        private bool _showResults;
        private TextBox _editor;
        private readonly ComboBox[] _ruleCross = new ComboBox[2], _ruleIndicator = new ComboBox[2];
        private readonly NumericUpDown[] _rulePeriod = new NumericUpDown[2];
        private CheckedListBox _combination;
        private ReportView _performance;
        private List<ChartSeries> _plots = new List<ChartSeries>();
        private List<ChartMarker> _markers = new List<ChartMarker>();

        internal double? NetProfit { get; private set; }

        public Strategy Strategy
        {
            get { return _strategy; }
            set
            {
                _strategy = value;
                Text = value.Name != "" ? value.Name : "New Strategy";
                if (value.StrategyType == StrategyType.Rule)
                    AddPage("Rules", BuildRules(value.Code));
                else if (value.StrategyType == StrategyType.ChartScript)
                {
                    _combination = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
                    string[] names = value.Code.Split('\n').Select(l => l.Trim()).ToArray();
                    foreach (Strategy s in MainModule.Instance.Strategies.Strategies.Where(s => s.StrategyType != StrategyType.ChartScript))
                        _combination.Items.Add(s.Name, names.Contains(s.Name));
                    _combination.ItemCheck += delegate { _scriptChanged = true; };
                    AddPage("Combination Strategy", _combination);
                }
                else
                {
                    _editor = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, AcceptsTab = true, Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 10) };
                    _editor.Text = value.Code.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
                    _editor.TextChanged += delegate { _scriptChanged = true; };
                    AddPage("Editor", _editor);
                }
                Label runs = new Label { Dock = DockStyle.Top, Height = 24 };
                _performance = new ReportView("Figure", "Value");
                AddPage("Performance", _performance, runs);
                _performance.Show();
                Optimization = new Optimization(() => _script, () => MultiSymbolMode && DataSource != null ? DataSource.Symbols.Count : 1, runs);
                BuildScript();
                MainModule.Instance.Strategies.LoadStrategyParameters(value, _script);
                RefreshOptimizerViews();
            }
        }

        public WealthScript WealthScript { get { return _script; } }
        public bool ParametersNeedSave { get; set; }
        public Optimization Optimization { get; private set; }
        public bool HasEditor { get { return _editor != null; } }
        public string EditorCode { get { return HasEditor ? _editor.Text : ""; } }
        public bool SliderValueChanging { set { _sliderRun = value; } }

        public IPerformanceVisualizer SelectedVisualizer
        {
            get { return CurrentTabName == "Performance" ? _performance : null; }
        }

        private void AddPage(string name, params Control[] controls)
        {
            TabPage page = new TabPage(name) { Name = name };
            page.Controls.AddRange(controls);
            Tabs.TabPages.Add(page);
        }

        private Control BuildRules(string code)
        {
            Panel panel = new Panel { Dock = DockStyle.Fill };
            string[] kinds = { "Entry", "Exit" };
            for (int i = 0; i < 2; i++)
            {
                string[] rule = code.Split('\n').Select(l => l.Trim().Split('|')).FirstOrDefault(r => r.Length == 4 && r[0] == kinds[i])
                    ?? new[] { kinds[i], i == 0 ? "above" : "below", RulesScript.Indicators[0], "20" };
                int y = 15 + 35 * i;
                _ruleCross[i] = RuleChoice(new[] { "above", "below" }, rule[1], new Rectangle(190, y, 70, 21));
                _ruleIndicator[i] = RuleChoice(RulesScript.Indicators, rule[2], new Rectangle(265, y, 150, 21));
                _rulePeriod[i] = new NumericUpDown { Minimum = 2, Maximum = 100, Value = int.Parse(rule[3]), Bounds = new Rectangle(420, y, 60, 21) };
                _rulePeriod[i].ValueChanged += delegate { _scriptChanged = true; };
                panel.Controls.AddRange(new Control[] { new Label { Text = (i == 0 ? "Buy" : "Sell") + " when the close crosses", Bounds = new Rectangle(10, y + 3, 175, 20) },
                    _ruleCross[i], _ruleIndicator[i], _rulePeriod[i], new Label { Text = "bars", Bounds = new Rectangle(485, y + 3, 40, 20) } });
            }
            return panel;
        }

        private ComboBox RuleChoice(string[] items, string value, Rectangle bounds)
        {
            ComboBox box = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Bounds = bounds };
            box.Items.AddRange(items);
            box.SelectedItem = value;
            box.SelectedIndexChanged += delegate { _scriptChanged = true; };
            return box;
        }

        private string CurrentCode()
        {
            if (HasEditor)
                return _editor.Text;
            if (_combination != null)
                return string.Join("\n", _combination.CheckedItems.Cast<object>());
            return string.Join("\n", Enumerable.Range(0, 2).Select(i => (i == 0 ? "Entry|" : "Exit|") + _ruleCross[i].Text + "|" + _ruleIndicator[i].Text + "|" + _rulePeriod[i].Value));
        }

        private void BuildScript()
        {
            _strategy.Code = CurrentCode();
            _script = MainModule.Instance.Executor.Compile(_strategy);
            _scriptChanged = false;
        }

        private bool PrepareScript()
        {
            _showResults = _scriptChanged && !_sliderRun;
            if (_script == null || _scriptChanged)
            {
                BuildScript();
                MainForm main = MdiParent as MainForm;
                if (main != null)
                    main.BuildParameterSliders();
            }
            if (_script != null && MdiParent is MainForm)
                _script.DebugHandler = ((MainForm)MdiParent).PrintDebug;
            return _script != null;
        }

        partial void OnBarsLoaded()
        {
            if (_strategy == null || Bars == null || !PrepareScript())
                return;
            bool busy = Busy;
            Busy = true;
            MainModule.Instance.Executor.Execute(_script, Bars, PositionSize);
            Busy = busy;
            ClearStrategyDrawings();
            _plots = _script.Plots.ToList();
            foreach (Position p in _script.Positions)
            {
                _markers.Add(new ChartMarker { Bar = p.EntryBar, Price = p.EntryPrice, Entry = true, Text = "Buy" });
                if (!p.Active)
                    _markers.Add(new ChartMarker { Bar = p.ExitBar, Price = p.ExitPrice, Text = "Sell" });
            }
            Chart.Series.AddRange(_plots);
            Chart.Markers.AddRange(_markers);
            ShowResults(_script.Positions, "Chart");
        }

        partial void OnDataSetRun()
        {
            if (_strategy == null || DataSource == null || !PrepareScript())
                return;
            bool busy = Busy;
            Busy = true;
            List<Position> positions = MainModule.Instance.Executor.Execute(_script, DataSource, BarDataScale, DataRange, PositionSize);
            Busy = busy;
            ClearStrategyDrawings();
            ShowResults(positions, "Performance");
        }

        private void ClearStrategyDrawings()
        {
            Chart.Series.RemoveAll(_plots.Contains);
            Chart.Markers.RemoveAll(_markers.Contains);
            _plots.Clear();
            _markers.Clear();
        }

        // The first run after an edit, unless a slider's, moves to the results.
        private void ShowResults(List<Position> positions, string resultTab)
        {
            NetProfit = positions.Sum(p => p.Profit);
            int n = positions.Count, winners = positions.Count(p => p.Profit > 0);
            _performance.ShowRows(new[]
            {
                new[] { "Net Profit", NetProfit.Value.ToString("N2") },
                new[] { "Trades", n.ToString() },
                new[] { "Winning Trades", winners.ToString() },
                new[] { "Losing Trades", (n - winners).ToString() },
                new[] { "Win Rate", (100.0 * winners / Math.Max(1, n)).ToString("F1") + "%" },
                new[] { "Average Profit", (NetProfit.Value / Math.Max(1, n)).ToString("N2") },
                new[] { "Open Positions", positions.Count(p => p.Active).ToString() }
            });
            if (_showResults)
                Tabs.SelectedTab = Tabs.TabPages[resultTab];
            _sliderRun = false;
            RefreshOptimizerViews();
            if (StrategyCenterForm.Instance != null)
                StrategyCenterForm.Instance.RefreshList();
            MainForm main = MdiParent as MainForm;
            if (main != null)
                main.ExecuteCompleted();
        }

        public void RefreshOptimizerViews()
        {
            if (Optimization != null)
                Optimization.UpdateRunsRequired();
        }

        public void PositionSizeChanged(string symbol)
        {
            if (_strategy != null)
                GoButtonPressed(symbol, MultiSymbolMode);
        }

        /// <summary>Declares each indicator plotted on the chart at the start of Execute.</summary>
        public void PushDragDropIndicatorsCode()
        {
            if (!HasEditor)
                return;
            string code = string.Concat(Chart.Series.Where(s => !_plots.Contains(s)).Select(s => Environment.NewLine + "        "
                + (Regex.IsMatch(s.Name, @"\d") ? "double[] " + Regex.Replace(s.Name, @"\W", "").ToLower() + " = MovingAverage(Bars.Close, "
                + Regex.Match(s.Name, @"\d+").Value + "); // " : "// ") + s.Name));
            int at = _editor.Text.IndexOf('{', Math.Max(0, _editor.Text.IndexOf("Execute()"))) + 1;
            if (code == "" || at == 0)
                return;
            _editor.Text = _editor.Text.Insert(at, code);
            Tabs.SelectedTab = Tabs.TabPages["Editor"];
        }

        public bool SaveStrategy()
        {
            if (_strategy == null)
                return false;
            if (_strategy.FileName == "")
                return SaveAs();
            _strategy.Code = CurrentCode();
            _strategy.DataScale = BarDataScale;
            _strategy.PositionSize = PositionSize;
            _strategy.DataRange = DataRange;
            _strategy.DataSetName = DataSource != null ? DataSource.Name : "";
            _strategy.Symbol = Symbol ?? "";
            _strategy.Save();
            List<Strategy> library = MainModule.Instance.Strategies.Strategies;
            library.RemoveAll(s => s.FileName == _strategy.FileName && s != _strategy);
            if (!library.Contains(_strategy))
                library.Add(_strategy);
            Text = _strategy.Name;
            return true;
        }

        public void SaveStrategyAs()
        {
            SaveAs();
        }

        private bool SaveAs()
        {
            if (_strategy == null)
                return false;
            StrategyManager library = MainModule.Instance.Strategies;
            int n = 1;
            while (library.Find("Strategy " + n) != null)
                n++;
            string[] answer = Prompt("Save Strategy As", new[] { "Name:" }, new[] { "Strategy " + n });
            if (answer == null)
                return false;
            string name = answer[0].Trim();
            try
            {
                FileNameValidator.ValidateFileName(name);
            }
            catch (ArgumentException exc)
            {
                MessageBox.Show(exc.Message, "Save Strategy As");
                return false;
            }
            if (_strategy.FileName != "")
                _strategy = _strategy.Clone();
            _strategy.Name = name;
            _strategy.ID = name;
            _strategy.FileName = Path.Combine(library.Folder, name + ".txt");
            return SaveStrategy();
        }

        private static string[] Prompt(string title, string[] labels, string[] values)
        {
            using (Form dlg = new Form { Text = title, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent })
            {
                dlg.ClientSize = new Size(340, 50 + 30 * labels.Length);
                TextBox[] boxes = new TextBox[labels.Length];
                for (int i = 0; i < labels.Length; i++)
                {
                    boxes[i] = new TextBox { Text = values[i], Bounds = new Rectangle(100, 10 + 30 * i, 230, 20) };
                    dlg.Controls.Add(new Label { Text = labels[i], Bounds = new Rectangle(10, 13 + 30 * i, 90, 20) });
                    dlg.Controls.Add(boxes[i]);
                }
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(170, 15 + 30 * labels.Length, 75, 25) };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(255, 15 + 30 * labels.Length, 75, 25) };
                dlg.Controls.AddRange(new Control[] { ok, cancel });
                dlg.AcceptButton = ok;
                dlg.CancelButton = cancel;
                return dlg.ShowDialog() == DialogResult.OK ? boxes.Select(b => b.Text).ToArray() : null;
            }
        }

        public void EditUndo()
        {
            if (HasEditor)
                _editor.Undo();
        }

        public void EditCut()
        {
            if (HasEditor)
                _editor.Cut();
        }

        public void EditCopy()
        {
            if (CurrentTabName == "Editor")
                _editor.Copy();
            else if (CurrentTabName == "Performance")
                _performance.CopyToClipboard();
            else if (CurrentTabName == "Chart")
                CopyChart();
        }

        public void EditPaste()
        {
            if (HasEditor)
                _editor.Paste();
        }

        public void SelectAll()
        {
            if (HasEditor)
                _editor.SelectAll();
        }

        public void EditDelete()
        {
            if (HasEditor)
                _editor.SelectedText = "";
        }

        public void EditFind()
        {
            string[] answer = HasEditor ? Prompt("Find", new[] { "Find:" }, new[] { _editor.SelectedText }) : null;
            if (answer == null || answer[0] == "")
                return;
            int at = _editor.Text.IndexOf(answer[0], _editor.SelectionStart + _editor.SelectionLength, StringComparison.Ordinal);
            if (at < 0)
                at = _editor.Text.IndexOf(answer[0], StringComparison.Ordinal);
            if (at < 0)
            {
                MessageBox.Show("\"" + answer[0] + "\" was not found.", "Find");
                return;
            }
            _editor.Select(at, answer[0].Length);
            _editor.ScrollToCaret();
        }

        public void EditFindReplace()
        {
            string[] answer = HasEditor ? Prompt("Find and Replace", new[] { "Find:", "Replace with:" }, new[] { _editor.SelectedText, "" }) : null;
            if (answer == null || answer[0] == "")
                return;
            string text = _editor.Text;
            _editor.Text = text.Replace(answer[0], answer[1]);
            MessageBox.Show((text.Length - text.Replace(answer[0], "").Length) / answer[0].Length + " occurrence(s) replaced.", "Find and Replace");
        }

        public void Print()
        {
            if (CurrentTabName == "Editor")
                using (ReportView code = new ReportView(Text))
                {
                    code.ShowRows(_editor.Lines.Select(l => new[] { l }));
                    code.Print();
                }
            else if (CurrentTabName == "Performance")
                _performance.Print();
            else
                PrintChart();
        }
    }

    /// <summary>Rows of figures inside a tab, with the list window's copy and print.</summary>
    internal class ReportView : ListForm, IPerformanceVisualizer
    {
        public ReportView(params string[] columns)
            : base("ReportView", "Performance", columns)
        {
            TopLevel = false;
            FormBorderStyle = FormBorderStyle.None;
            Dock = DockStyle.Fill;
            List.Columns[0].Width = 200;
        }

        public bool SupportClipboardCopy { get { return true; } }
        public bool SupportsPrint { get { return true; } }

        public void ShowRows(IEnumerable<string[]> rows)
        {
            SetRows(rows);
        }
    }
}
