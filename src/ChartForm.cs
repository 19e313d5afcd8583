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
        }

        public ChartStyle ChartStyle { get; set; }
        public ChartRenderer Renderer { get; private set; }
        public PositionSize PositionSize { get; set; }
        public DataRange DataRange { get; set; }
        public BarDataScale BarDataScale { get; set; }
        public bool StatusPanelsVisible { get; set; }
        public DataSource DataSource { get; set; }
        public string Symbol { get { return ""; } }
        public Strategy Strategy { get; set; }
        public WealthScript WealthScript { get { return null; } }
        public bool ParametersNeedSave { get; set; }
        public bool IsStreaming { get; set; }
        public string CurrentTabName { get { return "Chart"; } }
        public IPerformanceVisualizer SelectedVisualizer { get { return null; } }
        public bool IsBusy { get { return false; } }
        public bool MultiSymbolMode { get { return false; } }
        public bool LinkedToSymbol { get { return false; } }
        public Optimization Optimization { get { return null; } }
        public bool AbortedRequest { get { return false; } }
        public bool HasEditor { get { return false; } }
        public string EditorCode { get { return ""; } }
        public bool SliderValueChanging { get; set; }
        public bool DisconnectedWhileStreaming { get { return false; } }

        public void DataSourceSelected(DataSource ds) { }
        public void SymbolSelected(DataSource ds, string symbol) { }
        public void SetBarDataScaleForDataSource(DataSource ds, BarDataScale scale) { }
        public void SelectTab(string name) { }
        public void UpdateChartColorsAndStyle(bool redraw) { }
        public void ShowLoggedInState(bool loggedIn) { }
        public void ShowAutoTradingState(AutoTradingMode mode) { }
        public void PlotIndicator(IndicatorHelper helper) { }
        public void ResetStreaming() { }
        public void GoButtonPressed(string symbol, bool multiSymbol) { }
        public void DecreaseBarSpacing() { }
        public void RestoreBarSpacing() { }
        public void IncreaseBarSpacing() { }
        public void PositionSizeChanged(string symbol) { }
        public void RefreshChart() { }
        public void SetChartCursor(Cursor cursor) { }
        public void ClearDrawingObjects() { }
        public void ClearDragDropIndicators() { }
        public void PushDragDropIndicatorsCode() { }
        public void ShowMultiSymbolControls(bool show) { }
        public void SaveStrategyAs() { }
        public bool SaveStrategy() { return false; }
        public void PressEscape() { }
        public void EditUndo() { }
        public void EditCut() { }
        public void EditCopy() { }
        public void EditPaste() { }
        public void SelectAll() { }
        public void EditDelete() { }
        public void EditFind() { }
        public void EditFindReplace() { }
        public void RefreshOptimizerViews() { }
        public void Print() { }
        public void Connect(bool reconnect) { }
        public void Disconnect() { }
        public int SaveWorkspaceItems(List<string> items) { return 1; }
        public void LoadWorkspaceItems(List<string> items, int version) { }
    }
}
