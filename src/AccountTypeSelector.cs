using System;
using System.Linq;
using System.Windows.Forms;
using WealthLab;

namespace WealthLabPro
{
    /// <summary>The account trade types ("Cash", "Margin", ...) the broker offers an account for an action; Text is the chosen one.</summary>
    public class AccountTypeSelector : UserControl
    {
        private readonly ComboBox _types = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };

        public AccountTypeSelector()
        {
            Controls.Add(_types);
        }

        public bool IgnoreCalls { get; set; }

        public override string Text
        {
            get { return _types.Text; }
        }

        public void InitAccountTradeType(string account, string action)
        {
            if (IgnoreCalls)
                return;
            _types.Items.Clear();
            Account acct = MainModule.Instance.BrokerProvider.Accounts.FirstOrDefault(a => a.AccountNumber == account);
            string[] types;
            if (acct != null && acct.TradeTypes.TryGetValue(action, out types))
                _types.Items.AddRange(types);
            if (_types.Items.Count > 0)
                _types.SelectedIndex = 0;
        }
    }
}
