using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.CSharp;
using WealthLab.ChartControl;

namespace WealthLab
{
    public enum StrategyType
    {
        CSharp, Rule, ChartScript, Compiled, Backtest, Advice, Custom, Pattern,
        /// <summary>
        /// Aliases share values, so either name parses to the same type and saving writes a name
        /// that reads back the same.
        /// </summary>
        Rules = Rule,
        Combination = ChartScript
    }

    /// <summary>A strategy of the library: its code and the data it last ran on, kept in a plain text file.</summary>
    public class Strategy
    {
        public Strategy()
        {
            // Strings start empty, not null, because the "" checks elsewhere rely on it.
            Name = ""; Code = ""; References = ""; DataSetName = ""; Symbol = ""; FileName = ""; Folder = ""; ID = ""; Description = ""; ParameterValues = "";
            DataScale = new BarDataScale(BarScale.Daily, 0);
            PositionSize = new PositionSize(PosSizeMode.Dollar, 10000);
            DataRange = new DataRange(0);
        }

        public StrategyType StrategyType { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string References { get; set; }
        public BarDataScale DataScale { get; set; }
        public PositionSize PositionSize { get; set; }
        public DataRange DataRange { get; set; }
        public string DataSetName { get; set; }
        public string Symbol { get; set; }
        public string FileName { get; set; }
        public string Folder { get; set; }
        public string ID { get; set; }
        public string Description { get; set; }

        public string ParameterValues { get; set; }

        public Strategy Clone()
        {
            // A shallow copy; the scale, size and range objects are shared but have private
            // setters.
            return (Strategy)MemberwiseClone();
        }

        /// <summary>Reads lines Key=Value, then "Code:" and the code to the end.</summary>
        public static Strategy FromFile(string fileName)
        {
            string[] lines = File.ReadAllLines(fileName);
            Dictionary<string, string> v = new Dictionary<string, string>();
            int i = 0;
            // The header ends at the first line exactly "Code:", so later lines holding "=" stay
            // code.
            for (; i < lines.Length && lines[i] != "Code:"; i++)
            {
                // Lines without "=" or starting with it are ignored, a value may contain "=", and
                // a repeated key keeps its last value.
                int idx = lines[i].IndexOf('=');
                if (idx > 0)
                    v[lines[i].Substring(0, idx)] = lines[i].Substring(idx + 1);
            }
            Func<string, string> get = k => v.ContainsKey(k) ? v[k] : "";
            Strategy s = new Strategy();
            s.FileName = fileName;
            // Only the name of the parent folder, not its path.
            s.Folder = Path.GetFileName(Path.GetDirectoryName(fileName));
            s.ID = Path.GetFileNameWithoutExtension(fileName);
            s.Name = get("Name") != "" ? get("Name") : s.ID;
            // A missing type means CSharp; an unknown name throws.
            s.StrategyType = (StrategyType)Enum.Parse(typeof(StrategyType), get("StrategyType") != "" ? get("StrategyType") : "CSharp");
            s.References = get("References");
            s.Description = get("Description");
            s.DataSetName = get("DataSetName");
            s.Symbol = get("Symbol");
            s.ParameterValues = get("Parameters");
            if (get("DataScale") != "")
                s.DataScale = BarDataScale.Parse(get("DataScale"));
            string[] size = get("PositionSize").Split(' ');
            // Anything other than "Mode value" keeps the default $10000 size.
            if (size.Length == 2)
                s.PositionSize = new PositionSize((PosSizeMode)Enum.Parse(typeof(PosSizeMode), size[0]), double.Parse(size[1], CultureInfo.InvariantCulture));
            int bars;
            if (int.TryParse(get("DataRange"), out bars))
                s.DataRange = new DataRange(bars);
            // Without a "Code:" line, i equals the line count and the code is empty.
            s.Code = string.Join(Environment.NewLine, lines.Skip(i + 1));
            return s;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FileName));
            // Every value must fit on one line, since FromFile reads each line as a new key; the
            // size value uses invariant culture to match FromFile.
            File.WriteAllText(FileName, "Name=" + Name + "\nStrategyType=" + StrategyType + "\nReferences=" + References
                + "\nDescription=" + Description + "\nDataScale=" + DataScale + "\nPositionSize=" + PositionSize.Mode + " "
                + PositionSize.Value.ToString(CultureInfo.InvariantCulture) + "\nDataRange=" + DataRange.RecentBars
                + "\nDataSetName=" + DataSetName + "\nSymbol=" + Symbol + "\nParameters=" + ParameterValues + "\nCode:\n" + Code);
        }
    }

    /// <summary>The strategy library: every file under the Strategies folder.</summary>
    public class StrategyManager
    {
        public StrategyManager(string folder)
        {
            Folder = folder;
            Directory.CreateDirectory(folder);
            // Every .txt file under the folder is read; one that fails to parse throws and stops
            // loading.
            Strategies = Directory.GetFiles(folder, "*.txt", SearchOption.AllDirectories).Select(Strategy.FromFile).ToList();
        }

        public string Folder { get; private set; }
        public List<Strategy> Strategies { get; private set; }

        public Strategy Find(string name)
        {
            return Strategies.FirstOrDefault(s => s.Name == name);
        }

        public bool LoadStrategyParameters(Strategy s, WealthScript ws)
        {
            if (ws == null || s.ParameterValues == "")
                return false;
            // Values apply by position, separated by semicolons; extra values or parameters are
            // left alone.
            string[] values = s.ParameterValues.Split(';');
            for (int i = 0; i < values.Length && i < ws.Parameters.Count; i++)
                ws.Parameters[i].Value = double.Parse(values[i], CultureInfo.InvariantCulture);
            return true;
        }

        public void SaveParameterValues(Strategy s, WealthScript ws)
        {
            s.ParameterValues = string.Join(";", ws.Parameters.Select(p => p.Value.ToString(CultureInfo.InvariantCulture)));
            // A strategy with no file keeps the values only in memory.
            if (s.FileName != "")
                s.Save();
        }
    }

    public class StrategyParameter
    {
        public StrategyParameter(string name, double value, double start, double stop, double step)
        {
            Name = name;
            Value = DefaultValue = value;
            Start = start;
            Stop = stop;
            Step = step;
        }

        public string Name { get; private set; }
        public double Value { get; set; }
        public double DefaultValue { get; private set; }
        public double Start { get; private set; }
        public double Stop { get; private set; }
        public double Step { get; private set; }

        public int Steps
        {
            // The 1e-9 absorbs rounding: 0 to 1 by 0.1 gives 9.999... and would floor to 9, giving
            // 10 steps instead of 11. 2 to 20 by 1 gives 19.
            get { return (int)Math.Floor((Stop - Start) / Step + 1e-9) + 1; }
        }

        public void Reset()
        {
            Value = DefaultValue;
        }
    }

    /// <summary>A long position; an open one is valued at the last close of its run.</summary>
    public class Position
    {
        /// <summary>
        /// ExitBar -1 marks an open position.
        /// </summary>
        public int EntryBar, ExitBar = -1, Shares;
        public double EntryPrice, ExitPrice;

        public bool Active
        {
            get { return ExitBar < 0; }
        }

        public double Profit
        {
            // An open position's ExitPrice starts at its entry price, so its profit is 0 until Run
            // sets the last close.
            get { return (ExitPrice - EntryPrice) * Shares; }
        }
    }

    /// <summary>The base of strategy code: Execute trades on Bars with the calls below.</summary>
    public abstract class WealthScript
    {
        public const string TemplateCode = @"using System.Drawing;
using WealthLab;

public class MovingAverageCrossover : WealthScript
{
    private readonly StrategyParameter _fast;
    private readonly StrategyParameter _slow;

    public MovingAverageCrossover()
    {
        _fast = CreateParameter(""Fast Period"", 5, 2, 20, 1);
        _slow = CreateParameter(""Slow Period"", 20, 10, 40, 2);
    }

    protected override void Execute()
    {
        double[] fast = MovingAverage(Bars.Close, (int)_fast.Value);
        double[] slow = MovingAverage(Bars.Close, (int)_slow.Value);
        Plot(""Fast Average"", fast, Color.Blue);
        Plot(""Slow Average"", slow, Color.Red);
        for (int bar = 1; bar < Bars.Count - 1; bar++)
        {
            if (OpenPositions.Count == 0)
            {
                if (CrossesAbove(fast, slow, bar))
                    OpenLong(bar + 1);
            }
            else if (CrossesBelow(fast, slow, bar))
                ClosePosition(OpenPositions[0], bar + 1);
        }
        PrintDebug(Bars.Symbol + "": "" + Positions.Count + "" trades"");
    }
}
";

        public readonly List<StrategyParameter> Parameters = new List<StrategyParameter>();
        public readonly List<Position> Positions = new List<Position>();
        public readonly List<ChartSeries> Plots = new List<ChartSeries>();

        public Bars Bars { get; private set; }
        public PositionSize Size { get; private set; }

        public Action<string> DebugHandler { get; set; }

        public List<Position> OpenPositions
        {
            get { return Positions.Where(p => p.Active).ToList(); }
        }

        protected abstract void Execute();

        /// <summary>Runs Execute on the bars; open positions are then valued at the last close.</summary>
        public void Run(Bars bars, PositionSize size)
        {
            Bars = bars;
            Size = size;
            // Clearing lets one script run symbol after symbol; callers copy Positions before the
            // next run.
            Positions.Clear();
            Plots.Clear();
            Execute();
            // ExitBar stays -1, so these remain Active but are valued at the last close.
            foreach (Position p in OpenPositions)
                p.ExitPrice = bars.Close[bars.Count - 1];
        }

        public StrategyParameter CreateParameter(string name, double value, double start, double stop, double step)
        {
            StrategyParameter p = new StrategyParameter(name, value, start, stop, step);
            Parameters.Add(p);
            return p;
        }

        /// <summary>Buys at the open of the bar, sized by the position size; null when no share can be bought.</summary>
        public Position OpenLong(int bar)
        {
            // Equity counts only closed trades; open positions add nothing.
            double equity = Size.StartingCapital + Positions.Where(q => !q.Active).Sum(q => q.Profit);
            int shares = Size.Shares(Bars.Open[bar], equity);
            if (shares <= 0)
                return null;
            Position p = new Position { EntryBar = bar, EntryPrice = Bars.Open[bar], ExitPrice = Bars.Open[bar], Shares = shares };
            Positions.Add(p);
            return p;
        }

        public void ClosePosition(Position p, int bar)
        {
            p.ExitBar = bar;
            p.ExitPrice = Bars.Open[bar];
        }

        public void Plot(string name, double[] values, Color color)
        {
            Plots.Add(new ChartSeries { Name = name, Values = values, Color = color });
        }

        public void PrintDebug(string line)
        {
            if (DebugHandler != null)
                DebugHandler(line);
        }

        public static double[] MovingAverage(IList<double> series, int period)
        {
            double[] result = new double[series.Count];
            double sum = 0;
            for (int i = 0; i < series.Count; i++)
            {
                // A running sum that drops the value leaving the window; with period 3, results 0
                // and 1 are NaN and result 2 is the mean of the first three.
                sum += series[i] - (i >= period ? series[i - period] : 0);
                result[i] = i >= period - 1 ? sum / period : double.NaN;
            }
            return result;
        }

        public static double[] ExponentialAverage(IList<double> series, int period)
        {
            double[] result = new double[series.Count];
            // Seeded with the first value, with k = 2 / (period + 1), so period 9 gives 0.2;
            // values before period-1 are computed but reported as NaN.
            double k = 2.0 / (period + 1), ema = series.Count > 0 ? series[0] : 0;
            for (int i = 0; i < series.Count; i++)
            {
                ema += k * (series[i] - ema);
                result[i] = i >= period - 1 ? ema : double.NaN;
            }
            return result;
        }

        public static bool CrossesAbove(IList<double> a, IList<double> b, int bar)
        {
            // NaN compares false, so no cross is seen while an average is still warming up.
            return bar > 0 && a[bar - 1] <= b[bar - 1] && a[bar] > b[bar];
        }

        public static bool CrossesBelow(IList<double> a, IList<double> b, int bar)
        {
            return bar > 0 && a[bar - 1] >= b[bar - 1] && a[bar] < b[bar];
        }
    }

    /// <summary>
    /// Rules, one a line: "Entry|above|Moving Average|20" buys when the close crosses above the
    /// indicator, "Exit|below|..." sells when it crosses below. Each period is a parameter.
    /// </summary>
    public class RulesScript : WealthScript
    {
        public static readonly string[] Indicators = { "Moving Average", "Exponential Average" };
        private readonly string[][] _rules;

        public RulesScript(string code)
        {
            // Lines without exactly four fields are dropped; a non-integer period throws.
            // Parameter i belongs to rule i, which Execute relies on.
            _rules = code.Split('\n').Select(l => l.Trim().Split('|')).Where(r => r.Length == 4).ToArray();
            foreach (string[] r in _rules)
                CreateParameter(r[0] + " Period", int.Parse(r[3]), 2, 100, 1);
        }

        protected override void Execute()
        {
            double[][] lines = new double[_rules.Length][];
            for (int i = 0; i < _rules.Length; i++)
            {
                int period = (int)Parameters[i].Value;
                // Any indicator name but "Exponential Average" gets the simple moving average.
                lines[i] = _rules[i][2] == Indicators[1] ? ExponentialAverage(Bars.Close, period) : MovingAverage(Bars.Close, period);
                Plot(_rules[i][2] + "(" + period + ")", lines[i], i == 0 ? Color.Blue : Color.Red);
            }
            for (int bar = 1; bar < Bars.Count - 1; bar++)
            {
                // Taken once per bar, so a position opened on this bar is not closed by a later
                // rule on the same bar.
                bool open = OpenPositions.Count > 0;
                for (int i = 0; i < _rules.Length; i++)
                {
                    bool cross = _rules[i][1] == "above" ? CrossesAbove(Bars.Close, lines[i], bar) : CrossesBelow(Bars.Close, lines[i], bar);
                    if (cross && _rules[i][0] == "Entry" && !open)
                        OpenLong(bar + 1);
                    else if (cross && _rules[i][0] == "Exit" && open)
                        ClosePosition(OpenPositions[0], bar + 1);
                }
            }
        }
    }

    /// <summary>Runs the strategies of the library named in the code, one a line, with their saved parameter values on the same bars.</summary>
    public class CombinationScript : WealthScript
    {
        private readonly List<WealthScript> _scripts = new List<WealthScript>();

        public CombinationScript(string code, StrategyExecutor executor, StrategyManager library)
        {
            foreach (string name in code.Split('\n').Select(l => l.Trim()))
            {
                Strategy s = library.Find(name);
                // Combinations are skipped so one cannot contain another, and blank or unknown
                // names are passed over; a strategy that fails to compile shows its errors and is
                // left out.
                WealthScript ws = s == null || s.StrategyType == StrategyType.ChartScript ? null : executor.Compile(s);
                if (ws == null)
                    continue;
                library.LoadStrategyParameters(s, ws);
                _scripts.Add(ws);
            }
        }

        protected override void Execute()
        {
            foreach (WealthScript ws in _scripts)
            {
                // Each strategy sizes from its own closed trades, not the combined ones; its open
                // positions are already valued by its own Run.
                ws.DebugHandler = DebugHandler;
                ws.Run(Bars, Size);
                Positions.AddRange(ws.Positions);
                Plots.AddRange(ws.Plots);
            }
        }
    }

    /// <summary>Turns strategies into scripts and runs them, on one symbol or on each symbol of a data set.</summary>
    public class StrategyExecutor
    {
        public StrategyExecutor()
        {
            PosSize = new PositionSize(PosSizeMode.Dollar, 10000);
        }

        public PositionSize PosSize { get; set; }

        /// <summary>The strategy's script; C# code is compiled, and its errors are shown and give null.</summary>
        public WealthScript Compile(Strategy s)
        {
            if (s.StrategyType == StrategyType.Rule)
                return new RulesScript(s.Code);
            if (s.StrategyType == StrategyType.ChartScript)
                return new CombinationScript(s.Code, this, WealthLabPro.MainModule.Instance.Strategies);
            CompilerParameters cp = new CompilerParameters { GenerateInMemory = true };
            // This assembly is referenced so the code can derive from WealthScript.
            cp.ReferencedAssemblies.AddRange(new[] { "System.dll", "System.Core.dll", "System.Drawing.dll", typeof(WealthScript).Assembly.Location });
            // Extra references are separated by semicolons or line breaks.
            cp.ReferencedAssemblies.AddRange(s.References.Split(new[] { ';', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries));
            string error;
            using (CSharpCodeProvider provider = new CSharpCodeProvider())
            {
                CompilerResults results = provider.CompileAssemblyFromSource(cp, s.Code);
                // Warnings are ignored; only errors block the script.
                error = string.Join(Environment.NewLine, results.Errors.Cast<CompilerError>().Where(e => !e.IsWarning)
                    .Select(e => "Line " + e.Line + ": " + e.ErrorText));
                if (error == "")
                {
                    // The first non-abstract WealthScript type found is used; it needs a public
                    // parameterless constructor or Activator throws.
                    Type type = results.CompiledAssembly.GetTypes().FirstOrDefault(t => typeof(WealthScript).IsAssignableFrom(t) && !t.IsAbstract);
                    if (type != null)
                        return (WealthScript)Activator.CreateInstance(type);
                    error = "The code has no class deriving from WealthScript.";
                }
            }
            MessageBox.Show(error, "Compile Error - " + (s.Name != "" ? s.Name : "New Strategy"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            return null;
        }

        public void Execute(WealthScript ws, Bars bars, PositionSize size)
        {
            ws.Run(bars, size);
        }

        public List<Position> Execute(WealthScript ws, DataSource ds, BarDataScale scale, DataRange range, PositionSize size)
        {
            List<Position> all = new List<Position>();
            // One script instance serves every symbol; Run resets it, so its positions are copied
            // after each run and their bar indexes refer to that symbol's bars.
            foreach (string symbol in ds.Symbols)
            {
                try
                {
                    Execute(ws, ds.Provider.RequestData(ds, symbol, scale, range), size);
                }
                catch (FileNotFoundException)
                {
                    continue;
                }
                all.AddRange(ws.Positions);
            }
            return all;
        }
    }

    /// <summary>Counts the runs an optimization over every parameter's range and the symbols takes, and shows it.</summary>
    public class Optimization
    {
        private readonly Func<WealthScript> _script;
        private readonly Func<int> _symbols;
        private readonly Control _label;

        public Optimization(Func<WealthScript> script, Func<int> symbols, Control label)
        {
            _script = script;
            _symbols = symbols;
            _label = label;
        }

        public int RunsRequired
        {
            // Product of every parameter's step count times the symbols: 19 by 16 steps on 10
            // symbols is 3040; 0 without a script.
            get { return _script() == null ? 0 : _script().Parameters.Aggregate(1, (n, p) => n * p.Steps) * _symbols(); }
        }

        public void UpdateRunsRequired()
        {
            _label.Text = "Optimization runs required: " + RunsRequired;
        }
    }
}
