using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WealthLab;

namespace WealthLabPro
{
    public class AccountsPositionsForm : ListForm, IWorkspace
    {
        public AccountsPositionsForm()
            : base("AccountsPositionsForm", "AccountsPositionsForm", "Item")
        {
            Name = "AccountsPositionsForm";
            Instance = this;
        }

        public static AccountsPositionsForm Instance { get; private set; }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Instance = null;
            base.OnFormClosed(e);
        }
        public void Connect(bool reconnect) { }
        public void Disconnect() { }
        public int SaveWorkspaceItems(List<string> items) { return 1; }
        public void LoadWorkspaceItems(List<string> items, int version) { }
    }
}
