using System;
using System.Collections.Generic;
using System.Linq;
using WealthLabPro;

namespace WealthLab
{
    public enum TradeType { Buy, Sell, Short, Cover }

    public enum OrderType { Market, Limit, Stop }

    public class Account
    {
        public string AccountNumber { get; set; }
        public double Cash { get; set; }

        /// <summary>The account trade types ("Cash", "Margin", ...) offered for each action.</summary>
        public Dictionary<string, string[]> TradeTypes { get; } = new Dictionary<string, string[]>();

        /// <summary>Shares held per symbol; short positions are negative.</summary>
        public Dictionary<string, int> Positions { get; } = new Dictionary<string, int>();
    }

    public class Alert
    {
        public string Account { get; set; }
        public DateTime AlertDate { get; set; }
        public TradeType AlertType { get; set; }
        public string ExtendedOrderType { get; set; }
        public OrderType OrderType { get; set; }
        public double Price { get; set; }
        public int Shares { get; set; }
        public string Symbol { get; set; }
        public string Route { get; set; }
        public string TIF { get; set; }
        public string AccountTradeType { get; set; }
        public string Status { get; set; }
    }

    public class Quote
    {
        public string Symbol { get; set; }
        public double Price { get; set; }
        public double Bid { get; set; }
        public double Ask { get; set; }
        public DateTime TimeStamp { get; set; }
    }

    /// <summary>The order book: staged orders wait, placed ones go to the broker.</summary>
    public class TradeManager
    {
        /// <summary>
        /// Only these two statuses count as active. Otherwise Place sets free text such as "Filled
        /// at 12.50" or "Rejected: ...".
        /// </summary>
        private const string Staged = "Staged";
        private const string Working = "Working";

        public List<Alert> Alerts { get; } = new List<Alert>();

        public int OrderCount
        {
            get { return Alerts.Count; }
        }

        public int ActiveOrderCount
        {
            get { return Alerts.Count(a => a.Status == Staged || a.Status == Working); }
        }

        public void AddAlert(Alert alert, bool place, bool autoTrade)
        {
            // The alert joins the book as staged before placing, so it stays listed, with its
            // outcome, when placing fails.
            alert.Status = Staged;
            Alerts.Add(alert);
            if (place)
                alert.Status = Place(alert);
            // Windows refresh after the status is final. Forms that are not open are skipped.
            foreach (MainForm form in MainModule.MainForms)
                form.OrdersUpdated();
            if (OrdersAlertsForm.Instance != null)
                OrdersAlertsForm.Instance.RefreshList();
            if (AccountsPositionsForm.Instance != null)
                AccountsPositionsForm.Instance.RefreshList();
        }

        private static string Place(Alert alert)
        {
            // Without sign-in, the broker is never called.
            if (!MainModule.Instance.IsAuthenticated)
                return "Rejected: not signed in";
            try
            {
                double price = MainModule.Instance.BrokerProvider.PlaceOrder(alert);
                // NaN means the order was accepted but not filled. Otherwise the fill price shows
                // in the current culture: 1234.5 gives "Filled at 1,234.50" under en-US.
                return double.IsNaN(price) ? Working : "Filled at " + price.ToString("N2");
            }
            catch (Exception exc)
            {
                // Broker errors become a rejected status instead of reaching the caller.
                return "Rejected: " + exc.Message;
            }
        }
    }
}
