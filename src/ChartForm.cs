using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Fidelity.Components;
using WealthLab;
using WealthLab.ChartControl;

namespace WealthLabPro
{
    public partial class ChartForm : Form, IWorkspace, IWealthScriptProvider
    {
        private readonly StatusStrip _status = new StatusStrip();
        private readonly ToolStripStatusLabel _lblSymbol = new ToolStripStatusLabel(), _lblCount = new ToolStripStatusLabel(),
            _lblDate = new ToolStripStatusLabel(), _lblClose = new ToolStripStatusLabel();
        private readonly CheckBox _link = new CheckBox();
        private readonly ListView _symbols = new ListView();
        private readonly List<IndicatorHelper> _indicators = new List<IndicatorHelper>();
        private readonly List<ChartSeries> _indicatorSeries = new List<ChartSeries>();
        private readonly DrawingObjectManager _drawings = new DrawingObjectManager();
        private readonly Dictionary<DataSource, BarDataScale> _scales = new Dictionary<DataSource, BarDataScale>();
        private bool _statusVisible = true;
        private string _symbol = "";

        public ChartForm()
        {
            Name = "ChartForm";
            Text = "Chart";
            Size = new Size(720, 480);
            Renderer = new ChartRenderer();
            BarDataScale = new BarDataScale(BarScale.Daily, 0);
            DataRange = new DataRange(0);
            Tabs = new TabControl();
            Tabs.Dock = DockStyle.Fill;
            Tabs.TabPages.Add("Chart", "Chart");
            Tabs.TabPages.Add("DataSet", "DataSet");
            Tabs.SelectedIndexChanged += (sender, e) => { if (MyMainForm != null) MyMainForm.EnableEditAndPrintMenu(); };
            _drawings.RootPath = MainModule.Instance.DataPath;
            Chart = new WealthLab.ChartControl.Chart();
            Chart.Dock = DockStyle.Fill;
            Chart.Renderer = Renderer;
            Chart.DrawingObjects = _drawings;
            Chart.ObjectDrawn += (sender, e) => EndDrawing();
            Chart.MouseMove += Chart_MouseMove;
            Chart.AllowDrop = true;
            Chart.DragOver += (sender, e) => e.Effect = e.Data.GetDataPresent(typeof(TreeNode)) ? DragDropEffects.Copy : DragDropEffects.None;
            Chart.DragDrop += Chart_DragDrop;
            _link.Text = "Link";
            _link.Dock = DockStyle.Top;
            Tabs.TabPages["Chart"].Controls.Add(Chart);
            Tabs.TabPages["Chart"].Controls.Add(_link);
            _symbols.Dock = DockStyle.Fill;
            _symbols.View = View.List;
            Tabs.TabPages["DataSet"].Controls.Add(_symbols);
            _status.Items.AddRange(new ToolStripItem[] { _lblSymbol, _lblCount, _lblDate, _lblClose });
            Controls.Add(Tabs);
            Controls.Add(_status);
        }

        /// <summary>The tabs; each page's Name and Text are the tab name.</summary>
        internal TabControl Tabs { get; private set; }

        /// <summary>The chart control of the "Chart" tab.</summary>
        internal WealthLab.ChartControl.Chart Chart { get; private set; }

        /// <summary>The bars last loaded for Symbol, or null.</summary>
        public Bars Bars { get; private set; }

        /// <summary>True while bars load or a strategy runs.</summary>
        internal bool Busy { get; set; }

        /// <summary>The indicators plotted from the Indicators window, in the order plotted.</summary>
        internal IEnumerable<IndicatorHelper> DragDropIndicators { get { return _indicators; } }

        /// <summary>Runs after GoButtonPressed loaded Bars for one symbol (the strategy part runs the strategy).</summary>
        partial void OnBarsLoaded();

        /// <summary>Runs when Go is pressed with a data set and no symbol chosen (multi-symbol run).</summary>
        partial void OnDataSetRun();

        private MainForm MyMainForm { get { return MdiParent as MainForm; } }

        public ChartStyle ChartStyle
        {
            get { return Renderer.ChartStyle; }
            set { Renderer.ChartStyle = value; }
        }

        public ChartRenderer Renderer { get; private set; }
        public PositionSize PositionSize { get; set; }
        public DataRange DataRange { get; set; }
        public BarDataScale BarDataScale { get; set; }
        public DataSource DataSource { get; set; }
        public string Symbol { get { return _symbol; } }
        public bool IsBusy { get { return Busy; } }
        public bool MultiSymbolMode { get; private set; }
        public bool LinkedToSymbol { get { return _link.Checked; } }
        public bool AbortedRequest { get; private set; }

