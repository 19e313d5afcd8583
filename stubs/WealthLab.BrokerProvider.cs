// Stand-in for the broker (WealthLab.BrokerProvider): a paper broker in memory. Accounts, routes, order
// types and TIFs come from Accounts.txt beside the program; orders fill at the last close of the local bars
// when their limit or stop price allows it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace WealthLab
{
    public class BrokerProvider
    {
        private readonly DataSourceManager _data;
        private readonly Dictionary<string, string[]> _orderTypes = new Dictionary<string, string[]>();
        private readonly Dictionary<string, string[]> _tifs = new Dictionary<string, string[]>();

        public BrokerProvider(DataSourceManager data)
        {
            _data = data;
            Accounts = new List<Account>();
            Routes = new List<string>();
            foreach (string line in File.ReadAllLines(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Accounts.txt")))
            {
                string[] f = line.Split(';');
                switch (f[0])
                {
                    case "Account":
                        Account account = new Account { AccountNumber = f[1], Cash = double.Parse(f[2], CultureInfo.InvariantCulture) };
                        foreach (string types in f.Skip(3))
                            account.TradeTypes[types.Split('=')[0]] = List(types.Split('=')[1]);
                        Accounts.Add(account);
                        break;
                    case "Route":
                        Routes.Add(f[1]);
                        _orderTypes[f[1]] = List(f[2]);
                        break;
                    case "TIF":
                        _tifs[f[1] + ";" + f[2]] = List(f[3]);
                        break;
                }
            }
        }

        private static string[] List(string items)
        {
            return items.Split(',').Select(s => s.Trim()).Where(s => s != "").ToArray();
        }

        public IList<Account> Accounts { get; private set; }
        public IList<string> Routes { get; private set; }

        /// <summary>The paper market keeps the local time.</summary>
        public DateTime ConvertToMarketTimeZone(string symbol, DateTime time)
        {
            return time;
        }

        public IList<string> TifsAllowed(string account, string route, string orderType)
        {
            string[] tifs;
            return _tifs.TryGetValue(route + ";" + orderType, out tifs) ? tifs : new string[0];
        }

        private string[] OrderTypes(string route)
        {
            string[] types;
            return _orderTypes.TryGetValue(route, out types) ? types : new string[0];
        }

        public bool AllowOrderTypeForRoute(string route, OrderType orderType)
        {
            return OrderTypes(route).Contains(orderType.ToString());
        }

        /// <summary>The route's order types other than Market, Limit and Stop.</summary>
        public IList<string> ExtendedOrderTypesAllowed(string account, string route, string action)
        {
            return OrderTypes(route).Except(Enum.GetNames(typeof(OrderType))).ToList();
        }

        /// <summary>Orders carry whole shares: no order type takes a fractional quantity.</summary>
        public bool AllowDecimalsForExtendedOrderType(string orderType)
        {
            return false;
        }

        public Quote GetQuote(string symbol)
        {
            return LegacyQuote.FromLocalData(_data, symbol);
        }

        /// <summary>
        /// Fills the order at the last close once a limit or stop price allows it: the shares join the account's
        /// position, the cash pays for them. Returns the fill price, or NaN while the order cannot fill yet.
        /// </summary>
        public double PlaceOrder(Alert alert)
        {
            Account account = Accounts.First(a => a.AccountNumber == alert.Account);
            double price = GetQuote(alert.Symbol).Price;
            bool buying = alert.AlertType == TradeType.Buy || alert.AlertType == TradeType.Cover;
            if ((alert.OrderType == OrderType.Limit && (buying ? price > alert.Price : price < alert.Price))
                || (alert.OrderType == OrderType.Stop && (buying ? price < alert.Price : price > alert.Price)))
                return double.NaN;
            int shares = buying ? alert.Shares : -alert.Shares;
            int held;
            account.Positions.TryGetValue(alert.Symbol, out held);
            account.Positions[alert.Symbol] = held + shares;
            if (held + shares == 0)
                account.Positions.Remove(alert.Symbol);
            account.Cash -= shares * price;
            return price;
        }
    }
}
