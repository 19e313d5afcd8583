using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WealthLab;

namespace WealthLabPro
{
    /// <summary>The broker's accounts with their cash and positions.</summary>
    public class AccountsPositionsForm : ListForm, IWorkspace
    {
        public AccountsPositionsForm()
            : base("AccountsPositionsForm", "Accounts & Positions", "Account", "Cash", "Symbol", "Shares")
        {
            Instance = this;
            RefreshList();
        }

        public static AccountsPositionsForm Instance { get; private set; }

        public void RefreshList()
        {
            SetRows(!MainModule.Instance.IsAuthenticated ? new string[0][] : MainModule.Instance.BrokerProvider.Accounts.SelectMany(a =>
                new[] { new[] { a.AccountNumber, a.Cash.ToString("N2"), "", "" } }
                .Concat(a.Positions.Select(p => new[] { a.AccountNumber, "", p.Key, p.Value.ToString() }))));
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Instance = null;
            base.OnFormClosed(e);
        }

        public void Connect(bool reconnect)
        {
            RefreshList();
        }

        public void Disconnect()
        {
            SetRows(new string[0][]);
        }

        public int SaveWorkspaceItems(List<string> items) { return 1; }
        public void LoadWorkspaceItems(List<string> items, int version) { }
    }
}
