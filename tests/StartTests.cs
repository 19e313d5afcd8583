/*
 * Checks the main window's start, the saving of its layout across starts, the View and Window
 * menus, and how the active child window sets the data panel. A restart is simulated with
 * Harness.Start(false), which keeps the previous start's data folder, so the settings written on
 * exit or close are read back.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NUnit.Framework;
using WealthLab;

namespace WealthLabPro.Tests
{
    public class StartTests
    {
        [Test]
        public void StartOpensMainWindowAndExitSavesPlacementForNextStart()
        {
            MainForm form = Harness.Start();
            Rectangle screen = Screen.PrimaryScreen.Bounds;
            // On a first start the window must be 40 pixels narrower and 80 pixels shorter than
            // the primary screen.
            Assert.AreEqual(screen.Width - 40, form.Width);
            Assert.AreEqual(screen.Height - 80, form.Height);
            StringAssert.StartsWith(MainModule.Instance.AuthProvider.ApplicationName, form.Text);
            foreach (string bar in new[] { "menuMain", "toolbar", "toolbarNav", "toolbarDrawing", "pnlTree", "status" })
                Assert.IsTrue(Harness.Get<Control>(form, bar).Visible, bar);
            Assert.IsNotNull(HomeForm.Instance, "ShowHomePage is on by default");
            Assert.AreSame(form, HomeForm.Instance.MdiParent);

            // The window is set to normal before its bounds are set, so these bounds are the ones
            // the next start must restore.
            form.WindowState = FormWindowState.Normal;
            form.SetBounds(20, 30, 700, 500);
            Harness.Get<Panel>(form, "pnlTree").Width = 222;
            // A chart is opened before Exit, so Exit must close it along with the main window and
            // leave no form open.
            form.CreateChartWindow(false);
            Harness.Click(form, "mniExit");
            Assert.IsTrue(form.IsDisposed);
            Assert.AreEqual(0, Application.OpenForms.Count);

            // Started again on the same data folder; the saved bounds and the tree panel width
            // must come back.
            form = Harness.Start(false);
            Assert.AreEqual(new Rectangle(20, 30, 700, 500), form.Bounds);
            Assert.AreEqual(222, Harness.Get<Panel>(form, "pnlTree").Width);
        }

        [Test]
        public void ViewMenuTogglesAreSavedAndRestored()
        {
            MainForm form = Harness.Start();
            // Each row pairs a View menu item with the bar or panel it shows; clicking the item
            // must hide that bar.
            string[,] toggles =
            {
                { "mniViewNavBar", "toolbarNav" }, { "mniViewToolbar", "toolbar" }, { "mniViewDataPanel", "pnlTree" },
                { "mniViewDrawingBar", "toolbarDrawing" }, { "mniViewStatusBar", "status" }
            };
            for (int i = 0; i < toggles.GetLength(0); i++)
            {
                Harness.Click(form, toggles[i, 0]);
                Assert.IsFalse(Harness.Get<Control>(form, toggles[i, 1]).Visible, toggles[i, 1]);
            }
            Harness.Click(form, "mniNavIcons");
            Assert.AreEqual(ToolStripItemDisplayStyle.ImageAndText, Harness.Get<ToolStripItem>(form, "btnHome").DisplayStyle);
            Assert.IsTrue(Harness.Get<Panel>(form, "pnlTrade").Visible, "ShowTradeTicket is on by default");
            Harness.Click(form, "mniViewTradeTicket");
            // CloseAll ends the session as a closed process would, so the next Start reads what
            // this session saved.
            Harness.CloseAll();

            form = Harness.Start(false);
            for (int i = 0; i < toggles.GetLength(0); i++)
            {
                // After the restart each menu item must be unchecked and its bar still hidden.
                Assert.IsFalse(Harness.Get<ToolStripMenuItem>(form, toggles[i, 0]).Checked, toggles[i, 0]);
                Assert.IsFalse(Harness.Get<Control>(form, toggles[i, 1]).Visible, toggles[i, 1]);
            }
            Assert.IsTrue(Harness.Get<ToolStripMenuItem>(form, "mniNavIcons").Checked);
            Assert.IsFalse(Harness.Get<Panel>(form, "pnlTrade").Visible);
            // Logging in must keep a hidden trade ticket hidden while its button turns to Log Out;
            // showing the ticket again must also survive a restart.
            Harness.Click(form, "btnLogin");
            Assert.IsFalse(Harness.Get<Panel>(form, "pnlTrade").Visible, "signing in keeps a hidden ticket hidden");
            Assert.AreEqual("Log Out", Harness.Get<Button>(form, "btnLoginTradeTicket").Text);
            Harness.Click(form, "mniViewTradeTicket");
            Harness.CloseAll();
            form = Harness.Start(false);
            Assert.IsTrue(Harness.Get<Panel>(form, "pnlTrade").Visible);
        }

        [Test]
        public void WindowMenuArrangesChildWindows()
        {
            MainForm form = Harness.Start();
            // The home window is closed so that only the two charts are arranged.
            HomeForm.Instance.Close();
            Form first = form.CreateChartWindow(false), second = form.CreateChartWindow(false);
            // Vertical tiling must put the two charts side by side, horizontal tiling must stack
            // them, and cascading must offset them both ways.
            Harness.Click(form, "mniTileVertically");
            Assert.AreEqual(first.Top, second.Top);
            Assert.AreNotEqual(first.Left, second.Left);
            Harness.Click(form, "mniTileHorizontally");
            Assert.AreEqual(first.Left, second.Left);
            Assert.AreNotEqual(first.Top, second.Top);
            Harness.Click(form, "mniCascade");
            Assert.AreNotEqual(first.Left, second.Left);
            Assert.AreNotEqual(first.Top, second.Top);
        }
    
        [Test]
        public void ChildBroughtForwardSetsTheDataPanel()
        {
            MainForm form = Harness.Start();
            ChartForm first = form.CreateChartWindow(true);
            form.SelectTreeNode(first.DataSource, "GE");
            form.CreateChartWindow(false);
            // The symbol loaded last, IBM, goes to the second chart, which is now the active one.
            form.SelectTreeNode(first.DataSource, "IBM");
            Harness.Pump();
            Assert.AreEqual("IBM", form.Symbol);
            // Bringing the first chart forward must make it active and set the data panel back to
            // its symbol, GE.
            first.BringToFront();
            Harness.Pump();
            Assert.AreSame(first, form.ActiveChartWindow);
            Assert.AreEqual("GE", form.Symbol);
        }
    }
}
