using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using WealthLab;

namespace WealthLabPro
{
    /// <summary>
    /// A drop-down list of choices whose Changed event is raised only when the user picks one,
    /// not when the code sets the value.
    /// </summary>
    public abstract class ChoiceSelecter<T> : UserControl where T : class
    {
        private readonly ComboBox _list = new ComboBox();
        private readonly T[] _choices;
        private T _value;
        private bool _setting;

        protected ChoiceSelecter(params T[] choices)
        {
            _choices = choices;
            Height = 21;
            _list.Dock = DockStyle.Fill;
            _list.DropDownStyle = ComboBoxStyle.DropDownList;
            _list.Items.AddRange(choices.Select(c => (object)c.ToString()).ToArray());
            _list.SelectedIndexChanged += delegate
            {
                if (_setting || _list.SelectedIndex < 0)
                    return;
                Previous = _value;
                _value = _choices[_list.SelectedIndex];
                OnChanged();
            };
            Controls.Add(_list);
            Value = choices[0];
        }

        protected T Previous { get; private set; }

        protected T Value
        {
            get { return _value; }
            set
            {
                _value = value;
                _setting = true;
                _list.SelectedIndex = value == null ? -1 : Array.FindIndex(_choices, c => c.ToString() == value.ToString());
                _setting = false;
            }
        }

        protected void ShowText(string text)
        {
            _setting = true;
            int index = _list.SelectedIndex;
            for (int i = 0; i < _choices.Length; i++)
                _list.Items[i] = i == index ? text : _choices[i].ToString();
            _list.SelectedIndex = index;
            _setting = false;
        }

        protected abstract void OnChanged();
    }

    public class ScaleSelecter : ChoiceSelecter<BarDataScale>
    {
        public event EventHandler ScaleChanged;

        public ScaleSelecter()
            : base(new BarDataScale(BarScale.Daily, 0), new BarDataScale(BarScale.Weekly, 0), new BarDataScale(BarScale.Monthly, 0),
                new BarDataScale(BarScale.Minute, 1), new BarDataScale(BarScale.Minute, 5), new BarDataScale(BarScale.Minute, 60))
        {
        }

        public BarDataScale DataScale
        {
            get { return Value; }
            set { Value = value; }
        }

        public BarDataScale PreviousDataScale
        {
            get { return Previous; }
        }

        protected override void OnChanged()
        {
            if (ScaleChanged != null)
                ScaleChanged(this, EventArgs.Empty);
        }
    }

    public class BarDataRangeSelecter : ChoiceSelecter<DataRange>
    {
        private bool _isStreaming;

        public event EventHandler DataRangeChanged;

        public BarDataRangeSelecter()
            : base(new DataRange(0), new DataRange(50), new DataRange(100), new DataRange(250), new DataRange(500))
        {
        }

        public DataRange DataRange
        {
            get { return Value; }
            set { Value = value; }
        }

        public bool IsStreaming
        {
            set { _isStreaming = value; }
        }

        /// <summary>Shows whether the range is being extended by streaming bars.</summary>
        public void UpdateText()
        {
            if (Value != null)
                ShowText(Value + (_isStreaming ? " (Streaming)" : ""));
        }

        protected override void OnChanged()
        {
            if (DataRangeChanged != null)
                DataRangeChanged(this, EventArgs.Empty);
        }
    }

    public class PositionSizeSelecter : ChoiceSelecter<PositionSize>
    {
        public event EventHandler PositionSizeChanged;

        public PositionSizeSelecter()
            : base(new PositionSize(PosSizeMode.Dollar, 10000), new PositionSize(PosSizeMode.Shares, 100),
                new PositionSize(PosSizeMode.Shares, 1000), new PositionSize(PosSizeMode.PctEquity, 10), new PositionSize(PosSizeMode.PctEquity, 25))
        {
        }

        public PositionSize PositionSize
        {
            get { return Value; }
            set { Value = value; }
        }

        protected override void OnChanged()
        {
            if (PositionSizeChanged != null)
                PositionSizeChanged(this, EventArgs.Empty);
        }
    }
}
