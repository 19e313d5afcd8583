/*
 * Base of the list windows: subclasses pass a name, a title and column headers, then fill the
 * ListView through SetRows. Rows, CopyToClipboard and Print read the rows back from the ListView,
 * with the column headers as the first line, so these subclasses get copying and printing from
 * here.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;

namespace WealthLabPro
{
    /// <summary>
    /// A window that shows rows in a list, copies them to the clipboard and prints them.
    /// </summary>
    public class ListForm : Form
    {
        protected readonly ListView List = new ListView();

        protected ListForm(string name, string text, params string[] columns)
        {
            Name = name;
            Text = text;
            Size = new Size(560, 320);
            List.Dock = DockStyle.Fill;
            List.View = View.Details;
            List.FullRowSelect = true;
            List.HideSelection = false;
            foreach (string column in columns)
                List.Columns.Add(column, 100);
            Controls.Add(List);
        }

        public MainForm MyMainForm
        {
            // Falls back to the last activated main window when this form is not an MDI child of a
            // MainForm, so the result can still be null.
            get { return (MdiParent as MainForm) ?? MainForm.LastActivated; }
        }

        public IEnumerable<string[]> Rows
        {
            // Each row comes back as the texts of its subitems, the first being the item text.
            get { return List.Items.Cast<ListViewItem>().Select(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()); }
        }

        protected void SetRows(IEnumerable<string[]> rows)
        {
            List.BeginUpdate();
            List.Items.Clear();
            // The first element of each array becomes the item text and the rest become its
            // subitems. BeginUpdate and EndUpdate hold off redrawing while the list is rebuilt.
            foreach (string[] row in rows)
                List.Items.Add(new ListViewItem(row));
            List.EndUpdate();
        }

        private IEnumerable<string> Lines
        {
            get
            {
                yield return string.Join("\t", List.Columns.Cast<ColumnHeader>().Select(c => c.Text));
                foreach (string[] row in Rows)
                    yield return string.Join("\t", row);
            }
        }

        public void CopyToClipboard()
        {
            Clipboard.SetText(string.Join(Environment.NewLine, Lines));
        }

        /// <summary>Shows the print preview of the rows, one line each, on the main window's page settings.</summary>
        public void Print()
        {
            List<string> lines = Lines.ToList();
            // next is shared by the page callbacks, so each page resumes where the last one
            // stopped, and BeginPrint resets it so that every print run starts at the first line.
            // With 70 lines and room for 30 per page, the pages hold 30, 30 and 10.
            int next = 0;
            PrintPreview(Text, MyMainForm, (sender, e) =>
            {
                float y = e.MarginBounds.Top;
                for (; next < lines.Count && y < e.MarginBounds.Bottom; next++, y += Font.Height)
                    e.Graphics.DrawString(lines[next].Replace("\t", "    "), Font, Brushes.Black, e.MarginBounds.Left, y);
                e.HasMorePages = next < lines.Count;
            }, (sender, e) => next = 0);
        }

        /// <summary>Opens the print preview of a document drawn by printPage, on the main window's page settings.</summary>
        internal static void PrintPreview(string name, MainForm main, PrintPageEventHandler printPage, PrintEventHandler beginPrint = null)
        {
            // ShowDialog is modal, so the document and the dialog are disposed only after the
            // preview closes. Without a main window, the document keeps its own default page
            // settings.
            using (PrintDocument doc = new PrintDocument())
            using (PrintPreviewDialog preview = new PrintPreviewDialog())
            {
                doc.DocumentName = name;
                if (main != null)
                    doc.DefaultPageSettings = main.DefaultPageSettings;
                doc.PrintPage += printPage;
                if (beginPrint != null)
                    doc.BeginPrint += beginPrint;
                preview.Document = doc;
                preview.ShowDialog();
            }
        }
    }
}
