using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NUnit.Framework;
using WealthLab;

namespace WealthLabPro.Tests
{
    public class TradingTests
    {
        private static T Get<T>(object target, string name)
        {
            return Harness.Get<T>(target, name);
        }

        private static void FillTicket(MainForm form, string action, string symbol, string shares)
        {
            Get<TextBox>(form, "txtTradeSymbol").Text = symbol;
            Get<TextBox>(form, "numTradeQty").Text = shares;
            Get<ComboBox>(form, "cmbTradeAction").SelectedItem = action;
        }

        private static string Status(MainForm form, string item)
        {
            return Get<ToolStripItem>(form, item).Text;
        }

        [Test]
        public void LogInFillsTheTicketAndLogOutStopsStreamingOnTheActiveChart()
        {
            MainForm form = Harness.Start();
            Harness.Answer = DialogResult.Cancel;
            Harness.Click(form, "btnLogin");
            Assert.AreEqual("Log In", Status(form, "btnLogin"));
            Assert.IsNull(MainModule.Instance.BrokerProvider);

            Harness.Answer = DialogResult.OK;
            Harness.Click(form, "mniLogin");
            Assert.AreEqual("Log Out", Status(form, "btnLogin"));
            Assert.AreEqual("Log Out", Status(form, "mniLogin"));
            CollectionAssert.AreEqual(new[] { "P1000-01", "P1000-02" }, Get<ComboBox>(form, "cmbAccount").Items);
            CollectionAssert.AreEqual(new[] { "Auto", "Floor" }, Get<ComboBox>(form, "cmbTradeRoute").Items);

            Harness.Click(form, "mniNewChart");
            ChartForm chart = form.ActiveChartWindow;
            chart.IsStreaming = true;
            Harness.Click(form, "btnLoginTradeTicket");
            Assert.AreEqual("Log In", Status(form, "btnLogin"));
            Assert.IsFalse(chart.IsStreaming);
        }

        [Test]
        public void TradeTicketValidatesQuotesPlacesStagesAndDocks()
        {
            MainForm form = Harness.Start();
            Harness.Click(form, "btnLogin");
            ComboBox route = Get<ComboBox>(form, "cmbTradeRoute"), order = Get<ComboBox>(form, "cmbTradeOrder");
            ComboBox tif = Get<ComboBox>(form, "cmbTradeTIF");
            route.SelectedItem = "Floor";
            CollectionAssert.AreEqual(new[] { "Market", "Limit" }, order.Items);
            CollectionAssert.AreEqual(new[] { "Day", "On Open", "On Close" }, tif.Items);
            route.SelectedItem = "Auto";
            CollectionAssert.AreEqual(new[] { "Market", "Limit", "Stop", "Trailing Stop %" }, order.Items);

            Button place = Get<Button>(form, "btnPlaceOrder");
            Assert.IsFalse(place.Enabled);
            FillTicket(form, "Buy", "AA", "100");
            Assert.IsTrue(place.Enabled && Get<Button>(form, "btnStageOrder").Enabled);
            order.SelectedItem = "Limit";
            CollectionAssert.AreEqual(new[] { "Day", "GTC" }, tif.Items);
            Assert.IsFalse(place.Enabled, "a limit order needs a price");
            Get<TextBox>(form, "numTradePrice").Text = "27";
            Assert.IsTrue(place.Enabled);

            Harness.Call(form, "txtTradeSymbol_Leave", form, EventArgs.Empty);
            Assert.AreEqual("Last: $" + 26.98, Get<Label>(form, "lblLast").Text);
            Assert.AreEqual("Bid: $" + 26.97, Get<Label>(form, "lblBid").Text);
            Assert.AreEqual("Ask: $" + 26.99, Get<Label>(form, "lblAsk").Text);
            StringAssert.Contains(new DateTime(2026, 11, 13).ToShortDateString(), Get<Label>(form, "lblAsOf").Text);

            Harness.Click(form, "btnPlaceOrder");
            Harness.Click(form, "btnStageOrder");
            Assert.AreEqual("Orders: 2", Status(form, "statusOrders"));
            Assert.AreEqual("Active Orders: 1", Status(form, "statusActive"));

            Harness.Click(form, "btnDockDown");
            Assert.AreEqual(DockStyle.Bottom, Get<Panel>(form, "pnlTrade").Dock);
            form = Harness.Start(false);
            Assert.AreEqual(DockStyle.Bottom, Get<Panel>(form, "pnlTrade").Dock);
        }

