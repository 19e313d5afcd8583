using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WealthLab;

namespace WealthLabPro
{
    /// <summary>The checked strategies run on the chosen data, scale, range and size, ranked by net profit.</summary>
    public class StrategyRanking : ListForm, IWorkspace
    {
        private readonly CheckedListBox _strategies = new CheckedListBox { Dock = DockStyle.Left, Width = 180, CheckOnClick = true };
        private bool _activating;
        private BarDataScale _scale = new BarDataScale(BarScale.Daily, 0);
        private DataRange _range = MainModule.Instance.DataRange;
        private PositionSize _size = MainModule.Instance.Executor.PosSize;

        public StrategyRanking()
            : base("StrategyRanking", "Strategy Ranking", "Rank", "Strategy", "Net Profit", "Trades", "Winning Trades")
        {
            Symbol = "";
            Controls.Add(_strategies);
        }

        public int BarInterval { set { BarDataScale = new BarDataScale(_scale.Scale, value); } }
        public BarScale BarScale { set { BarDataScale = new BarDataScale(value, _scale.BarInterval); } }
        public DataSource DataSet { get; private set; }
        public string Symbol { get; private set; }
        public bool MultiSymbolMode { get { return Symbol == ""; } }
        public bool IsBusy { get; private set; }

        // While the main window copies these to its data panel (between Activate(true) and
        // Activate(false)), the changes its controls echo back are ignored.
        public BarDataScale BarDataScale
        {
            get { return _scale; }
            set { if (!_activating) _scale = value; }
        }

        public DataRange DataRange
        {
            get { return _range; }
            set { if (!_activating) _range = value; }
        }

        public PositionSize PositionSize
        {
            get { return _size; }
            set { if (!_activating) _size = value; }
        }

        public void Activate(bool activating)
        {
            _activating = activating;
        }

        public void UpdateDataSource(DataSource ds, string symbol)
        {
            if (_activating)
                return;
            DataSet = ds;
            Symbol = symbol ?? "";
        }

        private void FillStrategies()
        {
            List<string> checkedNames = _strategies.CheckedItems.Cast<string>().ToList();
            _strategies.BeginUpdate();
            _strategies.Items.Clear();
            foreach (Strategy s in MainModule.Instance.Strategies.Strategies.OrderBy(s => s.Name))
                _strategies.Items.Add(s.Name, checkedNames.Contains(s.Name));
            _strategies.EndUpdate();
        }

        protected override void OnLoad(EventArgs e)
        {
            MdiParent.MdiChildActivate += delegate
            {
                if (!IsDisposed)
                    FillStrategies();
            };
            base.OnLoad(e);
        }

        public void ExecuteRankings()
        {
            if (DataSet == null || IsBusy)
                return;
            IsBusy = true;
            Cursor = Cursors.WaitCursor;
            List<Tuple<string, List<Position>>> results = new List<Tuple<string, List<Position>>>();
            StrategyExecutor executor = MainModule.Instance.Executor;
            try
            {
                foreach (string name in _strategies.CheckedItems)
                {
                    Strategy s = MainModule.Instance.Strategies.Find(name);
                    WealthScript ws = s == null ? null : executor.Compile(s);
                    if (ws == null)
                        continue;
                    MainModule.Instance.Strategies.LoadStrategyParameters(s, ws);
                    if (MultiSymbolMode)
                        results.Add(Tuple.Create(name, executor.Execute(ws, DataSet, _scale, _range, _size)));
                    else
                    {
                        executor.Execute(ws, DataSet.Provider.RequestData(DataSet, Symbol, _scale, _range), _size);
                        results.Add(Tuple.Create(name, ws.Positions));
                    }
                }
            }
            catch (FileNotFoundException exc)
            {
                MessageBox.Show(exc.Message, Text);
            }
            finally
            {
                IsBusy = false;
                Cursor = Cursors.Default;
            }
            int rank = 0;
            SetRows(results.OrderByDescending(r => r.Item2.Sum(p => p.Profit)).Select(r => new[] { (++rank).ToString(), r.Item1,
                r.Item2.Sum(p => p.Profit).ToString("N2"), r.Item2.Count.ToString(), r.Item2.Count(p => p.Profit > 0).ToString() }));
        }

        /// <summary>Saves the data set and symbol ranked and the checked strategies.</summary>
        public int SaveWorkspaceItems(List<string> items)
        {
            items.Add(DataSet != null ? DataSet.Name : "");
            items.Add(Symbol);
            items.AddRange(_strategies.CheckedItems.Cast<string>());
            return 1;
        }

        public void LoadWorkspaceItems(List<string> items, int version)
        {
            DataSet = MainModule.Instance.DataSources.FindDataSource(items[0]);
            Symbol = items[1];
            foreach (string name in items.Skip(2))
                _strategies.Items.Add(name, true);
            FillStrategies();
        }
    }
}
