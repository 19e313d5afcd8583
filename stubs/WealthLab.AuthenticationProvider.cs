// Stand-in for the sign-in service (WealthLab.AuthenticationProvider): no server here. A plain dialog signs
// in any non-empty user name; no licence check, no key. No upgrade server: no upgrade is ever found.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Windows.Forms;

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
        public string ApplicationName { get { return Application.ProductName; } }
        public object Glyph { get { return new Bitmap(16, 16); } }
        public bool ShowTradeTicket { get { return true; } }
        public bool LoginButtonVisible { get { return true; } }
        public bool SupportsSoftwareUpgrade { get { return true; } }

        public bool Authenticate()
        {
            using (Form dlg = new Form())
            {
                dlg.Text = LoginPhrase + " - " + ApplicationName;
                dlg.FormBorderStyle = FormBorderStyle.FixedDialog;
                dlg.StartPosition = FormStartPosition.CenterScreen;
                dlg.ClientSize = new Size(300, 110);
                TextBox user = new TextBox { Text = Environment.UserName, Bounds = new Rectangle(90, 12, 195, 20) };
                TextBox password = new TextBox { UseSystemPasswordChar = true, Bounds = new Rectangle(90, 42, 195, 20) };
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(129, 75, 75, 25) };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(210, 75, 75, 25) };
                dlg.Controls.AddRange(new Control[] {
                    new Label { Text = "User name:", Bounds = new Rectangle(12, 15, 75, 20) }, user,
                    new Label { Text = "Password:", Bounds = new Rectangle(12, 45, 75, 20) }, password, ok, cancel });
                dlg.AcceptButton = ok;
                dlg.CancelButton = cancel;
                IsAuthenticated = dlg.ShowDialog() == DialogResult.OK && user.Text.Trim() != "";
            }
            return IsAuthenticated;
        }

        public void LogOut()
        {
            IsAuthenticated = false;
        }

        public void Close()
        {
            LogOut();
        }

        public bool DoUpgradeCheck()
        {
            return false;
        }
    }
}