        public bool StatusPanelsVisible
        {
            get { return _statusVisible; }
            set { _status.Visible = _statusVisible = value; }
        }

        public string CurrentTabName
        {
            get { return Tabs.SelectedTab == null ? "" : Tabs.SelectedTab.Name; }
        }

        public void SelectTab(string name)
        {
            if (Tabs.TabPages.ContainsKey(name))
                Tabs.SelectedTab = Tabs.TabPages[name];
        }

        /// <summary>A data set chosen: the chart waits for Go to run on all of its symbols.</summary>
        public void DataSourceSelected(DataSource ds)
        {
            UseDataSource(ds);
            MultiSymbolMode = true;
            _symbol = "";
            _symbols.Items.Clear();
            if (ds != null)
                foreach (string s in ds.Symbols)
                    _symbols.Items.Add(s);
            UpdateTitle();
        }

        private void UseDataSource(DataSource ds)
        {
            BarDataScale scale;
            if (ds != null && ds != DataSource && _scales.TryGetValue(ds, out scale))
                BarDataScale = scale;
            DataSource = ds;
        }

        public void SymbolSelected(DataSource ds, string symbol)
        {
            DataSource old = DataSource;
            UseDataSource(ds);
            GoButtonPressed(symbol, false);
            if (AbortedRequest)
                DataSource = old;
        }

        /// <summary>Records the chart's scale for the data set; the chart takes it whenever it comes to that data set.</summary>
        public void SetBarDataScaleForDataSource(DataSource ds, BarDataScale scale)
        {
            if (ds == null)
                return;
            _scales[ds] = scale;
            if (ds == DataSource)
                BarDataScale = scale;
        }

        public void GoButtonPressed(string symbol, bool multiSymbol)
        {
            if (string.IsNullOrEmpty(symbol))
            {
                if (multiSymbol)
                    OnDataSetRun();
                return;
            }
            Bars bars;
            Busy = true;
            try
            {
                bars = DataSource.Provider.RequestData(DataSource, symbol, BarDataScale, DataRange);
            }
            catch (FileNotFoundException ex)
            {
                Busy = false;
                AbortedRequest = true;
                MessageBox.Show(ex.Message, Application.ProductName);
                return;
            }
            AbortedRequest = false;
            MultiSymbolMode = false;
            _symbol = symbol;
            Bars = bars;
            Chart.Bars = bars;
            Chart.Drawings = _drawings.Load(symbol);
            Chart.Series.Clear();
            Chart.Markers.Clear();
            _indicatorSeries.Clear();
            foreach (IndicatorHelper helper in _indicators)
                AddSeries(helper);
            UpdateTitle();
            UpdateStatus();
            OnBarsLoaded();
            Busy = false;
            RefreshChart();
        }

        private void AddSeries(IndicatorHelper helper)
        {
            ChartSeries series = helper.Calculate(Bars);
            _indicatorSeries.Add(series);
            Chart.Series.Add(series);
        }

        internal void UpdateTitle()
        {
            string name = Strategy != null && !string.IsNullOrEmpty(Strategy.Name) ? Strategy.Name + " - " : "";
            string what = _symbol != "" ? _symbol : DataSource != null ? DataSource.Name : "";
            Text = name + what + " (" + BarDataScale + ")";
        }

