using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WealthLab;

namespace WealthLabPro
{
    public class DataWindowForm : ListForm, IWorkspace
    {
        public DataWindowForm()
            : base("DataWindowForm", "Data Window", "Item", "Value")
        {
            Name = "DataWindowForm";
            Instance = this;
        }

        public static DataWindowForm Instance { get; private set; }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Instance = null;
            base.OnFormClosed(e);
        }
        public int SaveWorkspaceItems(List<string> items) { return 1; }
        public void LoadWorkspaceItems(List<string> items, int version) { }
    }
}
