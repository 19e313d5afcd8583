using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WealthLab;

namespace WealthLabPro
{
    public partial class ChartForm : Form, IWorkspace, IWealthScriptProvider
    {
        public ChartForm()
        {
            Name = "ChartForm";
            Text = "Chart";
            Renderer = new ChartRenderer();
            Tabs = new TabControl();
            Tabs.Dock = DockStyle.Fill;
            Tabs.TabPages.Add("Chart", "Chart");
            Tabs.TabPages.Add("DataSet", "DataSet");
            Chart = new WealthLab.ChartControl.Chart();
            Chart.Dock = DockStyle.Fill;
            Tabs.TabPages["Chart"].Controls.Add(Chart);
            Controls.Add(Tabs);
        }

        /// <summary>The tabs; each page's Name and Text are the tab name.</summary>
        internal TabControl Tabs { get; private set; }

        /// <summary>The chart control of the "Chart" tab.</summary>
        internal WealthLab.ChartControl.Chart Chart { get; private set; }

        /// <summary>The bars last loaded for Symbol, or null.</summary>
        public Bars Bars { get; private set; }

        /// <summary>True while bars load or a strategy runs.</summary>
        internal bool Busy { get; set; }

        /// <summary>Runs after GoButtonPressed loaded Bars for one symbol (the strategy part runs the strategy).</summary>
        partial void OnBarsLoaded();

        /// <summary>Runs when Go is pressed with a data set and no symbol chosen (multi-symbol run).</summary>
        partial void OnDataSetRun();

        /// <summary>Copies the chart to the clipboard as a picture.</summary>
        internal void CopyChart() { }

        /// <summary>Opens the print preview of the chart.</summary>
        internal void PrintChart() { }

        public ChartStyle ChartStyle { get; set; }
        public ChartRenderer Renderer { get; private set; }
        public PositionSize PositionSize { get; set; }
        public DataRange DataRange { get; set; }
        public BarDataScale BarDataScale { get; set; }
        public bool StatusPanelsVisible { get; set; }
        public DataSource DataSource { get; set; }
        public string Symbol { get { return ""; } }
        public string CurrentTabName { get { return "Chart"; } }
        public bool IsBusy { get { return false; } }
        public bool MultiSymbolMode { get { return false; } }
        public bool LinkedToSymbol { get { return false; } }
        public bool AbortedRequest { get { return false; } }

        public void DataSourceSelected(DataSource ds) { }
        public void SymbolSelected(DataSource ds, string symbol) { }
        public void SetBarDataScaleForDataSource(DataSource ds, BarDataScale scale) { }
        public void SelectTab(string name) { }
        public void UpdateChartColorsAndStyle(bool redraw) { }
        public void PlotIndicator(IndicatorHelper helper) { }
        public void GoButtonPressed(string symbol, bool multiSymbol) { }
        public void DecreaseBarSpacing() { }
        public void RestoreBarSpacing() { }
        public void IncreaseBarSpacing() { }
        public void RefreshChart() { }
        public void SetChartCursor(Cursor cursor) { }
        public void ClearDrawingObjects() { }
        public void ClearDragDropIndicators() { }
        public void ShowMultiSymbolControls(bool show) { }
        public void PressEscape() { }
        public int SaveWorkspaceItems(List<string> items) { return 1; }
        public void LoadWorkspaceItems(List<string> items, int version) { }
    }
}
