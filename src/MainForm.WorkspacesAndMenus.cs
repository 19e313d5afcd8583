/*
 * Implements the workspace window's menu, toolbar, data-tree and trade-ticket handlers. Selections
 * in the data tree flow to the active chart or strategy-ranking window, and the toolbar is then
 * refreshed for that data source. Workspaces are saved as a flat text file: two trade-ticket
 * lines, an optional data-window line, then per child window a Type, Bounds, Version and ItemCount
 * header followed by that many raw items. LoadWorkspace reads that layout back in the same order.
 * Closing is coordinated through a workspace count and the main-form flag, so only the main form
 * prompts and shuts down streaming and authentication.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Reflection.Emit;
using System.Security.Permissions;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.ServiceModel.Syndication;
using Fidelity.Components;

using WealthLab;
using WealthLab.Indicators;
using PreEmptive.Attributes;

namespace WealthLabPro
{
  public partial class MainForm : Form, IItemTracker<ChartForm>, IItemTracker<QuotesForm>, IConnectionStatus, INotifier
  {
    private void mniTileVertically_Click(object sender, EventArgs e)
    {
      LayoutMdi(MdiLayout.TileVertical);
    }

    /// <summary>
    /// Selecting a data source clears the symbol box. An idle active chart gets the new source, and
    /// is switched to its DataSet tab unless it runs a Custom strategy. Without an idle chart, only
    /// the bar scale is remembered for the next chart. Multi-symbol controls are then shown, since
    /// a whole source rather than one symbol is now chosen.
    /// </summary>
    private void treeDataSources_DataSourceSelected(object sender, DataSourceEventArgs e)
    {
      btnGo.Enabled = true;
      cmbSymbol.Text = "";

      // The ranking window receives an empty symbol here, meaning the source as a whole.
      if (ActiveMdiChild is StrategyRanking)
      {
        StrategyRanking sr = ActiveMdiChild as StrategyRanking;
        sr.UpdateDataSource(e.DataSource, "");
        UpdateToolBarForDataSource();
      }

      ChartForm chartFrm = ActiveChartWindow;
      if ((chartFrm != null) && !chartFrm.IsBusy)
      {
        chartFrm.DataSourceSelected(e.DataSource);
        UpdateToolBarForDataSource();
        if (chartFrm.Strategy == null || chartFrm.Strategy.StrategyType != StrategyType.Custom)
        {
          chartFrm.SelectTab("DataSet");
        }
        // The optimization's run count depends on the data set, so it is recomputed after the
        // switch.
        if (chartFrm.Optimization != null)
          chartFrm.Optimization.UpdateRunsRequired();
      }
      else
        BarDataScale = e.DataSource.BarDataScale;
      ShowMultiSymbolControls(true);
    }

    internal void SelectFirstDataSource()
    {
      // Assumes the tree has at least one root node; with none, indexing Nodes throws.
      treeDataSources.SelectedNode = treeDataSources.Nodes[0];
    }

    /// <summary>
    /// Pushes a chosen symbol into the symbol box, the active chart and a strategy-ranking window,
    /// then tells the other charts. Returns at once while _resettingTree is set, so selections
    /// raised during a tree reset are not treated as user picks.
    /// </summary>
    private void treeDataSources_SymbolSelected(object sender, DataSourceSymbolEventArgs e)
    {
      if (_resettingTree)
        return;

      btnGo.Enabled = true;
      cmbSymbol.Text = e.Symbol;

      ChartForm chartFrm = ActiveChartWindow;
      if ((chartFrm != null) && !chartFrm.IsBusy)
      {
        // Streaming is stopped before the chart switches symbol, so live data for the old symbol
        // is not mixed into the new one.
        chartFrm.ResetStreaming();

        chartFrm.SymbolSelected(e.DataSource, e.Symbol);
        if (chartFrm.AbortedRequest)
        {
          // allow the error dialog to appear before re-loading the tree
          Application.DoEvents();

          // avoid a Forms focus bug in .NET
          _resetChartForm = chartFrm;
          // On an aborted request the tree reload is deferred to the timer, and the chart is
          // parked in _resetChartForm for it. The early return also skips the ranking update and
          // the chart notifications below.
          timerResetTree.Enabled = true;
          return;
        }
        else
        {
          UpdateToolBarForDataSource();
          linkRerun.Visible = false;

          if (chartFrm.Optimization != null)
            chartFrm.Optimization.UpdateRunsRequired();
        }
      }
      else
        BarDataScale = e.DataSource.BarDataScale;

      if (ActiveMdiChild is StrategyRanking)
      {
        StrategyRanking sr = ActiveMdiChild as StrategyRanking;
        // A busy ranking window keeps its current data; only the toolbar is refreshed.
        if (!sr.IsBusy)
          sr.UpdateDataSource(e.DataSource, e.Symbol);
        UpdateToolBarForDataSource();
      }

      NotifyChartsOfSymbolChange();
      ShowMultiSymbolControls(false);
    }

    /// <summary>
    /// Forwards the flag to the active chart; does nothing when no chart is active.
    /// </summary>
    private void ShowMultiSymbolControls(bool b)
    {
      ChartForm chartFrm = ActiveChartWindow;
      if (chartFrm != null)
      {
        chartFrm.ShowMultiSymbolControls(b);
      }
    }

    /// <summary>
    /// Derives the flag from the tree. Controls show only when a root-level node (a data source) is
    /// selected and the symbol box is empty. A selected symbol node at level 1 yields false.
    /// </summary>
    private void ShowMultiSymbolControls()
    {
      if (treeDataSources.SelectedNode == null)
        return;
      bool b = treeDataSources.SelectedNode.Level == 0 && cmbSymbol.Text == string.Empty;
      ShowMultiSymbolControls(b);
    }

    private void cmbSymbol_DropDownClosed(object sender, EventArgs e)
    {
      // SelectedIndex is -1 when the list closes without a choice, so nothing is run in that case.
      int idx = cmbSymbol.SelectedIndex;
      if (idx >= 0)
      {
        cmbSymbol.Text = (string)cmbSymbol.Items[idx];
        btnGo.PerformClick();
      }
    }

    private void cmbSymbol_KeyPress(object sender, KeyPressEventArgs e)
    {
      // Upper-cases every typed character in place, so symbols entered by hand match the
      // upper-case form.
      e.KeyChar = Convert.ToChar(e.KeyChar.ToString().ToUpper());
    }

    /// <summary>
    /// Runs after closing has been allowed. Only the main form saves its own window settings; every
    /// workspace saves the tree width. The tree is unregistered from data-source notifications. The
    /// count is decremented before the menus are refreshed, so the remaining forms see the new
    /// total.
    /// </summary>
    private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
    {
      if (_isMainForm)
        MainModule.Instance.Settings.Set(this, "MainForm");
      MainModule.Instance.Settings.Set("DataTreeWidth", pnlTree.Width);
      MainModule.Instance.DataSources.UnregisterObserver(treeDataSources);
      Interlocked.Decrement(ref _mainFormCount);
      UpdateCloseWorkspaceMenu();
    }

    private void mniCloseWorkspace_Click(object sender, EventArgs e)
    {
      Close();
    }

    /// <summary>
    /// Walks every open workspace form. Close Workspace is shown only on non-main forms, and only
    /// while more than one workspace is counted; once one is left it disappears everywhere.
    /// </summary>
    private void UpdateCloseWorkspaceMenu()
    {
      foreach (Form f in Application.OpenForms)
      {
        if (f is MainForm)
        {
          MainForm mf = f as MainForm;
          mf.mniCloseWorkspace.Visible = (_mainFormCount > 1)
            && !mf._isMainForm;
        }
      }
    }

    /// <summary>
    /// Only the main form can veto closing, and only while other workspaces are open. If it
    /// proceeds, it marks closingEventFired, disconnects any connected streaming provider and
    /// closes the authentication provider. Secondary workspaces close without these steps.
    /// </summary>
    [Teardown]
    private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
    {
      if (_isMainForm)
      {
        if (_mainFormCount > 1 && !AllowExit())
        {
          e.Cancel = true;
          return;
        }
      }

      if (_isMainForm)
      {
        closingEventFired = true;
        StreamingDataProvider prov = MainModule.Instance.StreamingProvider;
        if (prov != null && prov.IsConnected)
          prov.DisconnectStreaming(this);

        AuthenticationProvider authProv = MainModule.Instance.AuthProvider;
        if (authProv != null)
          authProv.Close();
      }
    }

    /// <summary>
    /// A hard exit or a single workspace skips the prompt; otherwise the user must answer Yes to
    /// let the main form, and with it the others, close.
    /// </summary>
    private bool AllowExit()
    {
      if (_hardExit)
        return true;
      if (_mainFormCount == 1)
        return true;

      return MessageBox.Show("Close all Workspaces and shut down Wealth-Lab?",
        "Exit Wealth-Lab", MessageBoxButtons.YesNo) == DialogResult.Yes;
    }

    private void mniOpenStrategy_Click(object sender, EventArgs e)
    {
      OpenStrategyExplorer();
    }

    private void mniNewBuilder_Click(object sender, EventArgs e)
    {
      CreateNewStrategyWindow(false);
    }

    #region **** Workspace Management ****

    private void mniSaveWorkspace_Click(object sender, EventArgs e)
    {
      dlgSaveWorkspace.InitialDirectory = _workspaceFolder;
      if (dlgSaveWorkspace.ShowDialog() == DialogResult.Cancel)
        return;
      SaveWorkspace(dlgSaveWorkspace.FileName);
    }

    /// <summary>
    /// Builds the workspace file in memory and writes it in one call. Returns false after showing
    /// the error when validation or writing throws. The loader depends on the exact order Type,
    /// Bounds, Version, ItemCount, items; it copies items verbatim.
    /// </summary>
    private bool SaveWorkspace(string fileName)
    {
      List<string> items = new List<string>();
      List<string> windowItems = new List<string>();

      // Dock state is stored as Yes/No, e.g. a bottom-docked ticket gives "TradeTicketBottom=Yes".
      string s = "TradeTicketBottom=";
      if (pnlTrade.Dock == DockStyle.Bottom)
        s += "Yes";
      else
        s += "No";
      items.Add(s);

      s = "TradeTicketState=";
      if (pnlTrade.Visible)
        s += "Yes";
      else
        s += "No";
      items.Add(s);

      if (DataWindowForm.Instance != null)
      {
        // Bounds are stored as "x,y,width,height", e.g. "10,20,400,300".
        string bounds = DataWindowForm.Instance.Location.X.ToString() + ","
          + DataWindowForm.Instance.Location.Y.ToString() + ","
          + DataWindowForm.Instance.Size.Width.ToString() + ","
          + DataWindowForm.Instance.Size.Height.ToString();
        items.Add("DataWindow=" + bounds);
      }

      // Children that do not implement IWorkspace are left out of the file entirely.
      foreach (Form childForm in MdiChildren)
      {
        if (childForm is IWorkspace)
        {
          items.Add("Type=" + childForm.GetType().Name);
          string bounds = childForm.Location.X.ToString() + ","
            + childForm.Location.Y.ToString() + ","
            + childForm.Size.Width.ToString() + ","
            + childForm.Size.Height.ToString();
          items.Add("Bounds=" + bounds);

          IWorkspace wndForm = childForm as IWorkspace;
          // One list is reused for every child; clearing it keeps one window's items out of the
          // next window's ItemCount.
          windowItems.Clear();
          int version = wndForm.SaveWorkspaceItems(windowItems);
          items.Add("Version=" + version.ToString());
          items.Add("ItemCount=" + windowItems.Count.ToString());
          foreach (string item in windowItems)
            items.Add(item);
        }
      }

      String[] lines = items.ToArray();
      try
      {
        FileNameValidator.ValidateFileName(fileName);
        System.IO.File.WriteAllLines(fileName, lines);
        return true;
      }
      catch (Exception exc)
      {
        MessageBox.Show(exc.Message);
        return false;
      }
    }

    private void mniLoadWorkspace_Click(object sender, EventArgs e)
    {
      dlgOpenWorkspace.InitialDirectory = _workspaceFolder;
      if (dlgOpenWorkspace.ShowDialog() == DialogResult.Cancel)
        return;

      string fn = dlgOpenWorkspace.FileName;
      // A forced collection is run before reading, in case a lock on the file is still held.
      GC.Collect();
      LoadWorkspace(fn);
    }

    /// <summary>
    /// Reads the whole file first, so a read error leaves the current windows untouched. It then
    /// closes all children and rebuilds them line by line. Trade-ticket and data-window lines are
    /// matched by prefix. Any other line starts a window block, whose four header lines and
    /// ItemCount items are all consumed even when the window is not created. That keeps ptr aligned
    /// with the next block.
    /// </summary>
    private void LoadWorkspace(string fileName)
    {
      cancelledOrDisconnected = false;

      string[] lines;
      try
      {
        lines = System.IO.File.ReadAllLines(fileName);
      }
      catch (Exception exc)
      {
        MessageBox.Show(exc.Message);
        return;
      }

      // Counting down keeps i valid, because MdiChildren is read afresh on every access and
      // shrinks as each window closes.
      for (int i = MdiChildren.Length - 1; i >= 0; i--)
        MdiChildren[i].Close();
      // The data-window button is clicked here when one is open, so a DataWindow line later starts
      // from no instance.
      if (DataWindowForm.Instance != null)
        btnDataWindow.PerformClick();

      List<string> windowItems = new List<string>();
      int ptr = 0;
      while (ptr < lines.Length)
      {
        if (lines[ptr].StartsWith("TradeTicketBottom="))
        {
          // Contains is used rather than an equality test, so any value with "Yes" in it counts as
          // true.
          SetTradeTicketDockState(lines[ptr].Contains("Yes"));
          ptr++;
        }
        else if (lines[ptr].StartsWith("TradeTicketState="))
        {
          SetTradeTicketState(lines[ptr].Contains("Yes"));
          ptr++;
        }

        else if (lines[ptr].StartsWith("DataWindow="))
        {
          // Each of the four parts must parse before the window is opened. If any fails, the line
          // is still consumed and no data window is shown.
          string s = stripWorkspaceItem(lines[ptr++]);
          string[] split = s.Split(',');
          Rectangle r = new Rectangle();
          int iTemp;
          if (Int32.TryParse(split[0], out iTemp))
          {
            r.X = iTemp;
            if (Int32.TryParse(split[1], out iTemp))
            {
              r.Y = iTemp;
              if (Int32.TryParse(split[2], out iTemp))
              {
                r.Width = iTemp;
                if (Int32.TryParse(split[3], out iTemp))
                {
                  r.Height = iTemp;
                  btnDataWindow.PerformClick();
                  if (DataWindowForm.Instance != null)
                    DataWindowForm.Instance.SetBounds(r.X, r.Y, r.Width, r.Height);
                }
              }
            }
          }
        }
        
        else
        {
          // header
          string childFormType = stripWorkspaceItem(lines[ptr++]);
          string s = stripWorkspaceItem(lines[ptr++]);
          Rectangle r = new Rectangle();
          string[] split = s.Split(',');
          r.X = int.Parse(split[0]);
          r.Y = int.Parse(split[1]);
          r.Width = int.Parse(split[2]);
          r.Height = int.Parse(split[3]);
          // Malformed Bounds, Version or ItemCount values throw from int.Parse here; unlike the
          // DataWindow line, they are not checked with TryParse.
          int version = int.Parse(stripWorkspaceItem(lines[ptr++]));
          int itemCount = int.Parse(stripWorkspaceItem(lines[ptr++]));

          // copy items to its own local list
          windowItems.Clear();
          // With ItemCount=3, the next three lines are copied as-is and ptr ends on the following
          // header.
          while (itemCount-- > 0)
            windowItems.Add(lines[ptr++]);

          // instantiate possible child form types
          Form newForm = null;
          IWorkspace wndForm = null;
          // Matches the saved class name. Unknown names, or a refused form, leave newForm null, so
          // that block's items are dropped.
          switch (childFormType)
          {
            case "ChartForm":
              newForm = CreateChartWindow(false);
              break;
            case "HomeForm":
              newForm = new HomeForm();
              break;
            case "DataManagerForm":
              newForm = new DataManagerForm();
              break;
            case "StrategyCenterForm":
              // Only one strategy monitor may exist across workspaces, so an existing one causes
              // this block to be skipped with a message.
              if (StrategyCenterForm.Instance != null)
              {
                MessageBox.Show("There is a Strategy Monitor already open, cannot open one in this Workspace window");
                break;
              }
              newForm = new StrategyCenterForm();
              break;
            case "QuotesForm":
              newForm = new QuotesForm();
              break;
            case "AccountsPositionsForm":
              // A failed login skips the form; continue is safe because this block's lines were
              // already consumed.
              if (!MainModule.Instance.Authenticate())
                continue;
              newForm = new AccountsPositionsForm();
              break;
            case "OrdersAlertsForm":
              newForm = new OrdersAlertsForm();
              break;
            case "StrategyRanking":
              newForm = new StrategyRanking();
              break;
            case "DataWindowForm":
              newForm = new DataWindowForm();
              break;

            default:
              break;
          }

          if (newForm != null)
            wndForm = newForm as IWorkspace;

          if ((newForm != null) && (wndForm != null))
          {
            newForm.MdiParent = this;
            newForm.Show();
            // Bounds are applied after Show, once the form is an MDI child.
            newForm.SetBounds(r.X, r.Y, r.Width, r.Height);
            if (newForm is ChartForm)
            {
              ChartForm cf = newForm as ChartForm;
              if (cf.IsStreaming)
                cf.ResetStreaming();

              // When cancelledOrDisconnected is set, the chart's tenth item is overwritten with
              // "False" before the chart reads its items.
              if (cancelledOrDisconnected)
              {
                windowItems[9] = false.ToString();
              }
            }
            wndForm.LoadWorkspaceItems(windowItems, version);
            if (newForm is ChartForm)
            {
              ChartForm cf = newForm as ChartForm;
              treeDataSources.SelectSymbol(cf.DataSource, cf.Symbol);
              // After its items are restored, a chart is selected in the tree and its symbol
              // loaded, as if Go had been pressed.
              cf.GoButtonPressed(cf.Symbol, true);
            }
          }
        }
      }

      // The activation handler is called explicitly so the toolbar reflects the rebuilt active
      // window.
      if (ActiveMdiChild != null)
        // Triggers update for the instantiated window
        MainForm_MdiChildActivate(this, EventArgs.Empty);
    }

    /// <summary>
    /// Returns the text after the first '='. "Bounds=1,2,3,4" gives "1,2,3,4". With no '=', IndexOf
    /// gives -1 and the whole string is returned.
    /// </summary>
    private string stripWorkspaceItem(string s)
    {
      int idx = s.IndexOf('=');
      return s.Substring(idx + 1);
    }

    #endregion

    private void btnAcctsPositions_Click(object sender, EventArgs e)
    {
      // The positions window is single-instance and may belong to another workspace, so its owner
      // is raised first, then the window itself.
      if (AccountsPositionsForm.Instance != null)
      {
        AccountsPositionsForm.Instance.MyMainForm.BringToFront();

        AccountsPositionsForm.Instance.BringToFront();
        AccountsPositionsForm.Instance.WindowState = FormWindowState.Normal;
        return;
      }

      AccountsPositionsForm aw = new AccountsPositionsForm();
      aw.MdiParent = this;
      aw.Show();
    }

    /// <summary>
    /// Raises every chart; the last one in MdiChildren ends on top. A new chart is made only when
    /// none exists.
    /// </summary>
    private void btnCharts_Click(object sender, EventArgs e)
    {
      bool found = false;
      foreach (Form f in MdiChildren)
        if (f is ChartForm)
        {
          f.BringToFront();
          f.WindowState = FormWindowState.Normal;
          found = true;
        }

      if (!found)
        mniNewChart.PerformClick();
    }

    private void btnOrdersAlerts_Click(object sender, EventArgs e)
    {
      OpenOrderManager();
    }

    private void btnStrategyCenter_Click(object sender, EventArgs e)
    {
      OpenStrategyCenter();
    }

    private void btnStrategyRanking_Click(object sender, EventArgs e)
    {
      OpenStrategyRanking();
    }

    /// <summary>
    /// The wait cursor is restored in finally, so the early return for root or empty selections
    /// also restores it.
    /// </summary>
    private void treeDataSources_DoubleClick(object sender, EventArgs e)
    {
      Cursor c = treeDataSources.Cursor;
      treeDataSources.Cursor = Cursors.WaitCursor;

      try
      {
        TreeNode node = treeDataSources.SelectedNode;
        if (node == null || node.Level == 0)
          return;

        // With no chart, one is created and the symbol handler is called directly with the new
        // DataSource and node text, so the chart loads the symbol. An existing chart is only
        // switched to its Chart tab.
        if (ActiveChartWindow == null)
        {
          // create a new ChartForm
          CreateChartWindow(false);
          treeDataSources.SelectSymbol(DataSource, node.Text);
          treeDataSources_SymbolSelected(this, new DataSourceSymbolEventArgs(DataSource, node.Text));
        }
        else
          ActiveChartWindow.SelectTab("Chart");
      }
      finally
      {
        treeDataSources.Cursor = c;
      }
    }

    /// <summary>
    /// Sets toolbar visibility from item tags. ChartStyle-tagged items show only for "C" or "S". A
    /// "*" tag is always shown. Any other string tag is a set of letters, e.g. Tag "CS" is visible
    /// for tag "S" but not for "Q". Items without a tag are left alone. Later rules only hide items
    /// or mirror buttons.
    /// </summary>
    internal void ShowToolbarButtons(string tag)
    {
      foreach (ToolStripItem item in toolbar.Items)
      {
        if (item.Tag != null)
        {
          if (item.Tag is ChartStyle)
          {
            item.Visible = ((tag == "C") || (tag == "S"));
            continue;
          }

          string itemTags = item.Tag as string;
          if (itemTags != null)
          {
            if (itemTags == "*")
            {
              item.Visible = true;
              continue;
            }

            item.Visible = itemTags.Contains(tag);
          }
        }
      }
      // Save stays visible only for an active chart whose strategy exists and is not a Pattern.
      if (btnSave.Visible)
      {
        ChartForm chartFrm = ActiveChartWindow;
        if (chartFrm == null)
          btnSave.Visible = false;
        else if (chartFrm.Strategy == null)
          btnSave.Visible = false;
        else
          btnSave.Visible = !(chartFrm.Strategy.StrategyType == StrategyType.Pattern);
      }
      mniSaveStrategy.Visible = btnSave.Visible;
      mniSaveStrategyAs.Visible = btnSaveAs.Visible;
      sepChart.Visible = btnSaveAs.Visible;

      // The trade ticket button is kept only on the first main form, and only if the
      // authentication provider allows the ticket.
      if (btnTradeTicket.Visible && !IsFirstMainForm)
        btnTradeTicket.Visible = false;
      if (!MainModule.Instance.AuthProvider.ShowTradeTicket)
        btnTradeTicket.Visible = false;

      // Assumes the Data Window menu's Tag is a string; a null Tag would throw here.
      mniDataWindow.Visible = (mniDataWindow.Tag as string).Contains(tag);

      bool showButtons = MainModule.Instance.AuthProvider.LoginButtonVisible;
      if (!showButtons)
      {
        btnLogin.Visible = false;
        mniLogin.Visible = false;
        sepSpacing.Visible = false;
      }
    }

    /// <summary>
    /// Picks a help topic from the active child's Name property, and for charts from the current
    /// tab. A chart on its Editor tab opens "editor.htm". An unlisted tab whose name contains
    /// "Alert" opens the alert page, and other unlisted tabs open the strategy window page. With no
    /// child, or an unknown Name, the introduction is used.
    /// </summary>
    private void btnHelp_Click(object sender, EventArgs e)
    {
      string help = "introduction.htm";
      if (ActiveMdiChild != null)
      {
        ChartForm chart;
        switch (ActiveMdiChild.Name)
        {
          case "ChartForm":
            chart = ActiveMdiChild as ChartForm;
            switch (chart.CurrentTabName)
            {
              case "Chart":
                // The Chart tab counts as a strategy window when an editor is present or the
                // strategy is Rules-based; otherwise it is plain charting.
                if (chart.HasEditor || ((chart.Strategy != null) && (chart.Strategy.StrategyType == StrategyType.Rules)))
                  help = "strategywindow.htm";
                else
                  help = "Charting.htm";
                break;
              case "Editor":
                help = "editor.htm";
                break;
              case "Strategy Summary":
                help = "strategysummary.htm";
                break;
              case "Rules":
                help = "rules_view.htm";
                break;

              case "Performance":
                help = "performance.htm";
                break;

              case "By Symbol":
                help = "bysymbol.htm";
                break;
              case "Trades":
                help = "trades.htm";
                break;
              case "Equity Curve":
                help = "equitycurve.htm";
                break;
              case "Drawdown":
                help = "drawdown.htm";
                break;
              case "Profit Distribution":
                help = "profitdistribution.htm";
                break;
              case "By Period":
                help = "byperiod.htm";
                break;
              case "MAE/MFE":
                help = "maemfe.htm";
                break;
              default:
                if (chart.CurrentTabName.Contains("Alert"))
                {
                  help = "alertview.htm";
                  break;
                }
                help = "strategywindow.htm";
                break;
            }
            break;

          case "HomeForm":
            help = "home_page.htm";
            break;

          case "DataManagerForm":
            help = "datamanager.htm";
            break;

          case "StrategyCenterForm":
            help = "strategymonitor.htm";
            break;

          case "QuotesForm":
            help = "quotes.htm";
            break;

          case "AccountsPositionsForm":
            help = "accountbalancespos.htm";
            break;

          case "OrdersAlertsForm":
            help = "orders.htm";
            break;

          case "SymbolManagerForm":
            help = "symbol_info_manager.htm";
            break;

          case "IndexManagerForm":
            help = "INDEXLAB.htm";
            break;

          default:
            help = "introduction.htm";
            break;
        }
      }

      MainModule.Instance.ContextSensitiveHelp(help);
    }

    private void mniPreferences_Click(object sender, EventArgs e)
    {
      using (PreferencesForm ifrm = new PreferencesForm())
      {
        ifrm.ShowDialog();
      }
    }

    private void btnSaveAs_Click(object sender, EventArgs e)
    {
      ChartForm chartFrm = ActiveChartWindow;
      if (chartFrm != null)
        chartFrm.SaveStrategyAs();
    }

    private void btnSave_Click(object sender, EventArgs e)
    {
      ChartForm chartFrm = ActiveChartWindow;
      if (chartFrm != null)
        chartFrm.SaveStrategy();
    }

    private void mniViewDebug_Click(object sender, EventArgs e)
    {
      if (DebugForm.Instance == null)
      {
        DebugForm.Instance = new DebugForm();
        DebugForm.Instance.Show();
      }
      DebugForm.Instance.BringToFront();
    }

    private void MainForm_KeyDown(object sender, KeyEventArgs e)
    {
      // Escape is forwarded to the active chart.
      if (e.KeyCode == Keys.Escape)
      {
        ChartForm chartFrm = ActiveChartWindow;
        if (chartFrm != null)
          chartFrm.PressEscape();
      }
    }

    /// <summary>
    /// The menu's Checked flag is the single state for the trade ticket. It is toggled and copied
    /// to both toolbar buttons and the panel, then persisted under ShowTradeTicket.
    /// </summary>
    private void mniViewTradeTicket_Click(object sender, EventArgs e)
    {
      mniViewTradeTicket.Checked = !mniViewTradeTicket.Checked;
      btnTrade.Checked = mniViewTradeTicket.Checked;
      pnlTrade.Visible = mniViewTradeTicket.Checked;
      btnTradeTicket.Checked = mniViewTradeTicket.Checked;

      MainModule.Instance.Settings.Set("ShowTradeTicket", mniViewTradeTicket.Checked);
    }

    /// <summary>
    /// Each view toggle flips its menu check, mirrors it onto the matching bar or panel and stores
    /// it under its own setting key.
    /// </summary>
    private void mniViewDataPanel_Click(object sender, EventArgs e)
    {
      mniViewDataPanel.Checked = !mniViewDataPanel.Checked;
      pnlTree.Visible = mniViewDataPanel.Checked;

      MainModule.Instance.Settings.Set("ShowDataPanel", mniViewDataPanel.Checked);
    }


    private void mniViewNavBar_Click(object sender, EventArgs e)
    {
      mniViewNavBar.Checked = !mniViewNavBar.Checked;
      toolbarNav.Visible = mniViewNavBar.Checked;

      MainModule.Instance.Settings.Set("ShowNavBar", mniViewNavBar.Checked);
    }

    private void mniViewToolbar_Click(object sender, EventArgs e)
    {
      mniViewToolbar.Checked = !mniViewToolbar.Checked;
      toolbar.Visible = mniViewToolbar.Checked;

      MainModule.Instance.Settings.Set("ShowToolbar", mniViewToolbar.Checked);
    }

    private void mniViewDrawingBar_Click(object sender, EventArgs e)
    {
      mniViewDrawingBar.Checked = !mniViewDrawingBar.Checked;
      toolbarDrawing.Visible = mniViewDrawingBar.Checked;

      MainModule.Instance.Settings.Set("ShowDrawingBar", mniViewDrawingBar.Checked);
    }

    private void mniViewStatusBar_Click(object sender, EventArgs e)
    {
      mniViewStatusBar.Checked = !mniViewStatusBar.Checked;
      status.Visible = mniViewStatusBar.Checked;

      MainModule.Instance.Settings.Set("ShowStatusBar", mniViewStatusBar.Checked);
    }

    private void mniNavIcons_Click(object sender, EventArgs e)
    {
      mniNavIcons.Checked = !mniNavIcons.Checked;
      ShowNavBarIcons();
      MainModule.Instance.Settings.Set("ShowNavBarIcons", mniNavIcons.Checked);
    }

    private void mniNewQuote_Click(object sender, EventArgs e)
    {
      QuotesForm qw = new QuotesForm();
      qw.MdiParent = this;
      // New quote windows start in Manual auto-trading mode; the mode is set before Show.
      qw.AutoTradingMode = AutoTradingMode.Manual;
      qw.Show();
    }

    private void btnHome_Click(object sender, EventArgs e)
    {
      if (HomeForm.Instance != null)
      {
        HomeForm.Instance.MyMainForm.BringToFront();

        HomeForm.Instance.BringToFront();
        HomeForm.Instance.WindowState = FormWindowState.Normal;
        return;
      }

      HomeForm hw = new HomeForm();
      hw.MdiParent = this;
      hw.Show();
    }

    /// <summary>
    /// Same toggle as the View menu, driven from the toolbar; it also uses the menu's Checked flag
    /// and the ShowTradeTicket key.
    /// </summary>
    private void btnTrade_Click(object sender, EventArgs e)
    {
      mniViewTradeTicket.Checked = !mniViewTradeTicket.Checked;
      btnTradeTicket.Checked = mniViewTradeTicket.Checked;
      pnlTrade.Visible = mniViewTradeTicket.Checked;

      MainModule.Instance.Settings.Set("ShowTradeTicket", mniViewTradeTicket.Checked);
    }

    private void mniQuickRef_Click(object sender, EventArgs e)
    {
      if (QuickRefForm.Instance == null)
      {
        QuickRefForm qr = new QuickRefForm();
        qr.Show();
      }
      else
        QuickRefForm.Instance.BringToFront();
    }

    private void btnTradePark_Click(object sender, EventArgs e)
    {
      Alert ta = CreateTradeTicketAlert();
      MainModule.Instance.TradeManager.AddAlert(ta, false, false);
    }

    /// <summary>
    /// Builds an alert from the ticket controls. Enum.Parse throws if the action text is not a
    /// TradeType name. The time starts as local now and is converted to the symbol's market time
    /// zone when a broker provider exists.
    /// </summary>
    private Alert CreateTradeTicketAlert()
    {
      Alert ta = new Alert();
      ta.Account = cmbAccount.Text;
      ta.AlertDate = DateTime.Now;
      ta.AlertType = (TradeType)Enum.Parse(typeof(TradeType), cmbTradeAction.Text);

      string ord = cmbTradeOrder.Text;
      ta.ExtendedOrderType = "";
      ta.OrderType = OrderType.Market;
      // "Stop" and "Limit" map to their order types. Any text other than "Market" stays a Market
      // order with the text kept in ExtendedOrderType.
      if (ord == "Stop")
        ta.OrderType = OrderType.Stop;
      else if (ord == "Limit")
        ta.OrderType = OrderType.Limit;
      else if (ord != "Market")
        ta.ExtendedOrderType = ord;
      ta.Price = (double)numTradePrice.Value;
      // The decimal quantity is cast to int, which truncates, so 10.9 becomes 10.
      ta.Shares = (int)numTradeQty.Value;
      ta.Symbol = txtTradeSymbol.Text;
      ta.Route = cmbTradeRoute.Text;
      ta.TIF = cmbTradeTIF.Text;

      if (MainModule.Instance.BrokerProvider != null)
        ta.AlertDate = MainModule.Instance.BrokerProvider.ConvertToMarketTimeZone(ta.Symbol, ta.AlertDate);

      ta.AccountTradeType = accountTypeSelector.Text;

      return ta;
    }

    private void MainForm_Activated(object sender, EventArgs e)
    {
      // Records this form as the most recently activated workspace whenever it gains focus.
      _lastActivated = this;
    }

    /// <summary>
    /// Acts as a login/logout toggle. An unauthenticated click only starts authentication. An
    /// authenticated click disconnects streaming first, then unauthenticates.
    /// </summary>
    private void btnFidelity_Click(object sender, EventArgs e)
    {
      if (!MainModule.Instance.IsAuthenticated)
      {
        MainModule.Instance.Authenticate();
        return;
      }
      StreamingDataProvider prov = MainModule.Instance.StreamingProvider;
      if (prov != null && prov.IsConnected)
        prov.DisconnectStreaming(this);

      MainModule.Instance.UnAuthenticate();
    }

    private void mniClose_Click(object sender, EventArgs e)
    {
      if (ActiveMdiChild != null)
        ActiveMdiChild.Close();
    }

    private void mniSaveWorkspaceAs_Click(object sender, EventArgs e)
    {
      MainModule.NotImplemented();
    }

    private void mniAbout_Click(object sender, EventArgs e)
    {
      using (AboutBox1 ab = new AboutBox1())
      {
        ab.ShowDialog();
      }
    }

    private void mniFidelityCom_Click(object sender, EventArgs e)
    {
      Process.Start("http://www.brokerage.example");
    }

    private void mniWealthLabCom_Click(object sender, EventArgs e)
    {
      string url = "http://www.backtester.example";
      // The page opens only if NavigateToThirdPartySite returns true.
      if (MainModule.Instance.NavigateToThirdPartySite(url))
      {
        Process.Start(url);
      }
    }

    private void mniUndoDelete_Click(object sender, EventArgs e)
    {
      ChartForm cf = ActiveChartWindow;
      if (cf != null)
        cf.EditUndo();
    }

    private void mniCut_Click(object sender, EventArgs e)
    {
      ChartForm cf = ActiveChartWindow;
      if (cf != null)
        cf.EditCut();
    }

    /// <summary>
    /// Routes Copy to the active child's clipboard handler by type; the first matching type wins.
    /// Charts go through ActiveChartWindow, while the other window types use the child itself.
    /// </summary>
    private void mniCopy_Click(object sender, EventArgs e)
    {
      if (ActiveMdiChild is ChartForm)
      {
        ChartForm cf = ActiveChartWindow;
        if (cf != null)
        {
          cf.EditCopy();
          return;
        }
      }

      else if (ActiveMdiChild is AccountsPositionsForm)
      {
        AccountsPositionsForm af = ActiveMdiChild as AccountsPositionsForm;
        if (af != null)
        {
          af.CopyToClipboard();
          return;
        }
      }

      else if (ActiveMdiChild is OrdersAlertsForm)
      {
        OrdersAlertsForm oa = ActiveMdiChild as OrdersAlertsForm;
        if (oa != null)
        {
          oa.CopyToClipboard();
          return;
        }
      }

      else if (ActiveMdiChild is StrategyCenterForm)
      {
        StrategyCenterForm cf = ActiveMdiChild as StrategyCenterForm;
        if (cf != null)
        {
          cf.CopyToClipboard();
          return;
        }
      }

      else if (ActiveMdiChild is QuotesForm)
      {
        QuotesForm qf = ActiveMdiChild as QuotesForm;
        if (qf != null)
        {
          qf.CopyToClipboard();
          return;
        }
      }

      else if (ActiveMdiChild is StrategyRanking)
      {
        StrategyRanking sr = ActiveMdiChild as StrategyRanking;
        if (sr != null)
        {
          sr.CopyToClipboard();
          return;
        }
      }
    }

    private void mniPaste_Click(object sender, EventArgs e)
    {
      ChartForm cf = ActiveChartWindow;
      if (cf != null)
        cf.EditPaste();
    }

    private void mniSelectAll_Click(object sender, EventArgs e)
    {
      ChartForm cf = ActiveChartWindow;
      if (cf != null)
        cf.SelectAll();
    }

    private void mniDelete_Click(object sender, EventArgs e)
    {
      ChartForm cf = ActiveChartWindow;
      if (cf != null)
        cf.EditDelete();
    }

    private void mniFind_Click(object sender, EventArgs e)
    {
      ChartForm cf = ActiveChartWindow;
      if (cf != null)
        cf.EditFind();
    }

    private void mniFindReplace_Click(object sender, EventArgs e)
    {
      ChartForm cf = ActiveChartWindow;
      if (cf != null)
        cf.EditFindReplace();
    }

    /// <summary>
    /// Reuses the View menu handler, so the menu, the buttons and the stored setting stay in step.
    /// </summary>
    private void btnCloseTradeTicket_Click(object sender, EventArgs e)
    {
      mniViewTradeTicket.PerformClick();
    }


    /// <summary>
    /// Raises every open quote window; unlike the Charts button, nothing is created when none is
    /// open.
    /// </summary>
    private void btnQuotes_Click(object sender, EventArgs e)
    {
      foreach (Form f in MdiChildren)
        if (f is QuotesForm)
        {
          f.BringToFront();
          f.WindowState = FormWindowState.Normal;
        }
    }
  }
}
