// Stand-in for the broker (WealthLab.BrokerProvider): a paper broker in memory.
using System;
using System.Collections.Generic;

namespace WealthLab
{
    public class BrokerProvider
    {
        public BrokerProvider(DataSourceManager data)
        {
            Accounts = new List<Account>();
            Routes = new List<string>();
        }

        public IList<Account> Accounts { get; private set; }
        public IList<string> Routes { get; private set; }
        public DateTime ConvertToMarketTimeZone(string symbol, DateTime time) { return time; }
        public IList<string> TifsAllowed(string account, string route, string orderType) { return new List<string>(); }
        public bool AllowOrderTypeForRoute(string route, OrderType orderType) { return true; }
        public IList<string> ExtendedOrderTypesAllowed(string account, string route, string action) { return new List<string>(); }
        public bool AllowDecimalsForExtendedOrderType(string orderType) { return true; }
        public Quote GetQuote(string symbol) { return null; }
    }
}
