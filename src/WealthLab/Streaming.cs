using System;
using System.ComponentModel;

namespace WealthLab
{
    public enum ConnStatus { Disconnected, Connecting, Connected, Error }

    public class LegacyQuote
    {
        public double Price { get; set; }
        public double PreviousClose { get; set; }
    }

    public class StreamingQuoteManager : Component
    {
        public IConnectionStatus ConnectionStatus { get; set; }
        public StreamingDataProvider Provider { get; set; }
        public bool FreshQuoteReady { get { return false; } }
        public void Subscribe(string symbol) { }
        public void Unsubscribe(string symbol) { }
        public LegacyQuote GetLastQuote(string symbol) { return null; }
    }
}
