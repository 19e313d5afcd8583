// Stand-in for the streaming quote server (WealthLab.StreamingDataProvider): quotes come from the local bars.
using System;

namespace WealthLab
{
    public class StreamingDataProvider
    {
        public StreamingDataProvider(DataSourceManager data)
        {
        }

        public string FriendlyName { get { return "Local Quotes"; } }
        public bool IsConnected { get; private set; }
        public void ConnectStreaming(IConnectionStatus status) { }
        public void DisconnectStreaming(IConnectionStatus status) { }
    }
}
