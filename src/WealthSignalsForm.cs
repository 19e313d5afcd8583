using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WealthLab;

namespace WealthLabPro
{
    public class WealthSignalsForm : ListForm
    {
        public WealthSignalsForm()
            : base("WealthSignalsForm", "WealthSignalsForm", "Item")
        {
            Name = "WealthSignalsForm";
            Instance = this;
        }

        public static WealthSignalsForm Instance { get; private set; }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Instance = null;
            base.OnFormClosed(e);
        }
        public void PopulateTradeTypes() { }
    }
}
