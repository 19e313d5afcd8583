using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WealthLab;

namespace WealthLabPro
{
    public class StrategyExplorerForm : Form
    {
        public StrategyExplorerForm()

        {
            Name = "StrategyExplorerForm";

        }

        public IList<Strategy> StrategiesSelected { get { return new List<Strategy>(); } }
    }
}
