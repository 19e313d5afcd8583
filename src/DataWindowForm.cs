/*
 * Shows one bar of a price series as item/value rows, which each ShowBar call replaces. The static
 * Instance lets other code reach the open window, and the workspace hooks store nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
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
            // Overrides the 560 by 320 size that ListForm sets, giving a narrow panel.
            Size = new System.Drawing.Size(220, 200);
            Instance = this;
        }

        public static DataWindowForm Instance { get; private set; }

        /// <summary>Shows the values of bar i of the bars.</summary>
        public void ShowBar(Bars bars, int i)
        {
            // i must be a valid index into every series of bars. The date uses the current
            // culture's short format, prices get two decimals and volume none, so a close of
            // 12.3456 shows as 12.35.
            SetRows(new[]
            {
                new[] { "Symbol", bars.Symbol },
                new[] { "Date", bars.Date[i].ToShortDateString() },
                new[] { "Open", bars.Open[i].ToString("0.00") },
                new[] { "High", bars.High[i].ToString("0.00") },
                new[] { "Low", bars.Low[i].ToString("0.00") },
                new[] { "Close", bars.Close[i].ToString("0.00") },
                new[] { "Volume", bars.Volume[i].ToString("0") }
            });
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Instance = null;
            base.OnFormClosed(e);
        }
        /// <summary>
        /// Adds no entry to the workspace list.
        /// </summary>
        public int SaveWorkspaceItems(List<string> items) { return 1; }
        public void LoadWorkspaceItems(List<string> items, int version) { }
    }
}