        [Test]
        public void OrdersAndAccountsWindowsListTheOrderAndItsPosition()
        {
            MainForm form = Harness.Start();
            Harness.Click(form, "btnLogin");
            FillTicket(form, "Buy", "AA", "100");
            Harness.Click(form, "btnPlaceOrder");

            Harness.Click(form, "btnOrdersAlerts");
            string[] orderRow = OrdersAlertsForm.Instance.Rows.Single();
            CollectionAssert.IsSubsetOf(new[] { "P1000-01", "Buy", "100", "AA", "Market", "Auto", "Day", "Filled at " + 26.98.ToString("N2") }, orderRow);
            Harness.Click(form, "btnAcctsPositions");
            CollectionAssert.Contains(AccountsPositionsForm.Instance.Rows.ToList(), new[] { "P1000-01", (100000 - 2698.0).ToString("N2"), "", "" });
            CollectionAssert.Contains(AccountsPositionsForm.Instance.Rows.ToList(), new[] { "P1000-01", "", "AA", "100" });

            Harness.Click(form, "statusOrders");
            Assert.AreSame(OrdersAlertsForm.Instance, form.ActiveMdiChild);
            Harness.Click(form, "btnAcctsPositions");
            Assert.AreSame(AccountsPositionsForm.Instance, form.ActiveMdiChild);
            Assert.AreEqual(1, form.MdiChildren.OfType<AccountsPositionsForm>().Count());
        }

        [Test]
        public void PaperBrokerOffsetsPositionsAndRejectsWhatItCannotFill()
        {
            MainForm form = Harness.Start();
            Harness.Click(form, "btnLogin");
            Account account = MainModule.Instance.BrokerProvider.Accounts[0];
            FillTicket(form, "Buy", "AA", "100");
            Harness.Click(form, "btnPlaceOrder");
            FillTicket(form, "Sell", "AA", "100");
            Harness.Click(form, "btnPlaceOrder");
            Assert.IsEmpty(account.Positions);
            Assert.AreEqual(100000, account.Cash, 0.001);

            FillTicket(form, "Short", "GE", "10");
            Harness.Click(form, "btnPlaceOrder");
            Assert.AreEqual(-10, account.Positions["GE"]);
            FillTicket(form, "Buy", "ZZZ", "10");
            Harness.Click(form, "btnPlaceOrder");
            StringAssert.StartsWith("Rejected: No data for symbol ZZZ", MainModule.Instance.TradeManager.Alerts.Last().Status);
            Assert.AreEqual("Active Orders: 0", Status(form, "statusActive"));

            Harness.Click(form, "btnLogin");
            Harness.Call(form, "btnTradePlace_Click", form, EventArgs.Empty);
            Assert.AreEqual("Rejected: not signed in", MainModule.Instance.TradeManager.Alerts.Last().Status);
        }

        [Test]
        public void AccountTradeTypesFollowTheAccountAndAction()
        {
            MainForm first = Harness.Start();
            Harness.Click(first, "btnLogin");
            Harness.Click(first, "mniNewWorkspace3");
            MainForm form = MainModule.MainForms.Single(f => f != first);
            AccountTypeSelector selector = Get<AccountTypeSelector>(form, "accountTypeSelector1");
            Assert.AreEqual("Cash", selector.Text);
            FillTicket(form, "Short", "GE", "10");
            Assert.AreEqual("Short", selector.Text);
            Harness.Click(form, "btnStageOrder");
            Assert.AreEqual("Short", MainModule.Instance.TradeManager.Alerts.Last().AccountTradeType);

            Get<ComboBox>(form, "cmbAccount").SelectedItem = "P1000-02";
            Get<ComboBox>(form, "cmbTradeAction").SelectedItem = "Cover";
            Assert.AreEqual("", selector.Text, "a cash account cannot cover");
        }

        [Test]
        public void WealthSignalsShowsTheAccountTradeTypesAfterSignIn()
        {
            MainForm form = Harness.Start();
            Harness.Click(form, "mniWealthSignals");
            Assert.IsEmpty(WealthSignalsForm.Instance.Rows);
            Harness.Click(form, "btnLogin");
            CollectionAssert.Contains(WealthSignalsForm.Instance.Rows.ToList(), new[] { "Buy", "Cash, Margin" });
            CollectionAssert.Contains(WealthSignalsForm.Instance.Rows.ToList(), new[] { "Short", "Short" });
        }

        [Test]
        public void SoftwareUpgradeSaysTheVersionIsCurrent()
        {
            MainForm form = Harness.Start();
            Harness.Click(form, "mniSoftwareUpgrade");
            // the message box shows its text in no control: its title and only button tell it apart
            Assert.AreEqual(Application.ProductName + ": OK", Harness.Dialogs.Single());
        }
    }
}
