/*
 * Lists each data set of the main module as one row of name, bar scale, provider name and
 * comma-separated symbols, filled once when the window opens. A workspace stores and restores
 * which data set is selected.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WealthLab;

namespace WealthLabPro
{
    /// <summary>The data sets with their scale, provider and symbols.</summary>
    public class DataManagerForm : ListForm, IWorkspace
    {
        public DataManagerForm()
            : base("DataManagerForm", "Data Manager", "Data Set", "Scale", "Provider", "Symbols")
        {
            Instance = this;
            SetRows(MainModule.Instance.DataSources.DataSources.Select(ds =>
                new[] { ds.Name, ds.BarDataScale.ToString(), ds.Provider.FriendlyName, string.Join(", ", ds.Symbols) }));
        }

        public static DataManagerForm Instance { get; private set; }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Instance = null;
            base.OnFormClosed(e);
        }

        /// <summary>Saves the selected data set.</summary>
        public int SaveWorkspaceItems(List<string> items)
        {
            // Always adds exactly one entry: the selected set's name, or an empty string when
            // nothing is selected.
            items.Add(List.SelectedItems.Count == 0 ? "" : List.SelectedItems[0].Text);
            return 1;
        }

        public void LoadWorkspaceItems(List<string> items, int version)
        {
            // Expects at least one entry. Each row is selected only when its text equals the saved
            // name, so every other row ends deselected.
            foreach (ListViewItem item in List.Items)
                item.Selected = item.Text == items[0];
        }
    }
}
