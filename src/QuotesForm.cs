using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WealthLab;

namespace WealthLabPro
{
    /// <summary>The streaming quotes of the symbols the user adds.</summary>
    public class QuotesForm : ListForm, IWorkspace
    {
        private readonly StreamingQuoteManager _streamer = new StreamingQuoteManager();
        private readonly TextBox _txtSymbol = new TextBox { Width = 80, CharacterCasing = CharacterCasing.Upper };
        private readonly Label _lblTrading = new Label { AutoSize = true, Padding = new Padding(8, 6, 0, 0) };
        private readonly Button _btnAdd = new Button { Text = "Add" };
        private readonly List<string> _symbols = new List<string>();
        private MainForm _tracker;

        public QuotesForm()
            : base("QuotesForm", "Quotes", "Symbol", "Last", "Change", "Bid", "Ask", "Time")
        {
            _btnAdd.Click += delegate
            {
                AddSymbol(_txtSymbol.Text.Trim());
                _txtSymbol.Clear();
                _txtSymbol.Focus();
            };
            AcceptButton = _btnAdd;
            FlowLayoutPanel bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            bar.Controls.AddRange(new Control[] { _txtSymbol, _btnAdd, _lblTrading });
            Controls.Add(bar);
            _streamer.QuoteReceived += ShowQuote;
        }

        public AutoTradingMode AutoTradingMode { get; set; }

        private void AddSymbol(string symbol)
        {
            if (symbol == "" || _symbols.Contains(symbol))
                return;
            _symbols.Add(symbol);
            List.Items.Add(new ListViewItem(new[] { symbol, "", "", "", "", "" }) { Name = symbol });
            Text = "Quotes: " + string.Join(", ", _symbols);
            Subscribe(symbol);
        }

        private void Subscribe(string symbol)
        {
            _streamer.ConnectionStatus = MyMainForm;
            _streamer.Provider = MainModule.Instance.StreamingProvider;
            _streamer.Subscribe(symbol);
        }

        private void ShowQuote(LegacyQuote quote)
        {
            ListViewItem item = List.Items[quote.Symbol];
            double change = quote.Price - quote.PreviousClose;
            string[] values = { quote.Price.ToString("N2"), change.ToString("+0.00;-0.00;0.00"), quote.Bid.ToString("N2"),
                quote.Ask.ToString("N2"), quote.TimeStamp.ToString("g") };
            for (int i = 0; i < values.Length; i++)
                item.SubItems[i + 1].Text = values[i];
            item.ForeColor = change > 0 ? Color.Green : change < 0 ? Color.Red : List.ForeColor;
            if (MyMainForm != null)
                MyMainForm.UpdateTradeTicketQuote(quote);
        }

        /// <summary>Subscribes the symbols again, so fresh quotes arrive after a reconnect.</summary>
        public void Connect(bool reconnect)
        {
            foreach (string symbol in _symbols)
            {
                _streamer.Unsubscribe(symbol);
                Subscribe(symbol);
            }
        }

        public void ShowAutoTradingState(AutoTradingMode mode)
        {
            _lblTrading.Text = "Auto-trading: " + mode;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            _tracker = MdiParent as MainForm;
            if (_tracker != null)
                _tracker.ItemAdded(this);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (_tracker != null)
                _tracker.ItemChanged(this);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (_tracker != null)
                _tracker.ItemRemoved(this);
            _streamer.Dispose();
            base.OnFormClosed(e);
        }

        public int SaveWorkspaceItems(List<string> items)
        {
            items.Add(AutoTradingMode.ToString());
            items.AddRange(_symbols);
            return 1;
        }

        public void LoadWorkspaceItems(List<string> items, int version)
        {
            AutoTradingMode = (AutoTradingMode)Enum.Parse(typeof(AutoTradingMode), items[0]);
            foreach (string symbol in items.Skip(1))
                AddSymbol(symbol);
        }
    }
}
