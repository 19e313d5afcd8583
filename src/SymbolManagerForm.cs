/*
 * Builds a table of one row per symbol across every data source, loading each symbol's bars
 * through its source's provider and showing the count and the first and last dates. The static
 * Instance points at the form from construction until it closes.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using WealthLab;

namespace WealthLabPro
{
    /// <summary>Every symbol of every data set with its bar count and date span.</summary>
    public class SymbolManagerForm : ListForm
    {
        public SymbolManagerForm()
            : base("SymbolManagerForm", "Symbol Info Manager", "Symbol", "Data Set", "Bars", "First Date", "Last Date")
        {
            Instance = this;
            List<string[]> rows = new List<string[]>();
            foreach (DataSource ds in MainModule.Instance.DataSources.DataSources)
                foreach (string symbol in ds.Symbols)
                {
                    Bars bars = LoadBars(ds, symbol);
                    // Null or empty bars give the row symbol, data set name, "0" and two blank
                    // dates; otherwise dates come from the first and last bars.
                    rows.Add(bars == null || bars.Count == 0 ? new[] { symbol, ds.Name, "0", "", "" } : new[] { symbol, ds.Name,
                        bars.Count.ToString(), bars.Date[0].ToString("yyyy-MM-dd"), bars.Date[bars.Count - 1].ToString("yyyy-MM-dd") });
                }
            SetRows(rows);
        }

        public static SymbolManagerForm Instance { get; private set; }

        /// <summary>All the bars of the symbol in the data set's scale, or null when the provider has none.</summary>
        internal static Bars LoadBars(DataSource ds, string symbol)
        {
            try
            {
                return ds.Provider.RequestData(ds, symbol, ds.BarDataScale, new DataRange(0));
            }
            catch (FileNotFoundException)
            {
                // A missing data file becomes a zero-bar row rather than stopping the listing;
                // other exceptions still propagate.
                return null;
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Cleared so Instance never refers to a closed form.
            Instance = null;
            base.OnFormClosed(e);
        }
    }
}
