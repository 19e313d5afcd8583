using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WealthLab;

namespace WealthLabPro
{
    public class SymbolManagerForm : ListForm
    {
        public SymbolManagerForm()
            : base("SymbolManagerForm", "SymbolManagerForm", "Item")
        {
            Name = "SymbolManagerForm";
            Instance = this;
        }

        public static SymbolManagerForm Instance { get; private set; }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Instance = null;
            base.OnFormClosed(e);
        }
    }
}
