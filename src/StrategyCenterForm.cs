using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WealthLab;

namespace WealthLabPro
{
    public class StrategyCenterForm : ListForm, IWorkspace
    {
        public StrategyCenterForm()
            : base("StrategyCenterForm", "Strategy Center", "Strategy")
        {
            Name = "StrategyCenterForm";
            Instance = this;
        }

        public static StrategyCenterForm Instance { get; set; }
        public void ShowAutoTradingState(AutoTradingMode mode) { }
        public int SaveWorkspaceItems(List<string> items) { return 1; }
        public void LoadWorkspaceItems(List<string> items, int version) { }
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Instance = null;
            base.OnFormClosed(e);
        }
    }
}
