using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WealthLab;

namespace WealthLabPro
{
    /// <summary>
    /// The strategy library with check boxes: OK opens the checked ones; the new-strategy buttons
    /// answer Yes (from code) and No (from rules).
    /// </summary>
    public class StrategyExplorerForm : Form
    {
        private readonly ListView _list = new ListView();

        public StrategyExplorerForm()
        {
            Name = "StrategyExplorerForm";
            Text = "Strategies";
            ClientSize = new Size(560, 360);
            StartPosition = FormStartPosition.CenterParent;
            _list.Bounds = new Rectangle(10, 10, 540, 300);
            _list.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _list.View = View.Details;
            _list.CheckBoxes = true;
            _list.FullRowSelect = true;
            _list.Columns.Add("Strategy", 200);
            _list.Columns.Add("Type", 90);
            _list.Columns.Add("Description", 230);
            foreach (Strategy s in MainModule.Instance.Strategies.Strategies.OrderBy(s => s.Name))
                _list.Items.Add(new ListViewItem(new[] { s.Name, s.StrategyType.ToString(), s.Description }) { Tag = s });
            Controls.Add(_list);
            int x = 10;
            foreach (var b in new[] { Tuple.Create("New Strategy from Code", DialogResult.Yes, 150), Tuple.Create("New Strategy from Rules", DialogResult.No, 150),
                Tuple.Create("OK", DialogResult.OK, 75), Tuple.Create("Cancel", DialogResult.Cancel, 75) })
            {
                Button button = new Button { Text = b.Item1, DialogResult = b.Item2, Bounds = new Rectangle(x, 322, b.Item3, 27), Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
                Controls.Add(button);
                x += b.Item3 + 10;
                if (b.Item2 == DialogResult.OK)
                    AcceptButton = button;
                if (b.Item2 == DialogResult.Cancel)
                    CancelButton = button;
            }
        }

        public IList<Strategy> StrategiesSelected
        {
            get { return _list.CheckedItems.Cast<ListViewItem>().Select(i => (Strategy)i.Tag).ToList(); }
        }
    }
}
