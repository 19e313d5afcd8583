/*
 * Summarises each data set as an index row: its symbol count, the latest bar date among its
 * symbols, and the average last close of the symbols that end on that date. All bars load once,
 * when the window opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WealthLab;

namespace WealthLabPro
{
    /// <summary>Each data set as an index: its symbol count and the average close of its symbols on the last date.</summary>
    public class IndexManagerForm : ListForm
    {
        public IndexManagerForm()
            : base("IndexManagerForm", "Index Manager", "Index", "Symbols", "Last Date", "Average Close")
        {
            Instance = this;
            List<string[]> rows = new List<string[]>();
            foreach (DataSource ds in MainModule.Instance.DataSources.DataSources)
            {
                // Symbols whose bars are null or empty drop out of the date and the average, but
                // the symbol count still includes them.
                List<Bars> all = ds.Symbols.Select(s => SymbolManagerForm.LoadBars(ds, s)).Where(b => b != null && b.Count > 0).ToList();
                // DefaultIfEmpty keeps Max from throwing when no symbol has bars.
                DateTime last = all.Select(b => b.Date[b.Count - 1]).DefaultIfEmpty().Max();
                // Only symbols ending on the latest date count: with closes of 10 and 20 there and
                // a third symbol ending a day earlier at 99, the average is 15.00.
                List<double> closes = all.Where(b => b.Date[b.Count - 1] == last).Select(b => b.Close[b.Count - 1]).ToList();
                rows.Add(new[] { ds.Name, ds.Symbols.Count.ToString(), closes.Count == 0 ? "" : last.ToString("yyyy-MM-dd"),
                    closes.Count == 0 ? "" : closes.Average().ToString("F2") });
            }
            SetRows(rows);
        }

        public static IndexManagerForm Instance { get; private set; }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Instance = null;
            base.OnFormClosed(e);
        }
    }
}
