using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WealthLab;

namespace WealthLabPro
{
    /// <summary>The one list of the open strategy windows of every main window, with their data and last result.</summary>
    public class StrategyCenterForm : ListForm, IWorkspace
    {
        public StrategyCenterForm()
            : base("StrategyCenterForm", "Strategy Center", "Strategy", "Data", "Scale", "Net Profit")
        {
            Name = "StrategyCenterForm";
            Instance = this;
        }

        public static StrategyCenterForm Instance { get; set; }

        public void ShowAutoTradingState(AutoTradingMode mode)
        {
            Text = "Strategy Center - " + mode + " Trading";
        }

        internal void RefreshList()
        {
            SetRows(MainModule.MainForms.SelectMany(m => m.MdiChildren.OfType<ChartForm>().Where(c => c.Strategy != null).Select(c => new[]
            {
                c.Strategy.Name != "" ? c.Strategy.Name : "New Strategy",
                c.Symbol != "" ? c.Symbol : c.DataSource != null ? c.DataSource.Name : "",
                c.BarDataScale != null ? c.BarDataScale.ToString() : "",
                c.NetProfit.HasValue ? c.NetProfit.Value.ToString("N2") : ""
            })));
        }

        protected override void OnLoad(EventArgs e)
        {
            MdiParent.MdiChildActivate += delegate
            {
                if (!IsDisposed)
                    RefreshList();
            };
            base.OnLoad(e);
        }

        public int SaveWorkspaceItems(List<string> items) { return 1; }
        public void LoadWorkspaceItems(List<string> items, int version) { }
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Instance = null;
            base.OnFormClosed(e);
        }
    }
}
