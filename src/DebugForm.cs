using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WealthLab;

namespace WealthLabPro
{
    public class DebugForm : Form
    {
        public DebugForm()

        {
            Name = "DebugForm";
            Instance = this;
        }

        public static DebugForm Instance { get; set; }
        public void AddLine(string line) { }
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Instance = null;
            base.OnFormClosed(e);
        }
    }
}
