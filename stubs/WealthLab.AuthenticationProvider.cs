// Stand-in for the sign-in service (WealthLab.AuthenticationProvider): no server here.
using System;
using System.ComponentModel;
using System.Net;

namespace WealthLab
{
    public class AuthenticationProvider
    {
        public delegate void _DownloadFileCompleted(object sender, AsyncCompletedEventArgs e);
        public delegate void _DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e);

        public event _DownloadFileCompleted OnInstallerDownloadComplete;
        public event _DownloadProgressChanged OnInstallerDownloadProgressChanged;

        public bool IsAuthenticated { get; private set; }
        public string LoggedInPhrase { get { return "Log Out"; } }
        public string LoginPhrase { get { return "Log In"; } }
        public bool AllowStreaming { get { return true; } }
        public string ApplicationName { get { return "WealthLabPro"; } }
        public object Glyph { get { return null; } }
        public bool ShowTradeTicket { get { return true; } }
        public bool LoginButtonVisible { get { return true; } }
        public bool SupportsSoftwareUpgrade { get { return true; } }
        public bool Authenticate() { return false; }
        public void LogOut() { IsAuthenticated = false; }
        public void Close() { }
        public bool DoUpgradeCheck() { return false; }
    }
}
