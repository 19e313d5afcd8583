using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WealthLab;

namespace WealthLabPro
{
    public class IndexManagerForm : ListForm
    {
        public IndexManagerForm()
            : base("IndexManagerForm", "IndexManagerForm", "Item")
        {
            Name = "IndexManagerForm";
            Instance = this;
        }

        public static IndexManagerForm Instance { get; private set; }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Instance = null;
            base.OnFormClosed(e);
        }
    }
}
