using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace WealthLab
{
    public enum ConnStatus { Disconnected, Connecting, Connected, Error }

    public class LegacyQuote : Quote
    {
        public double PreviousClose { get; set; }

        /// <summary>The quote the local bars give: the last close, a cent either side, the close before.</summary>
        public static LegacyQuote FromLocalData(DataSourceManager data, string symbol)
        {
            // Two daily bars are asked for: the last gives the price and time, the one before
            // gives the previous close.
            Bars bars = data.Provider.RequestData(null, symbol, new BarDataScale(BarScale.Daily, 0), new DataRange(2));
            int last = bars.Count - 1;
            double price = bars.Close[last];
            return new LegacyQuote
            {
                Symbol = symbol,
                Price = price,
                Bid = Math.Round(price - 0.01, 2),
                Ask = Math.Round(price + 0.01, 2),
                TimeStamp = bars.Date[last],
                PreviousClose = last > 0 ? bars.Close[last - 1] : 0
            };
        }
    }

    /// <summary>Keeps the last quote of each symbol it subscribed to with its provider.</summary>
    public class StreamingQuoteManager : Component
    {
        private readonly HashSet<string> _symbols = new HashSet<string>();
        private readonly Dictionary<string, LegacyQuote> _quotes = new Dictionary<string, LegacyQuote>();
        private StreamingDataProvider _provider;
        private bool _fresh;

        public event Action<LegacyQuote> QuoteReceived;

        /// <summary>Told of the connection a subscription makes.</summary>
        public IConnectionStatus ConnectionStatus { get; set; }

        public StreamingDataProvider Provider
        {
            get { return _provider; }
            set
            {
                // The old provider is unhooked first, so it stops feeding OnQuote, and setting the
                // same provider twice hooks it only once.
                if (_provider != null)
                    _provider.QuoteArrived -= OnQuote;
                _provider = value;
                _provider.QuoteArrived += OnQuote;
            }
        }

        /// <summary>True when a quote arrived since the last time this was read.</summary>
        public bool FreshQuoteReady
        {
            get
            {
                // Reading clears the flag: of two reads between quotes, only the first gives true.
                bool fresh = _fresh;
                _fresh = false;
                return fresh;
            }
        }

        public void Subscribe(string symbol)
        {
            if (_symbols.Contains(symbol))
                return;
            if (!_provider.IsConnected && ConnectionStatus != null)
                _provider.ConnectStreaming(ConnectionStatus);
            // connecting may have subscribed the symbol already (a reconnect resubscribes)
            if (_symbols.Add(symbol))
                _provider.Subscribe(symbol);
        }

        public void Unsubscribe(string symbol)
        {
            // Symbols not subscribed here are ignored. Dropping the stored quote makes
            // GetLastQuote give null afterwards.
            if (!_symbols.Remove(symbol))
                return;
            _quotes.Remove(symbol);
            _provider.Unsubscribe(symbol);
        }

        public LegacyQuote GetLastQuote(string symbol)
        {
            LegacyQuote quote;
            return _quotes.TryGetValue(symbol, out quote) ? quote : null;
        }

        private void OnQuote(LegacyQuote quote)
        {
            // Quotes for symbols not subscribed here are dropped, so _quotes only holds subscribed
            // symbols.
            if (!_symbols.Contains(quote.Symbol))
                return;
            _quotes[quote.Symbol] = quote;
            _fresh = true;
            if (QuoteReceived != null)
                QuoteReceived(quote);
        }

        protected override void Dispose(bool disposing)
        {
            // This loops over a copy, since Unsubscribe removes from _symbols while the loop runs.
            foreach (string symbol in _symbols.ToList())
                Unsubscribe(symbol);
            if (_provider != null)
                _provider.QuoteArrived -= OnQuote;
            base.Dispose(disposing);
        }
    }
}
