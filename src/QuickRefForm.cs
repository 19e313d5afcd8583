using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WealthLab;

namespace WealthLabPro
{
    public class QuickRefForm : ListForm
    {
        public QuickRefForm()
            : base("QuickRefForm", "QuickRefForm", "Item")
        {
            Name = "QuickRefForm";
            Instance = this;
        }

        public static QuickRefForm Instance { get; private set; }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Instance = null;
            base.OnFormClosed(e);
        }
    }
}
