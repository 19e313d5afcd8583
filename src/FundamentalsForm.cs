/*
 * Lists the fundamental items a FundamentalsLoader reports for the main module's data sources, one
 * per row. Double-clicking a row asks the loader for a helper for that item and plots it on
 * MyMainForm.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WealthLab;

namespace WealthLabPro
{
    /// <summary>The fundamental items of the data; double-clicking one plots it on the active chart.</summary>
    public class FundamentalsForm : ListForm
    {
        private readonly FundamentalsLoader _loader = new FundamentalsLoader();

        public FundamentalsForm()
            : base("FundamentalsForm", "Fundamentals", "Item")
        {
            Name = "FundamentalsForm";
            Instance = this;
            // DataHost must be set before Items is read on the next line.
            _loader.DataHost = MainModule.Instance.DataSources;
            SetRows(_loader.Items.Select(item => new[] { item }));
            List.DoubleClick += List_DoubleClick;
        }

        public static FundamentalsForm Instance { get; private set; }

        private void List_DoubleClick(object sender, EventArgs e)
        {
            // Does nothing with no selection, or when there is neither an MDI parent nor a last
            // activated main window.
            if (List.SelectedItems.Count > 0 && MyMainForm != null)
                MyMainForm.PlotIndicator(_loader.CreateHelper(List.SelectedItems[0].Text));
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Instance = null;
            base.OnFormClosed(e);
        }
    }
}
