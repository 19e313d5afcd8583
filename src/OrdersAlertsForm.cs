using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WealthLab;

namespace WealthLabPro
{
    /// <summary>The orders of the order book with their state.</summary>
    public class OrdersAlertsForm : ListForm, IWorkspace
    {
        public OrdersAlertsForm()
            : base("OrdersAlertsForm", "Orders & Alerts", "Date", "Account", "Action", "Shares", "Symbol", "Order", "Price", "Route", "TIF", "Status")
        {
            Width = 1020;
            Instance = this;
            RefreshList();
        }

        public static OrdersAlertsForm Instance { get; private set; }

        public void RefreshList()
        {
            SetRows(MainModule.Instance.TradeManager.Alerts.Select(a => new[] { a.AlertDate.ToString("g"), a.Account,
                a.AlertType.ToString(), a.Shares.ToString(), a.Symbol, a.ExtendedOrderType != "" ? a.ExtendedOrderType : a.OrderType.ToString(),
                a.OrderType == OrderType.Market ? "" : a.Price.ToString("N2"), a.Route, a.TIF, a.Status }));
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Instance = null;
            base.OnFormClosed(e);
        }

        public int SaveWorkspaceItems(List<string> items) { return 1; }
        public void LoadWorkspaceItems(List<string> items, int version) { }
    }
}
