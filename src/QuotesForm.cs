using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WealthLab;

namespace WealthLabPro
{
    public class QuotesForm : ListForm, IWorkspace
    {
        public QuotesForm()
            : base("QuotesForm", "Quotes", "Symbol", "Last")
        {
            Name = "QuotesForm";

        }

        public AutoTradingMode AutoTradingMode { get; set; }
        public void ShowAutoTradingState(AutoTradingMode mode) { }
        public void Connect(bool reconnect) { }
        public int SaveWorkspaceItems(List<string> items) { return 1; }
        public void LoadWorkspaceItems(List<string> items, int version) { }
    }
}
