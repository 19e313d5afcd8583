using System;
using System.Windows.Forms;
using WealthLab;

namespace WealthLabPro
{
    /// <summary>Streaming: with the "Streaming" box on, quotes of the chart's symbol update its last bar.</summary>
    public partial class ChartForm
    {
        private readonly StreamingQuoteManager _streamer = new StreamingQuoteManager();
        private readonly CheckBox _chkStreaming = new CheckBox { Text = "Streaming", AutoSize = true };
        private readonly Label _lblTradingState = new Label { AutoSize = true, Padding = new Padding(8, 5, 0, 0) };
        private string _streamingSymbol;
        private bool _loggedIn;
        private AutoTradingMode _tradingMode;

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (_chkStreaming.Parent != null)
                return;
            FlowLayoutPanel bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            bar.Controls.AddRange(new Control[] { _chkStreaming, _lblTradingState });
            Controls.Add(bar);
            _chkStreaming.CheckedChanged += delegate { UpdateStreaming(); };
            _streamer.QuoteReceived += OnStreamingQuote;
            FormClosed += delegate { _streamer.Dispose(); };
            ShowLoggedInState(MainModule.Instance.IsAuthenticated);
        }

        public bool IsStreaming
        {
            get { return _chkStreaming.Checked; }
            set
            {
                _chkStreaming.Checked = value;
                UpdateStreaming();
            }
        }

        /// <summary>True when a disconnect turned this chart's streaming off.</summary>
        public bool DisconnectedWhileStreaming { get; private set; }

        private void UpdateStreaming()
        {
            string symbol = IsStreaming && !string.IsNullOrEmpty(Symbol) ? Symbol : null;
            if (symbol == _streamingSymbol)
                return;
            if (_streamingSymbol != null)
                _streamer.Unsubscribe(_streamingSymbol);
            _streamingSymbol = symbol;
            MainForm main = MdiParent as MainForm;
            if (symbol != null)
            {
                _streamer.ConnectionStatus = main;
                _streamer.Provider = MainModule.Instance.StreamingProvider;
                _streamer.Subscribe(symbol);
            }
            if (main != null && main.ActiveChartWindow == this)
            {
                main.SynchDataRangeControl(this);
                main.EnableSliders();
            }
        }

        private void OnStreamingQuote(LegacyQuote quote)
        {
            if (Bars != null && Bars.Count > 0 && Bars.Symbol == quote.Symbol)
            {
                int last = Bars.Count - 1;
                if (quote.TimeStamp.Date > Bars.Date[last].Date)
                    Bars.Add(quote.TimeStamp, quote.Price, quote.Price, quote.Price, quote.Price, 0);
                else
                {
                    Bars.Close[last] = quote.Price;
                    Bars.High[last] = Math.Max(Bars.High[last], quote.Price);
                    Bars.Low[last] = Math.Min(Bars.Low[last], quote.Price);
                }
                RefreshChart();
            }
            MainForm main = MdiParent as MainForm;
            if (main != null)
                main.UpdateTradeTicketQuote(quote);
        }

        /// <summary>A new symbol or scale turns streaming off.</summary>
        public void ResetStreaming()
        {
            IsStreaming = false;
        }

        public void Connect(bool reconnect)
        {
            bool resume = DisconnectedWhileStreaming;
            DisconnectedWhileStreaming = false;
            if (reconnect && resume)
                IsStreaming = true;
        }

        public void Disconnect()
        {
            DisconnectedWhileStreaming = IsStreaming;
        }

        public void ShowLoggedInState(bool loggedIn)
        {
            _loggedIn = loggedIn;
            ShowTradingState();
        }

        public void ShowAutoTradingState(AutoTradingMode mode)
        {
            _tradingMode = mode;
            ShowTradingState();
        }

        private void ShowTradingState()
        {
            _lblTradingState.Text = (_loggedIn ? "Signed in" : "Signed out") + ", auto-trading: " + _tradingMode;
        }
    }
}
