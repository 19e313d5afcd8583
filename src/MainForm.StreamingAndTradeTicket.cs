/*
 * Handles the main window's streaming status, parameter sliders, status-bar quote ticker and trade
 * ticket panel. The streaming provider calls Connect, Disconnect and StatusUpdate, which run
 * StreamingConnected, StreamingDisconnected and StreamingStatus on the UI thread through Invoke.
 * Those methods share _streamingConnected and _streamingSymbols, and they pass connects and
 * disconnects on to the open MDI child windows. In the trade ticket, changing the route, action or
 * order type reloads the combo boxes that depend on it, keeping the old selection where it is
 * still offered. Each of those three handlers ends by calling enablePlaceButtons, which decides
 * whether an order can be placed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using WealthLab;
using WealthLab.Indicators;

using WealthLabPro.Properties;


using log4net;

using System.Net;
using System.Diagnostics.CodeAnalysis;

using PreEmptive.Attributes;

namespace WealthLabPro
{
	/// <summary>
	/// Main Dialog for the WealthLab Pro user interface.
	/// </summary>
	public partial class MainForm : System.Windows.Forms.Form, IItemTracker<ChartForm>, IItemTracker<QuotesForm>, IConnectionStatus, INotifier
	{
	

        /// <summary>
        /// Each entry in the chart-window dropdown carries its ChartForm in Tag. Clicking an entry
        /// raises that form, and setting Normal restores it whether it was minimized or maximized.
        /// </summary>
        private void ChartWindowDropDown_Click(object sender, EventArgs e)
		{
			ToolStripMenuItem item = sender as ToolStripMenuItem;

            ChartForm form = (ChartForm)item.Tag;
            form.BringToFront();
            form.WindowState = FormWindowState.Normal;
        }
		/// <summary>
		/// Works the same way as the chart dropdown, but the Tag holds a QuotesForm.
		/// </summary>
		private void QuoteWindowDropDown_Click(object sender, EventArgs e)
		{
			ToolStripMenuItem item = sender as ToolStripMenuItem;
			QuotesForm form = (QuotesForm)item.Tag;

            form.BringToFront();
            form.WindowState = FormWindowState.Normal;
        }


		/// <summary>
		/// Runs only when the active MDI child supplies a strategy and a script. The strategy
		/// itself must save first, and a false result from SaveStrategy stops the handler before
		/// any parameter values are written. After a save the dirty flag is cleared, the label goes
		/// back to the normal color and both parameter links are disabled.
		/// </summary>
		private void linkSaveParams_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
            if (ActiveMdiChild is IWealthScriptProvider)
            {
                IWealthScriptProvider form = ActiveMdiChild as IWealthScriptProvider;
                if (form != null)
                {
                    if (form.Strategy == null || form.WealthScript == null)
                        return;
                    if (form.SaveStrategy() == false)
                        return;

                    MainModule.Instance.Strategies.SaveParameterValues(form.Strategy, form.WealthScript);
                    form.ParametersNeedSave = false;
                    lblParameters.ForeColor = SystemColors.ControlText;
                    EnableSaveParameters(form.ParametersNeedSave);
                }
            }
		}

		/// <summary>
		/// Loads the saved parameter values. If none were stored, each parameter falls back to its
		/// script default. The sliders are then rebuilt from the restored values.
		/// </summary>
		private void linkResetParams_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
            if (ActiveMdiChild is IWealthScriptProvider)
            {
                IWealthScriptProvider form = ActiveMdiChild as IWealthScriptProvider;

                if (form != null)
                {
                    if (MainModule.Instance.Strategies.LoadStrategyParameters(form.Strategy, form.WealthScript) == false)
                    {
                        // No param/slider layout data saved.  Just use the script-defaults
                        foreach (StrategyParameter param in form.WealthScript.Parameters)
                        {
                            param.Reset();
                        }
                    }
                    form.ParametersNeedSave = false;
                    BuildParameterSliders();

                }
            }
            // This rerun happens whenever a chart window is active, even if the active child was
            // not a script provider and nothing was reset.
            if (ActiveChartWindow != null)
            {
                btnGo.PerformClick();
            }
        }

		/// <summary>
		/// Fills the panel and then draws a one-pixel border. Width - 1 and Height - 1 keep the
		/// right and bottom edges of the border inside the client area. The using blocks dispose
		/// the pen and the brush.
		/// </summary>
		private void pnlParamBase_Paint(object sender, PaintEventArgs e)
		{
			Pen pen = new Pen(Color.FromArgb(167, 166, 170));
			Brush brush = new SolidBrush(pnlParamBase.BackColor);
			using (brush)
			{
				e.Graphics.FillRectangle(brush, 0, 0, pnlParamBase.Width, pnlParamBase.Height);
			}
			using (pen)
			{
				e.Graphics.DrawRectangle(pen, 0, 0, pnlParamBase.Width - 1, pnlParamBase.Height - 1);
			}
		}

        /// <summary>
        /// Invoke is synchronous and runs StreamingConnected on the UI thread. Passing false means
        /// the child windows are not reconnected. Unlike the overload below, this one leaves
        /// cancelledOrDisconnected unchanged.
        /// </summary>
        public void Connect()
		{
			this.Invoke(new StreamingConnectedCallback(StreamingConnected), false);
		}

        /// <summary>
        /// The flag is cleared only after the UI update has finished on the UI thread.
        /// </summary>
        public void Connect(bool reconnect)
        {
            this.Invoke(new StreamingConnectedCallback(StreamingConnected), reconnect);
            cancelledOrDisconnected = false;
        }

        /// <summary>
        /// Once closingEventFired is set, the UI update is skipped. The disconnect is still
        /// recorded in cancelledOrDisconnected either way.
        /// </summary>
        public void Disconnect()
		{
			if (!closingEventFired)
				this.Invoke(new StreamingDisconnectedCallback(StreamingDisconnected));
            cancelledOrDisconnected = true;
		}

		/// <summary>
		/// Marshals the update to StreamingStatus on the UI thread, because provider callbacks may
		/// arrive on other threads.
		/// </summary>
		public void StatusUpdate(ConnStatus status, int StatusCode, string Message)
		{
			this.Invoke(new StreamingStatusCallback(StreamingStatus), status, StatusCode, Message);
		}

		/// <summary>
		/// Shows the provider name and a green status as plain text. StreamingDisconnected turns
		/// these same labels into red links that start a reconnect when clicked.
		/// </summary>
		private void StreamingConnected(bool reconnect)
		{
			statusStreamingProvider.Text = MainModule.Instance.StreamingProvider.FriendlyName;
			statusStreamingProvider.Image = Resources.Streaming;
			statusStreamingProvider.Visible = true;
			statusStreamingProvider.ForeColor = Color.Black;

			statusStreamingProvider.IsLink = false;
			statusStreamingProvider.LinkBehavior = LinkBehavior.NeverUnderline;

			statusStreamingStatus.Text = "(Connected)";
			statusStreamingStatus.ForeColor = Color.Green;
			statusStreamingStatus.Visible = true;
			statusStreamingStatus.IsLink = false;
			statusStreamingStatus.LinkBehavior = LinkBehavior.NeverUnderline;

			_streamingConnected = true;
			// Only the first main form runs the ticker timer and loads the ticker symbols from
			// settings, with a built-in default list.
			if (IsFirstMainForm)
			{
				timerStreamingSymbols.Enabled = true;
				string symbolList = MainModule.Instance.Settings.Get("StreamingSymbols", ".DJI,.IXIC,.SPX");
				string[] symbols = symbolList.Split(',');
				// Splitting an empty string gives one empty element, not none. For example,
				// "".Split(',') gives [""], so a blank or all-space setting is replaced with a
				// zero-length array.
				if (symbolList.Trim() == "")
					symbols = new string[0];
				UpdateStreamingSymbols(symbols);
			}

			// The Off label is the one shown while ticker symbols are streaming; clicking it
			// unsubscribes them.
			statusStreamingSymbolsOff.Visible = true;
            statusStreamingSymbolsOn.Visible = false;

            // On a reconnect, charts reconnect only if they were disconnected while streaming.
            // Quote windows and account windows are always reconnected.
            if (reconnect)
            {
                foreach (Form form in this.MdiChildren)
                {
                    if (form is ChartForm)
                    {
                        ChartForm chartForm = form as ChartForm;
                        // if the ChartForm was connected (w/ optional Streaming) then reconnect
                        // otherwise just leave it alone
                        if (chartForm.DisconnectedWhileStreaming)
                            chartForm.Connect(true);

                        // Assigning false and then true makes the IsStreaming setter go through
                        // both transitions, instead of assigning a value that is already set.
                        if (chartForm.IsStreaming)  // reset streaming checkbox state (since it was probably auto-off'ed during a previous disconnect)
                        {
                            chartForm.IsStreaming = false;
                            chartForm.IsStreaming = true;
                        }

                    }

                    if (form is QuotesForm)
                    {
                        QuotesForm qform = form as QuotesForm;
                        qform.Connect(true);
                    }

                    if (form is AccountsPositionsForm)
                    {
                        AccountsPositionsForm acctForm = form as AccountsPositionsForm;
                        acctForm.Connect(true);
                    }

                }
            
            }

		}

		/// <summary>
		/// Marks streaming as down and stops the ticker timer on the first main form. The provider
		/// and status labels become red, underlined links, and their click handlers call
		/// ConnectStreaming.
		/// </summary>
		private void StreamingDisconnected()
		{
			_streamingConnected = false;
			if (IsFirstMainForm)
				timerStreamingSymbols.Enabled = false;

			statusStreamingStatus.Text = "(Disconnected)";
			statusStreamingProvider.Image = Resources.StreamingDisconnect;
			statusStreamingStatus.ForeColor = Color.Red;
			statusStreamingStatus.IsLink = true;
			statusStreamingStatus.LinkBehavior = LinkBehavior.AlwaysUnderline;

			statusStreamingProvider.ForeColor = Color.Red;
			statusStreamingProvider.IsLink = true;
			statusStreamingProvider.LinkBehavior = LinkBehavior.AlwaysUnderline;

			// Unsubscribe everyone from the streamer
			foreach (string streamingSymbol in _streamingSymbols)
				streamer.Unsubscribe(streamingSymbol);
			// After each ticker symbol is unsubscribed, the list is emptied. The On label then has
			// nothing to resubscribe until the list is filled again.
			_streamingSymbols.Clear();
			// Charts are disconnected and have streaming turned off, and account windows are
			// disconnected. Quote windows are left as they are.
			foreach (Form form in this.MdiChildren)
			{
				if (form is ChartForm)
				{
					ChartForm chartForm = form as ChartForm;
				    chartForm.Disconnect();
					chartForm.IsStreaming = false;
				}

				if (form is AccountsPositionsForm)
				{
					AccountsPositionsForm acctForm = form as AccountsPositionsForm;
					acctForm.Disconnect();
				}

			}
		}

		/// <summary>
		/// Connected shows green, Connecting shows olive, and any other status shows red.
		/// </summary>
		private void StreamingStatus(ConnStatus status, int statusCode, string message)
		{
			switch (status)
			{
				case ConnStatus.Connected:
					statusStreamingStatus.ForeColor = Color.Green;
					break;
				case ConnStatus.Connecting:
					statusStreamingStatus.ForeColor = Color.Olive;
					break;
				default:
					statusStreamingStatus.ForeColor = Color.Red;
					break;
			}

			// A nonzero code is put in front of the message. For example, code 10 with "Timeout"
			// shows "10: Timeout", while code 0 leaves the message as it is.
			if (statusCode != 0)
				message = "" + statusCode + ": " + message;

			statusStreamingStatus.Text = message;
		}

		#region Workspaces



		/// <summary>
		/// ItemDrag fires only after the mouse has moved, so the node is looked up at the point
		/// recorded in MouseDown rather than the current position.
		/// </summary>
		private void treeDataSources_ItemDrag(object sender, ItemDragEventArgs e)
		{
			TreeNode node;

			node = treeDataSources.GetNodeAt(_treeX, _treeY);

			if (node != null)
				treeDataSources.DoDragDrop(node, DragDropEffects.Copy);
		}

		private void treeDataSources_DragOver(object sender, DragEventArgs e)
		{
			e.Effect = DragDropEffects.Copy;
		}

		private void treeDataSources_MouseDown(object sender, MouseEventArgs e)
		{
			_treeX = e.X;
			_treeY = e.Y;
		}

		/// <summary>
		/// Creates the Workspaces folder under DataPath if it does not exist, then writes
		/// Default.ws there. The confirmation appears only if SaveWorkspace returns true.
		/// </summary>
		private void mniSetDefaultWorkspace_Click(object sender, EventArgs e)
		{
			string path = MainModule.Instance.DataPath + @"\Workspaces";
			if (!Directory.Exists(path))
				Directory.CreateDirectory(path);
			if (SaveWorkspace(path + @"\Default.ws"))
				MessageBox.Show("Default Workspace saved");
		}

		#endregion

		/// <summary>
		/// A new scale is rejected only when the provider cannot update at that scale and the
		/// current data cannot be converted to it either. On rejection the control goes back to
		/// PreviousDataScale and ChangeScale is not called. For example, a bar interval of 5 puts
		/// "5 " before the scale name in the message, while an interval of 0 leaves the prefix out.
		/// </summary>
		private void scale_ScaleChanged(object sender, EventArgs e)
		{
			if (DataSource != null)
			{
				bool  supported = DataSource.Provider.SupportsDynamicUpdate(scale.DataScale.Scale);
				bool convertable = DataSource.BarDataScale.CanConvertTo(scale.DataScale) ;
				if ( supported == false && convertable == false) {
					var msg = string.Format( "{0}{1} data scales are not supported by the data provider: {2}",
						scale.DataScale.BarInterval != 0 ? scale.DataScale.BarInterval.ToString() + " " : "",
						scale.DataScale.Scale,
						DataSource.Provider.FriendlyName );
					MessageBox.Show( msg, Application.ProductName );
					scale.DataScale = scale.PreviousDataScale;
					return;
				}
			}

			ChangeScale(scale.DataScale.Scale, scale.DataScale.BarInterval );

		}

		/// <summary>
		/// Requires an active chart. After a Yes, its editor code becomes the template, and its
		/// strategy references are stored under TemplateReferences, but only when a strategy is
		/// loaded.
		/// </summary>
		private void mniSetTemplate_Click(object sender, EventArgs e)
		{
			ChartForm form = ActiveChartWindow;
			if (form == null) return;

			if (MessageBox.Show("Do you want the code that is currently in the Editor window to be used whenever a new Strategy window is created?", "Set Default Template Code", MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				MainModule.Instance.StrategyTemplateCode = form.EditorCode;
				// Also remember the references of the active chart
				if (form.Strategy != null)
				{
					MainModule.Instance.Settings.Set("TemplateReferences", form.Strategy.References);
					MainModule.Instance.SaveSettings();
				}
				MessageBox.Show("Template Code was set");
			}
		}

		/// <summary>
		/// Slider moves are ignored while the active chart is busy. A single-symbol chart reruns at
		/// once through btnGo, unless no symbol is set, in which case only the optimizer views
		/// refresh. A multi-symbol chart is not rerun; it shows linkRerun instead. Any exception
		/// raised while handling the change is discarded.
		/// </summary>
		private void paramSliders_SliderValueChanged(object sender, EventArgs e)
		{
		    if (ActiveChartWindow != null && ActiveChartWindow.IsBusy)
		    {
		        return;
		    }

			ParameterSlider paramSlider = (ParameterSlider)sender;
			StrategyParameter param = paramSlider.Parameter;
			try
			{
				if (ActiveChartWindow != null)
				{
                    if (ActiveChartWindow.MultiSymbolMode == false)
                    {
                        if (this.Symbol == "")
                        {
                            ActiveChartWindow.RefreshOptimizerViews();
                            return;
                        }

                        ActiveChartWindow.ParametersNeedSave = true;
                        if (MainModule.Instance.Settings.Get("SoundsParameters", true) == true)
                            MainModule.Instance.PlaySound(Resources.shortbep, false);
                        ActiveChartWindow.SliderValueChanging = true;
                        btnGo.PerformClick();
                    }

                    // Both chart modes reach this block, so the parameters turn red and the save
                    // and reset links are enabled.
                    if (ActiveChartWindow != null)
                    {
                        if (ActiveChartWindow.MultiSymbolMode)
                            linkRerun.Visible = true;
                        ActiveChartWindow.ParametersNeedSave = true;
                        lblParameters.ForeColor = Color.Red;
                        EnableSaveParameters(true);
                        ActiveChartWindow.RefreshOptimizerViews();
                    }
				}
                else if (ActiveMdiChild is IWealthScriptProvider)// if a backtest window (like AccountReport) is active, still record and enable the change for Params
                {
                    (ActiveMdiChild as IWealthScriptProvider).ParametersNeedSave = true;
                    if (MainModule.Instance.Settings.Get("SoundsParameters", true) == true)
                        MainModule.Instance.PlaySound(Resources.shortbep, false);
                    lblParameters.ForeColor = Color.Red;
                    EnableSaveParameters(true);
                }
			}

			catch
			{
			}
            
		}

		/// <summary>
		/// The Save and Reset links are always enabled or disabled together.
		/// </summary>
		private void EnableSaveParameters(bool value)
		{
			linkSaveParams.Enabled = value;
			linkResetParams.Enabled = value;
		}


        #region Commands

        /// <summary>
        /// Linear scale used in renderer/charts
        /// </summary>
        private void btnLinear_Click(object sender, EventArgs e)
        {
            // MainModule's Renderer holds the application-wide setting, and each ChartForm has its
            // own Renderer. Only the active chart's renderer is changed, so other open charts keep
            // their current scale.
            MainModule.Instance.Renderer.LogScale = false;
            btnLinear.Checked = true;
            btnLog.Checked = false;

            // update the Active chart window - if any
            ChartForm chartForm = ActiveChartWindow;
            if (chartForm != null)
            {
                chartForm.Renderer.LogScale = false;
                chartForm.RefreshChart();
            }
        }

        /// <summary>
        /// Log scale used in renderer/charts
        /// </summary>
        private void btnLog_Click(object sender, EventArgs e)
        {
            // This mirrors btnLinear_Click. The two buttons act like radio buttons, so exactly one
            // of them stays checked.
            MainModule.Instance.Renderer.LogScale = true;
            btnLinear.Checked = false;
            btnLog.Checked = true;

            // update the Active chart window - if any
            var chartForm = ActiveChartWindow;
            if (chartForm != null)
            {
                chartForm.Renderer.LogScale = true;
                chartForm.RefreshChart();
            }
        }

		private void timerStreamingSymbols_Tick(object sender, EventArgs e)
		{
			// The timer does nothing until the streamer reports a fresh quote.
			if (!streamer.FreshQuoteReady) return;
			foreach (ToolStripItem item in status.Items)
			{
				// Status-bar items that have a Tag are the ticker labels, and the Tag holds the
				// symbol string.
				if (item.Tag != null && item is ToolStripStatusLabel)
				{
					ToolStripStatusLabel label = item as ToolStripStatusLabel;
					string streamingSymbol = (string)item.Tag;
					LegacyQuote quote = streamer.GetLastQuote(streamingSymbol);
					if (quote != null)
					{
						// With no previous close, only the price is shown. Otherwise the change is
						// shown with an explicit sign. For example, a price of 101.5 against 100
						// gives "SYM 101.50 (+1.50)" in green. An unchanged price gives "+0.00"
						// and keeps the last color.
						if (quote.PreviousClose != 0)
						{
							double change = quote.Price - quote.PreviousClose;
							string changeStr = change.ToString("N2");
							if (change >= 0)
								changeStr = "+" + changeStr;
							if (quote.Price > quote.PreviousClose)
								label.ForeColor = Color.Green;
							else if (quote.Price < quote.PreviousClose)
								label.ForeColor = Color.Red;
							label.Text = streamingSymbol + " " + quote.Price.ToString("N2") + " (" + changeStr + ")";
						}
						else
							label.Text = streamingSymbol + " " + quote.Price.ToString("N2");
					}
				}
			}
		}


		/// <summary>
		/// Only one symbol manager is kept. If it already exists, its MDI parent and then the
		/// manager itself are raised; otherwise a new one is created as a child of this form.
		/// </summary>
		private void symbolInfoManagerToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (SymbolManagerForm.Instance != null)
			{
				SymbolManagerForm.Instance.MdiParent.BringToFront();
				SymbolManagerForm.Instance.BringToFront();
				SymbolManagerForm.Instance.WindowState = FormWindowState.Normal;
			}
			else
			{
				SymbolManagerForm symbolManager = new SymbolManagerForm();
				symbolManager.MdiParent = this;
				symbolManager.Show();
			}
		}

		private void statusOrders_Click(object sender, EventArgs e)
		{
			OpenOrderManager();
		}

		private void linkRerun_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			btnGo.PerformClick();
		}

		private void statusMessage_Click(object sender, EventArgs e)
		{
			statusMessage.Text = "";
		}

		/// <summary>
		/// Clicking starts a connection only when a provider exists and is not connected. This form
		/// is passed to ConnectStreaming.
		/// </summary>
		private void statusStreamingProvider_Click(object sender, EventArgs e)
		{
            WealthLab.StreamingDataProvider provider = MainModule.Instance.StreamingProvider;
            if (provider != null && provider.IsConnected == false)
            {
                provider.ConnectStreaming(this);
            }			
		}

		/// <summary>
		/// Does the same as clicking the provider label, because both labels become links on
		/// disconnect.
		/// </summary>
		private void statusStreamingStatus_Click(object sender, EventArgs e)
		{
            WealthLab.StreamingDataProvider provider = MainModule.Instance.StreamingProvider;

            if (provider != null && provider.IsConnected == false)
            {
                provider.ConnectStreaming(this);
            }
		}

		/// <summary>
		/// This one-shot timer turns itself off first. _resettingTree is true only while the
		/// selection is being set, and the finally block clears it even if FindNode throws.
		/// </summary>
		private void timerResetTree_Tick(object sender, EventArgs e)
		{
			timerResetTree.Enabled = false;
			_resettingTree = true;
			try
			{
				treeDataSources.SelectedNode = treeDataSources.FindNode(_resetChartForm.DataSource, _resetChartForm.Symbol);
			}
			finally
			{
				_resettingTree = false;
			}
		}

		/// <summary>
		/// The symbol list is kept after unsubscribing, so the On label can subscribe the same
		/// symbols again.
		/// </summary>
		private void statusStreamingSymbolsOff_Click(object sender, EventArgs e)
		{
			foreach (string streamingSymbol in _streamingSymbols)
				streamer.Unsubscribe(streamingSymbol);
			statusStreamingSymbolsOff.Visible = false;
			statusStreamingSymbolsOn.Visible = true;
		}

		private void statusStreamingSymbolsOn_Click(object sender, EventArgs e)
		{
            // Does nothing while a provider exists but is disconnected. When there is no provider,
            // the symbols are still subscribed.
            if (MainModule.Instance.StreamingProvider != null && !MainModule.Instance.StreamingProvider.IsConnected)
                return;

			foreach (string streamingSymbol in _streamingSymbols)
				streamer.Subscribe(streamingSymbol);
			statusStreamingSymbolsOn.Visible = false;
			statusStreamingSymbolsOff.Visible = true;
		}

		private void mniLanguageGuide_Click(object sender, EventArgs e)
		{
			// The guide file is expected in the same folder as the executable.
			string guidePath = Path.GetDirectoryName(Application.ExecutablePath) + @"\WealthScriptGuide.chm";
			if (File.Exists(guidePath))
			{
				Help.ShowHelp(this, guidePath);
			}
			else
			{
				MessageBox.Show("The WealthScript Language Guide is not currently available.  Please check back in a subsequent release.", 
                    "WealthScript Language Guide", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		private void mniSoftwareUpgrade_Click(object sender, EventArgs e)
		{
			// A visible download label means an upgrade download is already running, so no new
			// check is started.
			if (statusSoftwareDownload.Visible)
			{
				MessageBox.Show(this, "A software upgrade download is in progress.", Application.ProductName);
			}
			else
			{
				if (MainModule.Instance.AuthProvider.DoUpgradeCheck() == false)
				{
					MessageBox.Show(this, "The installed version of " + Application.ProductName  + " is current.", Application.ProductName);
				}
			}
		}

		private void auth_OnInstallerDownloadComplete(object sender, AsyncCompletedEventArgs e)
		{
			statusSoftwareDownload.Visible = false;
            statusDownloadProgressBar.Visible = false;
		}

		/// <summary>
		/// Each progress event shows the label and the bar, and sets the bar to ProgressPercentage
		/// (0 to 100). The completion handler above hides them again.
		/// </summary>
		private void auth_OnInstallerDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			statusSoftwareDownload.Visible = true;
            statusDownloadProgressBar.Visible = true;
			statusDownloadProgressBar.ProgressBar.Value = e.ProgressPercentage;
		}

		private void mniPrint_Click(object sender, EventArgs e)
		{
			// Pending messages are processed before printing. Each supported child type then uses
			// its own Print method; any other active window type prints nothing.
			Application.DoEvents();
			if (ActiveMdiChild != null)
			{
				if (ActiveMdiChild is ChartForm)
				{
					ChartForm chartForm = ActiveChartWindow;
					if (chartForm != null)
						chartForm.Print();
				}
				else if (ActiveMdiChild is AccountsPositionsForm)
				{
					AccountsPositionsForm form = ActiveMdiChild as AccountsPositionsForm;
					if (form != null)
						form.Print();
				}
				else if (ActiveMdiChild is OrdersAlertsForm)
				{
					OrdersAlertsForm form = ActiveMdiChild as OrdersAlertsForm;
					if (form != null)
						form.Print();
				}
				else if (ActiveMdiChild is StrategyCenterForm)
				{
					StrategyCenterForm form = ActiveMdiChild as StrategyCenterForm;
					if (form != null)
						form.Print();
				}
				else if (ActiveMdiChild is QuotesForm)
				{
					QuotesForm form = ActiveMdiChild as QuotesForm;
					if (form != null)
						form.Print();
				}
				else if (ActiveMdiChild is StrategyRanking)
				{
					StrategyRanking form = ActiveMdiChild as StrategyRanking;
					if (form != null)
						form.Print();
				}
			}
		}

		#endregion

		#region Trade Ticket

		/// <summary>
		/// Place and Stage build the same alert. They differ only in the second argument to
		/// AddAlert: true for Place, false for Stage.
		/// </summary>
		private void btnTradePlace_Click(object sender, EventArgs e)
		{
			Alert alert = CreateTradeTicketAlert();
			MainModule.Instance.TradeManager.AddAlert(alert,true,false);
		}

		private void btnStageOrder_Click(object sender, EventArgs e)
		{
			Alert alert = CreateTradeTicketAlert();
			MainModule.Instance.TradeManager.AddAlert(alert, false, false);
		}

		/// <summary>
		/// The current route, action and TIF are remembered before the lists are rebuilt. TIFs are
		/// loaded first, using the order type that was selected before the order list is rebuilt.
		/// The old TIF is kept if it is still offered; otherwise the first one is chosen, and an
		/// empty list leaves no TIF selected.
		/// </summary>
		private void cmbTradeRoute_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Dynamically load the TIFs based on the given Route
			if (MainModule.Instance.BrokerProvider != null)
			{
				BrokerProvider provider = MainModule.Instance.BrokerProvider;
				string keepRoute = cmbTradeRoute.Text;
				string keepAction = cmbTradeAction.Text;
				string keepTIF = cmbTradeTIF.Text;

				cmbTradeTIF.Items.Clear();
				IList<string> tifs = provider.TifsAllowed(cmbAccount.Text, cmbTradeRoute.Text, cmbTradeOrder.Text);
				foreach (string TIF in tifs)
					cmbTradeTIF.Items.Add(TIF);
				cmbTradeTIF.SelectedIndex = cmbTradeTIF.Items.IndexOf(keepTIF);
				if (cmbTradeTIF.SelectedIndex == -1)
					if (cmbTradeTIF.Items.Count > 0)
						cmbTradeTIF.SelectedIndex = 0;

				// Load Order types (could change with a different route)
				string keepOrder = cmbTradeOrder.Text;
				// Market, Limit and Stop are added only if the route allows them, followed by any
				// extended types the provider allows for this account, route and action.
				cmbTradeOrder.Items.Clear();
				if (provider.AllowOrderTypeForRoute(keepRoute, OrderType.Market))
					cmbTradeOrder.Items.Add("Market");
				if (provider.AllowOrderTypeForRoute(keepRoute, OrderType.Limit))
					cmbTradeOrder.Items.Add("Limit");
				if (provider.AllowOrderTypeForRoute(keepRoute, OrderType.Stop))
					cmbTradeOrder.Items.Add("Stop");

				IList<string> extendedOrderTypes = provider.ExtendedOrderTypesAllowed( cmbAccount.Text, keepRoute, keepAction);
				foreach (string orderType in extendedOrderTypes)
					cmbTradeOrder.Items.Add(orderType);

				// IndexOf returns -1 when the previous order type is no longer offered, and the
				// selection then falls back to the first entry.
				cmbTradeOrder.SelectedIndex = cmbTradeOrder.Items.IndexOf(keepOrder);
				if (cmbTradeOrder.SelectedIndex == -1)
					cmbTradeOrder.SelectedIndex = 0;
			}

			enablePlaceButtons(this, e);
		}

		private void btnDockDown_Click(object sender, EventArgs e)
		{
			pnlTrade.Dock= DockStyle.Bottom;
			btnDockDown.Visible = false;
			btnDockUp.Visible = true;
			// The position is saved to settings. Only the button that moves the ticket to the
			// other edge stays visible.
			MainModule.Instance.Settings.Set("TradeTicketDockBottom", true);
		}

		private void btnDockUp_Click(object sender, EventArgs e)
		{
			pnlTrade.Dock = DockStyle.Top;
			btnDockUp.Visible = false;
			btnDockDown.Visible = true;
			MainModule.Instance.Settings.Set("TradeTicketDockBottom", false);
		}

		/// <summary>
		/// Applies a dock position with the same button visibility as the dock buttons, but does
		/// not write to settings.
		/// </summary>
		private void SetTradeTicketDockState(bool bottom)
		{
			if (bottom)
				pnlTrade.Dock = DockStyle.Bottom;
			else
				pnlTrade.Dock = DockStyle.Top;

			btnDockDown.Visible = !bottom;
			btnDockUp.Visible = bottom;
		}

		/// <summary>
		/// Keeps the menu check, the panel and both toolbar buttons in the same state.
		/// </summary>
		private void SetTradeTicketState(bool isVisible)
		{
			mniViewTradeTicket.Checked = isVisible;
			pnlTrade.Visible = mniViewTradeTicket.Checked;
			btnTradeTicket.Checked = pnlTrade.Visible;
			btnTrade.Checked = pnlTrade.Visible;
		}


		/// <summary>
		/// Fetches a quote only when a broker provider exists. Errors from GetQuote are discarded,
		/// and a missing quote or an empty symbol resets the labels to their bare captions. With no
		/// broker provider, the labels keep their current text.
		/// </summary>
		private void txtTradeSymbol_Leave(object sender, EventArgs e)
		{
			Cursor saveCursor = this.Cursor;
			this.Cursor = Cursors.WaitCursor;
			// Reload the quote based on the Quote for the given symbol
			if (MainModule.Instance.BrokerProvider != null)
			{
				if (txtTradeSymbol.Text.Length > 0)
				{
					Quote quote = null;
					try
					{
						quote = MainModule.Instance.BrokerProvider.GetQuote(txtTradeSymbol.Text);
					}
					catch { }
					if (quote != null)
					{
						lblLast.Text = "Last: $" + quote.Price.ToString();
						lblBid.Text = "Bid: $" + quote.Bid.ToString();
						lblAsk.Text = "Ask: $" + quote.Ask.ToString();
						lblAsOf.Text = "As of " + quote.TimeStamp.ToShortDateString() + " " + quote.TimeStamp.ToLongTimeString();
					}
					else
					{
						lblLast.Text = "Last: ";
						lblBid.Text = "Bid: ";
						lblAsk.Text = "Ask: ";
						lblAsOf.Text = "As of ";
					}

				}
				else
				{
					lblLast.Text = "Last: ";
					lblBid.Text = "Bid: ";
					lblAsk.Text = "Ask: ";
					lblAsOf.Text = "As of ";
				}
			}
			this.Cursor = saveCursor;
		}

		/// <summary>
		/// Can be called from any thread. Calls made off the UI thread are marshaled through
		/// Invoke.
		/// </summary>
		public void UpdateTradeTicketQuote(Quote quote)
		{
			if (this.InvokeRequired)
				this.Invoke(new UpdateTradeTicketQuoteCallback(UpdateTradeTicketQuoteCallbackThreadSafe), quote);
			else
				UpdateTradeTicketQuoteCallbackThreadSafe(quote);
		}

		public void UpdateTradeTicketQuoteCallbackThreadSafe(Quote quote)
		{

			// Quotes for any symbol other than the exact text in the symbol box are ignored.
			if (txtTradeSymbol.Text == quote.Symbol)
			{
				lblLast.Text = "Last: $" + quote.Price.ToString();
				lblBid.Text = "Bid: $" + quote.Bid.ToString();
				lblAsk.Text = "Ask: $" + quote.Ask.ToString();
				lblAsOf.Text = "As of " + quote.TimeStamp.ToShortDateString() + " " + quote.TimeStamp.ToLongTimeString();
			}
		}

		/// <summary>
		/// The extended order types depend on the action, so the order list is rebuilt here. TIFs
		/// are not reloaded by this handler. The account trade type selector is then reset for the
		/// new action.
		/// </summary>
		private void cmbTradeAction_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Dynamically change the possible order types, based on current routes for the new Action
			if (MainModule.Instance.BrokerProvider != null)
			{
				BrokerProvider provider = MainModule.Instance.BrokerProvider;
				string keepRoute = cmbTradeRoute.Text;
				string keepAction = cmbTradeAction.Text;
				string keepOrder = cmbTradeOrder.Text;

				cmbTradeOrder.Items.Clear();
				if (provider.AllowOrderTypeForRoute(keepRoute, OrderType.Market))
					cmbTradeOrder.Items.Add("Market");
				if (provider.AllowOrderTypeForRoute(keepRoute, OrderType.Limit))
					cmbTradeOrder.Items.Add("Limit");
				if (provider.AllowOrderTypeForRoute(keepRoute, OrderType.Stop))
					cmbTradeOrder.Items.Add("Stop");
				
				IList<string> extendedOrderTypes = provider.ExtendedOrderTypesAllowed( cmbAccount.Text, keepRoute, keepAction);
				foreach (string orderType in extendedOrderTypes)
					cmbTradeOrder.Items.Add(orderType);
				
				cmbTradeOrder.SelectedIndex = cmbTradeOrder.Items.IndexOf(keepOrder);
				if (cmbTradeOrder.SelectedIndex == -1)
					cmbTradeOrder.SelectedIndex = 0;

				accountTypeSelector.InitAccountTradeType(cmbAccount.Text, cmbTradeAction.Text);
			}

			enablePlaceButtons(this, e);
		}

		/// <summary>
		/// Every field must be selected or filled in. The price must be above zero unless the order
		/// is Market; for example, a Limit order at price 0 stays disabled, while a Market order at
		/// price 0 is enabled.
		/// </summary>
		private void enablePlaceButtons(object sender, EventArgs e)
		{
			bool enable = false;
			// Check for valid fields
			// Qty>0 and Unit price > 0 (if not market)
			if (cmbAccount.SelectedIndex >= 0 && txtTradeSymbol.Text != "" && cmbTradeAction.SelectedIndex >= 0)
			{
				if (numTradeQty.Value > 0)
				{
					if (cmbTradeOrder.SelectedIndex >= 0 && (cmbTradeOrder.Text == "Market" || numTradePrice.Value > 0))
					{
						if (cmbTradeRoute.SelectedIndex >= 0)
						{
							if (cmbTradeTIF.SelectedIndex >= 0)
							{
								enable = true;
							}
						}
					}
				}
			}
			btnPlaceOrder.Enabled = enable;
			btnStageOrder.Enabled = enable;

			// The price box is disabled for Market orders, matched by the item text "Market".
			numTradePrice.Enabled = cmbTradeOrder.Text != "Market";
		}

		/// <summary>
		/// TIFs are reloaded for the new order type, keeping the previous TIF where it is still
		/// offered.
		/// </summary>
		private void cmbTradeOrder_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (MainModule.Instance.BrokerProvider != null)
			{
				BrokerProvider provider = MainModule.Instance.BrokerProvider;
				string route = cmbTradeRoute.Text;
				string tif = cmbTradeTIF.Text;

				cmbTradeTIF.Items.Clear();
				IList<string> tifs = provider.TifsAllowed(cmbAccount.Text, cmbTradeRoute.Text, cmbTradeOrder.Text);
				foreach (string TIF in tifs)
					cmbTradeTIF.Items.Add(TIF);
				cmbTradeTIF.SelectedIndex = cmbTradeTIF.Items.IndexOf(tif);
				if (cmbTradeTIF.SelectedIndex == -1)
					if (cmbTradeTIF.Items.Count > 0)
						cmbTradeTIF.SelectedIndex = 0;

				// Query the provider for the extendedOrderType - may support Fractional shares (decimal quantities)
				string orderType = cmbTradeOrder.Text;
				// Order types that allow decimals let the quantity box take decimal input; otherwise
				// whole numbers only.
				if (provider.AllowDecimalsForExtendedOrderType(orderType))
					numTradeQty.InputType = CtrlLib.NumEdit.NumEditType.Decimal;
				else
				{
					// The (int) cast truncates toward zero, so a quantity of 2.7 becomes "2" when
					// the order type allows only whole numbers.
					numTradeQty.InputType= CtrlLib.NumEdit.NumEditType.Number;
					// If the Control had a decimal value, then round it off before show it
					if (numTradeQty.Value != (decimal)(int)numTradeQty.Value)
						numTradeQty.Text = ((int)numTradeQty.Value).ToString();
				}				
			}

			enablePlaceButtons(this, e);
		}

		private void btnTradeTicket_CheckStateChanged(object sender, EventArgs e)
		{
			if (btnTradeTicket.Checked)
				btnTradeTicket.Text = "Hide Trade Ticket";
			else
				btnTradeTicket.Text = "Show Trade Ticket";
		}


		/// <summary>
		/// The menu text becomes the file name. Every '&amp;' is removed because it marks a menu
		/// mnemonic, so "&amp;Trading" loads Trading.ws from _workspaceFolder.
		/// </summary>
		private void WorkspaceMenuItemClick(object sender, EventArgs e)
		{
			ToolStripMenuItem item = sender as ToolStripMenuItem;
			string workspaceFile = _workspaceFolder + "\\" + item.Text.Replace("&","") + ".ws";
			LoadWorkspace(workspaceFile);
		}
		#endregion

	}
}
