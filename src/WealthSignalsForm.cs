using System;
using System.Linq;
using System.Windows.Forms;
using WealthLab;

namespace WealthLabPro
{
    /// <summary>The trade types the current account may use for each action.</summary>
    public class WealthSignalsForm : ListForm
    {
        public WealthSignalsForm()
            : base("WealthSignalsForm", "WealthSignals", "Action", "Trade Types")
        {
            Instance = this;
            PopulateTradeTypes();
        }

        public static WealthSignalsForm Instance { get; private set; }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Instance = null;
            base.OnFormClosed(e);
        }

        public void PopulateTradeTypes()
        {
            string number = MainModule.Instance.DefaultAccountNumber;
            Account account = MainModule.Instance.BrokerProvider.Accounts.FirstOrDefault(a => a.AccountNumber == number);
            // Without a matching default account, the title has no number and the list is left
            // empty.
            Text = "WealthSignals" + (account == null ? "" : " - " + number);
            // Each row is an action and its types joined: Cash and Margin give "Cash, Margin".
            SetRows(account == null ? new string[0][] : account.TradeTypes.Select(t => new[] { t.Key, string.Join(", ", t.Value) }));
        }
    }
}
