/*
 * A log window: AddLine appends a line and scrolls to it. The static Instance is set on
 * construction and cleared on close, and unlike the list windows, other code may also assign it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace WealthLabPro
{
    /// <summary>The debug lines the program and the strategies print, newest last.</summary>
    public class DebugForm : Form
    {
        private readonly ListBox _lines = new ListBox();

        public DebugForm()
        {
            Name = "DebugForm";
            Text = "Debug";
            Size = new Size(480, 300);
            _lines.Dock = DockStyle.Fill;
            _lines.IntegralHeight = false;
            Controls.Add(_lines);
            Instance = this;
        }

        public static DebugForm Instance { get; set; }

        public void AddLine(string line)
        {
            // Items.Add returns the new line's index; making that the top index scrolls the list
            // so the newest line shows.
            _lines.TopIndex = _lines.Items.Add(line);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Instance = null;
            base.OnFormClosed(e);
        }
    }
}
