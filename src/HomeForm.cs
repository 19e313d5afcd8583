/*
 * Lists the names of the recently opened strategies. Double-clicking one looks it up by name in
 * the strategy library and opens its window, or reports that it is gone. ShowRecent can be called
 * again to refresh the rows.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WealthLab;

namespace WealthLabPro
{
    /// <summary>The home page: the strategies opened last; a double-click opens one.</summary>
    public class HomeForm : ListForm, IWorkspace
    {
        public HomeForm()
            : base("HomeForm", "Home", "Recent Strategies")
        {
            Name = "HomeForm";
            Instance = this;
            // Widens the single column from ListForm's default of 100 so that long names fit.
            List.Columns[0].Width = 300;
            ShowRecent();
            List.DoubleClick += delegate
            {
                if (List.SelectedItems.Count == 0)
                    return;
                Strategy s = MainModule.Instance.Strategies.Find(List.SelectedItems[0].Text);
                // A name in the recent list may no longer match any library strategy, so the
                // lookup can return null.
                if (s == null)
                    MessageBox.Show("The Strategy \"" + List.SelectedItems[0].Text + "\" is no longer in the library.", Text);
                else
                    MyMainForm.OpenStrategyWindow(s);
            };
        }

        public static HomeForm Instance { get; private set; }

        internal void ShowRecent()
        {
            SetRows(MainModule.Instance.RecentStrategies.ConvertAll(s => new[] { s }));
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Instance = null;
            base.OnFormClosed(e);
        }
        public int SaveWorkspaceItems(List<string> items) { return 1; }
        public void LoadWorkspaceItems(List<string> items, int version) { }
    }
}
