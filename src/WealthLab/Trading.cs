using System;
using System.Collections.Generic;

namespace WealthLab
{
    public enum TradeType { Buy, Sell, Short, Cover }

    public enum OrderType { Market, Limit, Stop }

    public class Account
    {
        public string AccountNumber { get; set; }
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
    }

    public class Quote
    {
        public string Symbol { get; set; }
        public double Price { get; set; }
        public double Bid { get; set; }
        public double Ask { get; set; }
        public DateTime TimeStamp { get; set; }
    }

    public class TradeManager
    {
        public int OrderCount { get { return 0; } }
        public int ActiveOrderCount { get { return 0; } }
        public void AddAlert(Alert alert, bool place, bool autoTrade) { }
    }
}
