using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WealthLab;

namespace WealthLabPro
{
    public class OrdersAlertsForm : ListForm, IWorkspace
    {
        public OrdersAlertsForm()
            : base("OrdersAlertsForm", "OrdersAlertsForm", "Item")
        {
            Name = "OrdersAlertsForm";
            Instance = this;
        }

        public static OrdersAlertsForm Instance { get; private set; }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Instance = null;
            base.OnFormClosed(e);
        }
        public int SaveWorkspaceItems(List<string> items) { return 1; }
        public void LoadWorkspaceItems(List<string> items, int version) { }
    }
}
