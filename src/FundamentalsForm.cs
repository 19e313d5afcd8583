using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WealthLab;

namespace WealthLabPro
{
    public class FundamentalsForm : ListForm
    {
        public FundamentalsForm()
            : base("FundamentalsForm", "FundamentalsForm", "Item")
        {
            Name = "FundamentalsForm";
            Instance = this;
        }

        public static FundamentalsForm Instance { get; private set; }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Instance = null;
            base.OnFormClosed(e);
        }
    }
}
