using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WealthLab;

namespace WealthLabPro
{
    public partial class ChartForm
    {
        public bool IsStreaming { get; set; }
        public bool DisconnectedWhileStreaming { get { return false; } }
        public void ShowLoggedInState(bool loggedIn) { }
        public void ShowAutoTradingState(AutoTradingMode mode) { }
        public void ResetStreaming() { }
        public void Connect(bool reconnect) { }
        public void Disconnect() { }
    }
}
