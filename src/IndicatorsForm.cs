using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WealthLab;

namespace WealthLabPro
{
    public class IndicatorsForm : ListForm
    {
        public IndicatorsForm()
            : base("IndicatorsForm", "IndicatorsForm", "Item")
        {
            Name = "IndicatorsForm";
            Instance = this;
        }

        public static IndicatorsForm Instance { get; private set; }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Instance = null;
            base.OnFormClosed(e);
        }
    }
}
