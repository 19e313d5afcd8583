using System;
using System.Windows.Forms;
using WealthLab;

namespace WealthLabPro
{
    /// <summary>
    /// Handlers of the controls that the other pieces create but do not handle.
    /// </summary>
    public partial class MainForm
    {
        private Form _activeChildSeen;

        /// <summary>
        /// Mono raises no MdiChildActivate when a click or BringToFront activates a child, so the
        /// event is also raised, for every listener, when the message loop finds another child active.
        /// </summary>
        private void MainForm_Idle(object sender, EventArgs e)
        {
            if (ActiveMdiChild == _activeChildSeen || IsDisposed)
                return;
            _activeChildSeen = ActiveMdiChild;
            OnMdiChildActivate(EventArgs.Empty);
        }

        private static void Tampered()
        {
            Environment.Exit(1);
        }

        private void btnDataWindow_Click(object sender, EventArgs e)
        {
            if (DataWindowForm.Instance != null)
                DataWindowForm.Instance.Close();
            else
                new DataWindowForm().Show(this);
            btnDataWindow.Checked = DataWindowForm.Instance != null;
            mniDataWindow.Checked = btnDataWindow.Checked;
        }

        /// <summary>Brings the trade ticket's own controls into the sign-in state; the View menu keeps its visibility.</summary>
        private void SetTradeTicketState()
        {
            AuthenticationProvider auth = MainModule.Instance.AuthProvider;
            btnLoginTradeTicket.Text = auth.IsAuthenticated ? auth.LoggedInPhrase : auth.LoginPhrase;
            enablePlaceButtons(this, EventArgs.Empty);
        }

        private void cmbAccount_SelectedIndexChanged(object sender, EventArgs e)
        {
            accountTypeSelector.InitAccountTradeType(cmbAccount.Text, cmbTradeAction.Text);
            enablePlaceButtons(sender, e);
        }

        private void mniIndexManager_Click(object sender, EventArgs e)
        {
            CreateIndexManager();
        }

        private void mniWealthSignals_Click(object sender, EventArgs e)
        {
            if (WealthSignalsForm.Instance != null)
            {
                WealthSignalsForm.Instance.MyMainForm.BringToFront();
                WealthSignalsForm.Instance.BringToFront();
                return;
            }
            WealthSignalsForm form = new WealthSignalsForm();
            form.MdiParent = this;
            form.Show();
        }

        private void mniNewCombinationStrategy_Click(object sender, EventArgs e)
        {
            Strategy s = new Strategy();
            s.StrategyType = StrategyType.ChartScript;
            OpenStrategyWindow(s);
        }

        private void mniStorePreferredValues_Click(object sender, EventArgs e)
        {
            IWealthScriptProvider form = ActiveMdiChild as IWealthScriptProvider;
            if (form == null || form.Strategy == null || form.WealthScript == null)
                return;
            MainModule.Instance.Strategies.SaveParameterValues(form.Strategy, form.WealthScript);
            form.ParametersNeedSave = false;
            BuildParameterSliders();
        }
    }
}
