using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WealthLab;

namespace WealthLabPro
{
    public class DataManagerForm : ListForm, IWorkspace
    {
        public DataManagerForm()
            : base("DataManagerForm", "DataManagerForm", "Item")
        {
            Name = "DataManagerForm";
            Instance = this;
        }

        public static DataManagerForm Instance { get; private set; }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Instance = null;
            base.OnFormClosed(e);
        }
        public int SaveWorkspaceItems(List<string> items) { return 1; }
        public void LoadWorkspaceItems(List<string> items, int version) { }
    }
}