        private void UpdateStatus()
        {
            _lblSymbol.Text = _symbol;
            _lblCount.Text = Bars.Count + " bars";
            _lblDate.Text = Bars.Count > 0 ? Bars.Date[Bars.Count - 1].ToShortDateString() : "";
            _lblClose.Text = Bars.Count > 0 ? "Close " + Bars.Close[Bars.Count - 1].ToString("0.00") : "";
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (MyMainForm != null)
                MyMainForm.ItemChanged(this);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (MyMainForm != null)
            {
                MyMainForm.ItemAdded(this);
                MyMainForm.ItemChanged(this);
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (MyMainForm != null)
                MyMainForm.ItemRemoved(this);
            base.OnFormClosed(e);
        }

        private void Chart_MouseMove(object sender, MouseEventArgs e)
        {
            int bar = Chart.BarAt(e.X);
            if (bar >= 0 && DataWindowForm.Instance != null && MyMainForm != null && MyMainForm.ActiveChartWindow == this)
                DataWindowForm.Instance.ShowBar(Chart.Bars, bar);
        }

        /// <summary>A data set or symbol dropped from the data tree loads as selecting it with this chart active does.</summary>
        private void Chart_DragDrop(object sender, DragEventArgs e)
        {
            TreeNode node = (TreeNode)e.Data.GetData(typeof(TreeNode));
            Activate();
            MyMainForm.SelectTreeNode((DataSource)node.Tag, node.Level == 0 ? null : node.Text);
        }

        private void EndDrawing()
        {
            WealthLab.ChartControl.Chart.TypeOfObjectToDraw = null;
            if (MyMainForm != null)
                MyMainForm.ClearDrawingObjectSelectedTool();
        }

        public void PressEscape()
        {
            if (Chart.Drawing)
                EndDrawing();
            Chart.CancelDrawing();
        }

        public void ClearDrawingObjects()
        {
            Chart.Drawings.Clear();
            if (Bars != null)
                _drawings.Save(Bars.Symbol, Chart.Drawings);
            RefreshChart();
        }

        public void UpdateChartColorsAndStyle(bool redraw)
        {
            Chart.Renderer = Renderer;
            if (redraw)
                RefreshChart();
        }

        public void PlotIndicator(IndicatorHelper helper)
        {
            _indicators.Add(helper);
            if (Bars != null)
                AddSeries(helper);
            RefreshChart();
        }

        public void ClearDragDropIndicators()
        {
            Chart.Series.RemoveAll(s => _indicatorSeries.Contains(s));
            _indicatorSeries.Clear();
            _indicators.Clear();
            RefreshChart();
        }

        public void DecreaseBarSpacing()
        {
            Renderer.BarSpacing = Math.Max(1, Renderer.BarSpacing - 1);
            RefreshChart();
        }

        public void RestoreBarSpacing()
        {
            Renderer.BarSpacing = ChartRenderer.DefaultBarSpacing;
            RefreshChart();
        }

        public void IncreaseBarSpacing()
        {
            Renderer.BarSpacing++;
            RefreshChart();
        }

        public void RefreshChart()
        {
            Chart.Invalidate();
        }

        public void SetChartCursor(Cursor cursor)
        {
            Chart.Cursor = cursor;
        }

        public void ShowMultiSymbolControls(bool show)
        {
            _symbols.Visible = show;
        }

        private Bitmap ChartPicture()
        {
            Bitmap picture = new Bitmap(Math.Max(1, Chart.Width), Math.Max(1, Chart.Height));
            using (Graphics g = Graphics.FromImage(picture))
                Chart.Draw(g);
            return picture;
        }

        /// <summary>Copies the chart to the clipboard as a picture.</summary>
        internal void CopyChart()
        {
            Clipboard.SetImage(ChartPicture());
        }

        /// <summary>Opens the print preview of the chart, scaled to the page's margins.</summary>
        internal void PrintChart()
        {
            using (Bitmap picture = ChartPicture())
                ListForm.PrintPreview(Text, MyMainForm, (sender, e) =>
                {
                    Rectangle m = e.MarginBounds;
                    float scale = Math.Min((float)m.Width / picture.Width, (float)m.Height / picture.Height);
                    e.Graphics.DrawImage(picture, m.Left, m.Top, picture.Width * scale, picture.Height * scale);
                });
        }

        public int SaveWorkspaceItems(List<string> items)
        {
            items.Add(DataSource != null ? DataSource.Name : "");
            items.Add(_symbol);
            items.Add(BarDataScale.ToString());
            items.Add(DataRange.RecentBars.ToString());
            items.Add(PositionSize.Mode.ToString());
            items.Add(PositionSize.Value.ToString(CultureInfo.InvariantCulture));
            items.Add(ChartStyle.FriendlyName);
            items.Add(Strategy != null ? Strategy.FileName : "");
            items.Add(LinkedToSymbol.ToString());
            items.Add(IsStreaming.ToString());
            return 1;
        }

        public void LoadWorkspaceItems(List<string> items, int version)
        {
            DataSource = MainModule.Instance.DataSources.FindDataSource(items[0]);
            _symbol = items[1];
            MultiSymbolMode = _symbol == "";
            BarDataScale = BarDataScale.Parse(items[2]);
            DataRange = new DataRange(int.Parse(items[3]));
            PositionSize = new PositionSize((PosSizeMode)Enum.Parse(typeof(PosSizeMode), items[4]), double.Parse(items[5], CultureInfo.InvariantCulture));
            AssemblyLoader styles = new AssemblyLoader();
            styles.Path = MainModule.ProgramFolder;
            styles.BaseClass = "ChartStyle";
            ChartStyle = styles.Types.Select(t => (ChartStyle)styles.CreateInstance(t)).FirstOrDefault(s => s.FriendlyName == items[6]) ?? ChartStyle;
            if (items[7] != "")
                Strategy = Strategy.FromFile(items[7]);
            _link.Checked = bool.Parse(items[8]);
            IsStreaming = bool.Parse(items[9]);
            UpdateTitle();
        }
    }
}
