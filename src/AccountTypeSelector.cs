using System;
using System.Windows.Forms;

namespace WealthLabPro
{
    public class AccountTypeSelector : UserControl
    {
        public bool IgnoreCalls { get; set; }
        public void InitAccountTradeType(string account, string action) { }
    }
}
