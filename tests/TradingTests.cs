/*
 * Checks the trading side of the main window: signing in and out, the trade ticket's options and
 * validation, the paper broker's fills and rejections, the order, account, signal and quote
 * windows, and the streaming quote provider shown in the status strip. Each test starts with
 * Harness.Start() and acts through named controls and handlers. The login button toggles, so a
 * second click signs out. Quotes come from the Local Quotes provider, so fills and tickers are
 * checked against fixed prices such as 26.98 for AA and 189.34 for GE.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NUnit.Framework;
using WealthLab;

namespace WealthLabPro.Tests
{
    /// <summary>
    /// Has no fixture attribute; NUnit still finds its [Test] methods.
    /// </summary>
    public class TradingTests
    {
        /// <summary>
        /// Shortcut for Harness.Get, which reads a named non-public member of a form.
        /// </summary>
        private static T Get<T>(object target, string name)
        {
            return Harness.Get<T>(target, name);
        }

        /// <summary>
        /// Types quantity as text into the quantity box, the way a user would, and picks the action
        /// from the combo box.
        /// </summary>
        private static void FillTicket(MainForm form, string action, string symbol, string shares)
        {
            Get<TextBox>(form, "txtTradeSymbol").Text = symbol;
            Get<TextBox>(form, "numTradeQty").Text = shares;
            Get<ComboBox>(form, "cmbTradeAction").SelectedItem = action;
        }

        /// <summary>
        /// Returns the text of a named tool strip item, such as a status label or a menu item.
        /// </summary>
        private static string Status(MainForm form, string item)
        {
            return Get<ToolStripItem>(form, item).Text;
        }

        [Test]
        public void LogInFillsTheTicketAndLogOutStopsStreamingOnTheActiveChart()
        {
            MainForm form = Harness.Start();
            // Answering the login dialog with Cancel means no sign-in happens and no accounts are
            // loaded.
            Harness.Answer = DialogResult.Cancel;
            Harness.Click(form, "btnLogin");
            Assert.IsFalse(MainModule.Instance.IsAuthenticated);
            Assert.IsEmpty(Get<ComboBox>(form, "cmbAccount").Items);

            Harness.Answer = DialogResult.OK;
            // The menu item signs in as the button does; afterwards the menu reads "Log Out" and
            // the two paper accounts and the routes are loaded.
            Harness.Click(form, "mniLogin");
            Assert.AreEqual("Log Out", Status(form, "mniLogin"));
            CollectionAssert.AreEqual(new[] { "P1000-01", "P1000-02" }, Get<ComboBox>(form, "cmbAccount").Items);
            CollectionAssert.AreEqual(new[] { "Auto", "Floor" }, Get<ComboBox>(form, "cmbTradeRoute").Items);

            Harness.Click(form, "mniNewChart");
            ChartForm chart = form.ActiveChartWindow;
            chart.IsStreaming = true;
            // The ticket's login button signs out when signed in, and signing out stops streaming
            // on the active chart.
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
            // The route decides which order types are offered; Floor allows only Market and Limit,
            // with its own time-in-force choices.
            route.SelectedItem = "Floor";
            CollectionAssert.AreEqual(new[] { "Market", "Limit" }, order.Items);
            CollectionAssert.AreEqual(new[] { "Day", "On Open", "On Close" }, tif.Items);
            route.SelectedItem = "Auto";
            CollectionAssert.AreEqual(new[] { "Market", "Limit", "Stop", "Trailing Stop %" }, order.Items);

            Button place = Get<Button>(form, "btnPlaceOrder");
            // Place stays disabled until action, symbol and quantity are filled.
            Assert.IsFalse(place.Enabled);
            FillTicket(form, "Buy", "AA", "100");
            Assert.IsTrue(place.Enabled && Get<Button>(form, "btnStageOrder").Enabled);
            // Choosing Limit changes the time-in-force choices and disables Place until a price is
            // entered.
            order.SelectedItem = "Limit";
            CollectionAssert.AreEqual(new[] { "Day", "GTC" }, tif.Items);
            Assert.IsFalse(place.Enabled, "a limit order needs a price");
            Get<TextBox>(form, "numTradePrice").Text = "27.5";
            order.SelectedItem = "Stop";
            // Switching to Stop leaves the entered price text as it is.
            Assert.AreEqual("27.5", Get<TextBox>(form, "numTradePrice").Text, "the order type keeps the price's cents");
            order.SelectedItem = "Limit";
            // A limit of 27 is at or above AA's last price of 26.98, so this order fills when
            // placed.
            Get<TextBox>(form, "numTradePrice").Text = "27";
            Assert.IsTrue(place.Enabled);

            // Leaving the symbol box loads the quote into the Last, Bid and Ask labels.
            Harness.Call(form, "txtTradeSymbol_Leave", form, EventArgs.Empty);
            Assert.AreEqual("Last: $" + 26.98 + " Bid: $" + 26.97 + " Ask: $" + 26.99,
                string.Join(" ", new[] { "lblLast", "lblBid", "lblAsk" }.Select(l => Get<Label>(form, l).Text)));
            StringAssert.Contains(new DateTime(2026, 11, 13).ToShortDateString(), Get<Label>(form, "lblAsOf").Text);

            // The placed order and the staged one both count as orders, but only the staged one
            // stays active because the placed limit order fills.
            Harness.Click(form, "btnPlaceOrder");
            Harness.Click(form, "btnStageOrder");
            Assert.AreEqual("Orders: 2", Status(form, "statusOrders"));
            Assert.AreEqual("Active Orders: 1", Status(form, "statusActive"));

            // Docking down moves the trade panel to the bottom, and a restart keeps it there.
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
            // Expects exactly one order row, carrying account, action, quantity, symbol, order
            // type, route, time in force and fill status.
            string[] orderRow = OrdersAlertsForm.Instance.Rows.Single();
            CollectionAssert.IsSubsetOf(new[] { "P1000-01", "Buy", "100", "AA", "Market", "Auto", "Day", "Filled at " + 26.98.ToString("N2") }, orderRow);
            Harness.Click(form, "btnAcctsPositions");
            // Cash falls by 100 × 26.98 = 2698, to 97,302.00. Cash and positions are separate
            // rows, each with empty cells for the other's fields.
            CollectionAssert.Contains(AccountsPositionsForm.Instance.Rows.ToList(), new[] { "P1000-01", (100000 - 2698.0).ToString("N2"), "", "" });
            CollectionAssert.Contains(AccountsPositionsForm.Instance.Rows.ToList(), new[] { "P1000-01", "", "AA", "100" });

            // Clicking the orders status item, or the accounts button again, activates the window
            // already open instead of opening another.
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
            // Selling the same 100 shares at the same price closes the position and brings cash
            // back to 100000.
            FillTicket(form, "Sell", "AA", "100");
            Harness.Click(form, "btnPlaceOrder");
            Assert.IsEmpty(account.Positions);
            Assert.AreEqual(100000, account.Cash, 0.001);

            // A short sale is recorded as a negative quantity.
            FillTicket(form, "Short", "GE", "10");
            Harness.Click(form, "btnPlaceOrder");
            Assert.AreEqual(-10, account.Positions["GE"]);
            // A symbol without data is rejected at once and leaves no active order.
            FillTicket(form, "Buy", "ZZZ", "10");
            Harness.Click(form, "btnPlaceOrder");
            StringAssert.StartsWith("Rejected: No data for symbol ZZZ", MainModule.Instance.TradeManager.Alerts.Last().Status);
            Assert.AreEqual("Active Orders: 0", Status(form, "statusActive"));

            FillTicket(form, "Buy", "AA", "100");
            Get<ComboBox>(form, "cmbTradeOrder").SelectedItem = "Limit";
            // A buy limit of 1, below the last close, stays working and counts as active without
            // creating a position.
            Get<TextBox>(form, "numTradePrice").Text = "1";
            Harness.Click(form, "btnPlaceOrder");
            Assert.AreEqual("Working", MainModule.Instance.TradeManager.Alerts.Last().Status, "a limit below the last close waits");
            Assert.IsFalse(account.Positions.ContainsKey("AA"));
            Assert.AreEqual("Active Orders: 1", Status(form, "statusActive"));
            // Placing again at 27 fills at the quote price of 26.98, not at the limit price.
            Get<TextBox>(form, "numTradePrice").Text = "27";
            Harness.Click(form, "btnPlaceOrder");
            Assert.AreEqual("Filled at " + 26.98.ToString("N2"), MainModule.Instance.TradeManager.Alerts.Last().Status);

            // A second login click signs out, so the next order is rejected with a status message.
            Harness.Click(form, "btnLogin");
            Harness.Click(form, "btnPlaceOrder");
            Assert.AreEqual("Rejected: not signed in", MainModule.Instance.TradeManager.Alerts.Last().Status);
        }

        [Test]
        public void AccountTradeTypesFollowTheAccountAndAction()
        {
            MainForm form = Harness.Start();
            Harness.Click(form, "btnLogin");
            AccountTypeSelector selector = Get<AccountTypeSelector>(form, "accountTypeSelector");
            // The type starts as Cash and follows the action: a short sets Short, and a staged
            // order keeps that type.
            Assert.AreEqual("Cash", selector.Text);
            FillTicket(form, "Short", "GE", "10");
            Assert.AreEqual("Short", selector.Text);
            Harness.Click(form, "btnStageOrder");
            Assert.AreEqual("Short", MainModule.Instance.TradeManager.Alerts.Last().AccountTradeType);

            // Changing account and action makes the selector work out the type again; this
            // combination leaves it blank.
            Get<ComboBox>(form, "cmbAccount").SelectedItem = "P1000-02";
            Get<ComboBox>(form, "cmbTradeAction").SelectedItem = "Cover";
            Assert.AreEqual("", selector.Text, "a cash account cannot cover");
        }

        [Test]
        public void WealthSignalsShowsTheAccountTradeTypesAfterSignIn()
        {
            MainForm form = Harness.Start();
            Harness.Click(form, "mniWealthSignals");
            // The signals list stays empty until sign-in supplies the account trade types.
            Assert.IsEmpty(WealthSignalsForm.Instance.Rows);
            Harness.Click(form, "btnLogin");
            CollectionAssert.Contains(WealthSignalsForm.Instance.Rows.ToList(), new[] { "Buy", "Cash, Margin" });
        }

        [Test]
        public void SoftwareUpgradeSaysTheVersionIsCurrent()
        {
            MainForm form = Harness.Start();
            Harness.Click(form, "mniSoftwareUpgrade");
            // Exactly one dialog must be shown, and it must say the product is current.
            StringAssert.Contains("The installed version of " + Application.ProductName + " is current.", Harness.Dialogs.Single());
        }

        private static ToolStripItem Ticker(MainForm form, string symbol)
        {
            // Finds ticker items by the symbol in their Tag; Single requires exactly one item per
            // symbol.
            return Get<StatusStrip>(form, "status").Items.Cast<ToolStripItem>().Single(i => (string)i.Tag == symbol);
        }

        [Test]
        public void ClickingTheProviderConnectsAndShowsTheTicker()
        {
            MainForm form = Harness.Start();
            // Clicking the provider label connects the Local Quotes provider and shows the status
            // in green.
            Harness.Click(form, "statusStreamingProvider");
            Assert.AreEqual("Local Quotes", Status(form, "statusStreamingProvider"));
            Assert.AreEqual("(Connected)", Status(form, "statusStreamingStatus"));
            Assert.AreEqual(Color.Green, Get<ToolStripItem>(form, "statusStreamingStatus").ForeColor);
            // One timer tick refreshes the tickers: a fall shows the signed change in red, and a
            // rise shows a "+" in green.
            Harness.Call(form, "timerStreamingSymbols_Tick", form, EventArgs.Empty);
            Assert.AreEqual(".DJI " + 43106.38.ToString("N2") + " (" + (-431.37).ToString("N2") + ")", Ticker(form, ".DJI").Text);
            Assert.AreEqual(Color.Red, Ticker(form, ".DJI").ForeColor);
            Assert.AreEqual(".IXIC " + 19070.36.ToString("N2") + " (+" + 102.18.ToString("N2") + ")", Ticker(form, ".IXIC").Text);
            Assert.AreEqual(Color.Green, Ticker(form, ".IXIC").ForeColor);
        }

        [Test]
        public void SymbolsOffAndOnUnsubscribeAndResubscribe()
        {
            MainForm form = Harness.Start();
            Harness.Click(form, "statusStreamingProvider");
            StreamingQuoteManager streamer = Get<StreamingQuoteManager>(form, "streamer");
            // A fresh quote is ready right after connecting; turning symbols off drops the last
            // quotes.
            Assert.IsTrue(streamer.FreshQuoteReady);
            Harness.Click(form, "statusStreamingSymbolsOff");
            Assert.IsNull(streamer.GetLastQuote(".SPX"));
            // Pumping with 1200 gives the streaming timers time to run, and no fresh quote may
            // arrive while symbols are off.
            Harness.Pump(1200);
            Assert.IsFalse(streamer.FreshQuoteReady, "no quotes while off");
            // Turning symbols back on resubscribes them, and a quote for .SPX is available again
            // at once.
            Harness.Call(form, "statusStreamingSymbolsOn_Click", form, EventArgs.Empty);
            Assert.AreEqual(6169.48, streamer.GetLastQuote(".SPX").Price);
        }

        [Test]
        public void DisconnectStopsStreamingAndReconnectRestoresIt()
        {
            MainForm form = Harness.Start();
            Harness.Click(form, "btnLogin");
            Harness.Click(form, "mniNewChart");
            ChartForm chart = form.ActiveChartWindow;
            // Sets up everything that streaming touches: a streaming chart, a quote window with GE
            // and the accounts window.
            chart.IsStreaming = true;
            Harness.Click(form, "mniNewQuote");
            QuotesForm quotes = (QuotesForm)form.ActiveMdiChild;
            Get<TextBox>(quotes, "_txtSymbol").Text = "GE";
            Harness.Click(quotes, "_btnAdd");
            Harness.Click(form, "btnAcctsPositions");
            Assert.AreEqual("(Connected)", Status(form, "statusStreamingStatus"));

            // Signing out disconnects streaming, turns the status red, stops chart streaming and
            // empties the accounts list.
            Harness.Click(form, "btnLogin");
            Assert.AreEqual("(Disconnected)", Status(form, "statusStreamingStatus"));
            Assert.AreEqual(Color.Red, Get<ToolStripItem>(form, "statusStreamingStatus").ForeColor);
            Assert.IsFalse(chart.IsStreaming);
            Assert.IsEmpty(AccountsPositionsForm.Instance.Rows);
            // Blanks the quote cell, so the value checked after reconnecting must have been
            // written again.
            Get<ListView>(quotes, "List").Items[0].SubItems[1].Text = "";

            // Signing in alone does not reconnect; clicking the provider does, which restarts
            // chart streaming and refills the quote and account rows.
            Harness.Click(form, "btnLogin");
            Harness.Click(form, "statusStreamingProvider");
            Assert.AreEqual("(Connected)", Status(form, "statusStreamingStatus"));
            Assert.IsTrue(chart.IsStreaming);
            Assert.AreEqual(189.34.ToString("N2"), quotes.Rows.Single()[1]);
            Assert.AreEqual(2, AccountsPositionsForm.Instance.Rows.Count());
        }

        [Test]
        public void QuoteWindowShowsQuotesOfAddedSymbolsAndIsListed()
        {
            MainForm form = Harness.Start();
            // With GE in the ticket, adding GE to the quote window must also show its last price
            // on the ticket.
            Get<TextBox>(form, "txtTradeSymbol").Text = "GE";
            Harness.Click(form, "mniNewQuote");
            QuotesForm quotes = (QuotesForm)form.ActiveMdiChild;
            Get<TextBox>(quotes, "_txtSymbol").Text = "GE";
            Harness.Click(quotes, "_btnAdd");
            CollectionAssert.AreEqual(new[] { "GE", 189.34.ToString("N2"), "+2.83" }, quotes.Rows.Single().Take(3));
            Assert.AreEqual("Last: $" + 189.34, Get<Label>(form, "lblLast").Text);

            // Each quote window gets a dropdown item tagged with that window and named after its
            // symbols, and clicking the item activates the window.
            ToolStripItem item = Get<ToolStripDropDownButton>(form, "dropdownQuotes").DropDownItems.Cast<ToolStripItem>().Single(i => i.Tag == quotes);
            Assert.AreEqual("Quotes: GE", item.Text);
            // A quote window opened by hand is returned for Manual mode but not for Auto.
            Assert.AreNotSame(quotes, form.GetQuoteForm(AutoTradingMode.Auto));
            Assert.AreSame(quotes, form.GetQuoteForm(AutoTradingMode.Manual));
            item.PerformClick();
            Harness.Pump();
            Assert.AreSame(quotes, form.ActiveMdiChild);
        }

        [Test]
        public void ChartStreamingFollowsQuotesUntilSymbolOrScaleChanges()
        {
            MainForm form = Harness.Start();
            Harness.Click(form, "mniNewChart");
            ChartForm chart = form.ActiveChartWindow;
            ComboBox symbol = Get<ComboBox>(form, "cmbSymbol");
            symbol.Text = "AA";
            Harness.Click(form, "btnGo");
            int last = chart.Bars.Count - 1;
            // Overwrites the last close, so the check can see the quote replace it once streaming
            // turns on.
            chart.Bars.Close[last] = 20;
            Get<CheckBox>(chart, "_chkStreaming").Checked = true;
            Assert.AreEqual(26.98, chart.Bars.Close[last], "the quote updates the last bar");
            Assert.AreEqual("(Connected)", Status(form, "statusStreamingStatus"));

            // Loading another symbol stops streaming, and a scale change after streaming restarts
            // stops it again.
            symbol.Text = "GE";
            Harness.Click(form, "btnGo");
            Assert.IsFalse(chart.IsStreaming);
            chart.IsStreaming = true;
            form.ChangeScale(BarScale.Weekly, 0);
            Assert.IsFalse(chart.IsStreaming);
        }
    }
}
