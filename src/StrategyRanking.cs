using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WealthLab;

namespace WealthLabPro
{
    public class StrategyRanking : ListForm, IWorkspace
    {
        public StrategyRanking()
            : base("StrategyRanking", "Strategy Ranking", "Strategy")
        {
            Name = "StrategyRanking";

        }

        public int BarInterval { get; set; }
        public BarScale BarScale { get; set; }
        public BarDataScale BarDataScale { get; set; }
        public void Activate(bool activating) { }
        public DataSource DataSet { get { return null; } }
        public string Symbol { get { return ""; } }
        public DataRange DataRange { get; set; }
        public PositionSize PositionSize { get; set; }
        public bool MultiSymbolMode { get { return false; } }
        public void ExecuteRankings() { }
        public void UpdateDataSource(DataSource ds, string symbol) { }
        public bool IsBusy { get { return false; } }
        public int SaveWorkspaceItems(List<string> items) { return 1; }
        public void LoadWorkspaceItems(List<string> items, int version) { }
    }
}
