using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WealthLab;

namespace WealthLabPro
{
    public class HomeForm : ListForm, IWorkspace
    {
        public HomeForm()
            : base("HomeForm", "HomeForm", "Item")
        {
            Name = "HomeForm";
            Instance = this;
        }

        public static HomeForm Instance { get; private set; }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Instance = null;
            base.OnFormClosed(e);
        }
        public int SaveWorkspaceItems(List<string> items) { return 1; }
        public void LoadWorkspaceItems(List<string> items, int version) { }
    }
}
