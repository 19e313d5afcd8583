// Stand-in for the streaming quote server (WealthLab.StreamingDataProvider): it connects to nothing;
// the quotes of the subscribed symbols come from the local bars, on subscribing and then every second.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace WealthLab
{
    public class StreamingDataProvider
    {
        private readonly DataSourceManager _data;
        private readonly Dictionary<string, int> _subscribers = new Dictionary<string, int>();
        private readonly Timer _timer = new Timer { Interval = 1000 };
        private bool _wasConnected;

        public StreamingDataProvider(DataSourceManager data)
        {
            _data = data;
            _timer.Tick += delegate
            {
                foreach (string symbol in _subscribers.Keys.ToList())
                    Deliver(symbol);
            };
        }

        public event Action<LegacyQuote> QuoteArrived;

        public string FriendlyName
        {
            get { return "Local Quotes"; }
        }

        public bool IsConnected { get; private set; }

        /// <summary>Connects; after an earlier disconnect the status is told it is a reconnect.</summary>
        public void ConnectStreaming(IConnectionStatus status)
        {
            IsConnected = true;
            _timer.Start();
            if (_wasConnected)
                status.Connect(true);
            else
                status.Connect();
            _wasConnected = true;
        }

        public void DisconnectStreaming(IConnectionStatus status)
        {
            IsConnected = false;
            _timer.Stop();
            status.Disconnect();
        }

        public void Subscribe(string symbol)
        {
            int count;
            _subscribers.TryGetValue(symbol, out count);
            _subscribers[symbol] = count + 1;
            if (IsConnected)
                Deliver(symbol);
        }

        public void Unsubscribe(string symbol)
        {
            if (--_subscribers[symbol] == 0)
                _subscribers.Remove(symbol);
        }

        private void Deliver(string symbol)
        {
            LegacyQuote quote;
            try
            {
                quote = LegacyQuote.FromLocalData(_data, symbol);
            }
            catch (FileNotFoundException)
            {
                return; // no local bars: no quotes
            }
            if (QuoteArrived != null)
                QuoteArrived(quote);
        }
    }
}
