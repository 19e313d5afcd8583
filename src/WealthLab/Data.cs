/*
 * Loads daily price bars for a symbol from CSV files in data-set folders, then compresses and
 * trims them, alongside small value types for bar scale, history range and position size.
 * DataSourceManager turns each subfolder of its two root folders into a DataSource and creates one
 * DataProvider that keeps a reference back to the manager, so the provider can look for a symbol's
 * file across every set. RequestData runs Bars.Load, then Compress, then Range, each step working
 * on the previous step's result. AddDataSource writes a new set to disk and then repopulates every
 * tree view registered as an observer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace WealthLab
{
    public enum BarScale { Tick, Second, Minute, Daily, Weekly, Monthly, Quarterly, Yearly }

    public class BarDataScale
    {
        public BarDataScale(BarScale scale, int barInterval)
        {
            Scale = scale;
            BarInterval = barInterval;
        }

        public BarScale Scale { get; private set; }
        public int BarInterval { get; private set; }

        /// <summary>
        /// Bars of this scale can be compressed into a larger scale, or into a multiple of the
        /// same intraday interval; they can never be split into a smaller one.
        /// </summary>
        public bool CanConvertTo(BarDataScale target)
        {
            // Within one scale, an interval of 0 accepts any target, and otherwise the target must
            // be a whole multiple: 5 Minute converts to 15 Minute (15 % 5 == 0) but not to 12
            // Minute. Across scales the target must be both larger and at least Daily, so Minute
            // goes to Daily, while Tick never goes to Minute and Daily never goes to Minute.
            if (target.Scale == Scale)
                return BarInterval == 0 || target.BarInterval % BarInterval == 0;
            return target.Scale > Scale && target.Scale >= BarScale.Daily;
        }

        public override bool Equals(object obj)
        {
            BarDataScale other = obj as BarDataScale;
            return other != null && other.Scale == Scale && other.BarInterval == BarInterval;
        }

        public override int GetHashCode()
        {
            // Built from the same two fields that Equals compares, so equal scales always hash
            // alike.
            return (int)Scale * 1000 + BarInterval;
        }

        public override string ToString()
        {
            // Yields "5 Minute" with an interval or just "Daily" without one; Parse reads both
            // forms back.
            return (BarInterval != 0 ? BarInterval + " " : "") + Scale;
        }

        public static BarDataScale Parse(string s)
        {
            // Splits on single spaces, so "Daily" gives interval 0 and "5 Minute" gives interval
            // 5. An unknown scale name makes Enum.Parse throw, and a non-numeric count makes
            // int.Parse throw.
            string[] parts = s.Split(' ');
            if (parts.Length == 1)
                return new BarDataScale((BarScale)Enum.Parse(typeof(BarScale), parts[0]), 0);
            return new BarDataScale((BarScale)Enum.Parse(typeof(BarScale), parts[1]), int.Parse(parts[0]));
        }
    }

    /// <summary>
    /// How much history a chart loads: all bars, or only the most recent ones.
    /// </summary>
    public class DataRange
    {
        public DataRange(int recentBars)
        {
            RecentBars = recentBars;
        }

        /// <summary>0 means all the data.</summary>
        public int RecentBars { get; private set; }

        public override string ToString()
        {
            return RecentBars == 0 ? "All Data" : "Most Recent " + RecentBars + " Bars";
        }
    }

    public enum PosSizeMode { Shares, Dollar, PctEquity }

    public class PositionSize
    {
        public PositionSize(PosSizeMode mode, double value)
        {
            Mode = mode;
            Value = value;
        }

        public PosSizeMode Mode { get; private set; }
        public double Value { get; private set; }
        /// <summary>
        /// A fixed 100000 whatever the mode or value.
        /// </summary>
        public double StartingCapital { get { return 100000; } }

        /// <summary>Whole shares to buy at the price with the equity the account holds.</summary>
        public int Shares(double price, double equity)
        {
            // A zero or negative price returns 0 before any of the divisions below can run.
            if (price <= 0) return 0;
            switch (Mode)
            {
                case PosSizeMode.Dollar:
                    // The cast truncates: with Value 10000 at price 33, 10000 / 33 = 303.03 gives
                    // 303 shares.
                    return (int)(Value / price);
                case PosSizeMode.PctEquity:
                    // Value is a percentage: equity 100000, Value 10 and price 40 give 100000 * 10
                    // / 100 / 40 = 250 shares.
                    return (int)(equity * Value / 100 / price);
                default:
                    // Shares mode ignores price and equity and truncates Value to a whole number.
                    return (int)Value;
            }
        }

        public override string ToString()
        {
            switch (Mode)
            {
                case PosSizeMode.Dollar:
                    return "$" + Value + " per position";
                case PosSizeMode.PctEquity:
                    return Value + "% of equity";
                default:
                    return Value + " shares";
            }
        }
    }

    public class Bars
    {
        public Bars(string symbol, BarDataScale scale)
        {
            Symbol = symbol;
            Scale = scale;
        }

        public string Symbol { get; private set; }
        public BarDataScale Scale { get; private set; }
        /// <summary>
        /// Six parallel lists indexed by bar; Add keeps them the same length, and Compress edits
        /// them in place by index.
        /// </summary>
        public readonly List<DateTime> Date = new List<DateTime>();
        public readonly List<double> Open = new List<double>(), High = new List<double>(),
            Low = new List<double>(), Close = new List<double>(), Volume = new List<double>();
        public int Count { get { return Date.Count; } }

        public void Add(DateTime date, double open, double high, double low, double close, double volume)
        {
            Date.Add(date);
            Open.Add(open);
            High.Add(high);
            Low.Add(low);
            Close.Add(close);
            Volume.Add(volume);
        }

        /// <summary>Reads a file of lines Date,Open,High,Low,Close,Volume; a header line is skipped.</summary>
        public static Bars Load(string fileName, string symbol)
        {
            // Every loaded series is tagged Daily with interval 0, whatever the file actually
            // holds.
            Bars bars = new Bars(symbol, new BarDataScale(BarScale.Daily, 0));
            foreach (string line in File.ReadAllLines(fileName))
            {
                string[] f = line.Split(',');
                DateTime date;
                // Lines with fewer than six fields or a first field that is not a date are
                // skipped, which is how a header line is dropped. Bars keep the file's order and
                // are not sorted.
                if (f.Length < 6 || !DateTime.TryParse(f[0], CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                    continue;
                // Fields 1 to 5 are parsed with the invariant culture and any later fields are
                // ignored; a malformed number throws and aborts the whole load.
                double[] v = f.Skip(1).Take(5).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                bars.Add(date, v[0], v[1], v[2], v[3], v[4]);
            }
            return bars;
        }

        /// <summary>Compresses daily bars into weekly or monthly ones; other scales come back unchanged.</summary>
        public Bars Compress(BarDataScale scale)
        {
            // Any scale other than Weekly or Monthly returns this same instance, not a copy.
            if (scale.Scale != BarScale.Weekly && scale.Scale != BarScale.Monthly)
                return this;
            Bars result = new Bars(Symbol, scale);
            for (int i = 0; i < Count; i++)
            {
                // Each source bar is compared only with the newest result bar, so bars merge only
                // when they are consecutive and input order decides the grouping.
                int last = result.Count - 1;
                if (last >= 0 && SamePeriod(result.Date[last], Date[i], scale.Scale))
                {
                    // A merged bar keeps its first open, takes the latest date and close, widens
                    // high and low, and sums volume. Five daily bars from Monday to Friday become
                    // one weekly bar dated Friday.
                    result.Date[last] = Date[i];
                    result.High[last] = Math.Max(result.High[last], High[i]);
                    result.Low[last] = Math.Min(result.Low[last], Low[i]);
                    result.Close[last] = Close[i];
                    result.Volume[last] += Volume[i];
                }
                else
                    result.Add(Date[i], Open[i], High[i], Low[i], Close[i], Volume[i]);
            }
            return result;
        }

        private static bool SamePeriod(DateTime a, DateTime b, BarScale scale)
        {
            if (scale == BarScale.Monthly)
                return a.Year == b.Year && a.Month == b.Month;
            // Subtracting DayOfWeek (Sunday is 0) moves a date back to its week's Sunday, and
            // .Date strips the time. A Wednesday (3) and a Saturday (6) of one week both land on
            // the same Sunday, while the following Sunday starts a new period.
            return a.AddDays(-(int)a.DayOfWeek).Date == b.AddDays(-(int)b.DayOfWeek).Date;
        }

        /// <summary>Keeps the bars the range asks for.</summary>
        public Bars Range(DataRange range)
        {
            // A null range, 0 or a count at least as large as the series returns this same
            // instance.
            if (range == null || range.RecentBars == 0 || range.RecentBars >= Count)
                return this;
            Bars result = new Bars(Symbol, Scale);
            // Copies the tail: with 500 bars and RecentBars 100, indexes 400 to 499 are copied.
            for (int i = Count - range.RecentBars; i < Count; i++)
                result.Add(Date[i], Open[i], High[i], Low[i], Close[i], Volume[i]);
            return result;
        }
    }

    /// <summary>
    /// Reads daily bars from local files: a data set is a folder, each symbol a file SYMBOL.csv in
    /// it or in any other data set's folder.
    /// </summary>
    public class DataProvider
    {
        private readonly DataSourceManager _manager;

        public DataProvider(DataSourceManager manager)
        {
            _manager = manager;
        }

        public string FriendlyName { get { return "Local Files"; } }

        public bool SupportsDynamicUpdate(BarScale scale)
        {
            return scale == BarScale.Daily;
        }

        public string FindFile(DataSource ds, string symbol, string extension)
        {
            // The requested set is searched first, then every set the manager holds; nulls are
            // filtered out, so ds may be null. The result is the first existing path, or null if
            // none exists.
            IEnumerable<DataSource> search = new[] { ds }.Concat(_manager.DataSources);
            return search.Where(d => d != null).Select(d => Path.Combine(d.Folder, symbol + extension)).FirstOrDefault(File.Exists);
        }

        public Bars RequestData(DataSource ds, string symbol, BarDataScale scale, DataRange range)
        {
            string file = FindFile(ds, symbol, ".csv");
            // No file in any set raises FileNotFoundException instead of returning empty bars.
            if (file == null)
                throw new FileNotFoundException("No data for symbol " + symbol + " in " + FriendlyName);
            return Bars.Load(file, symbol).Compress(scale).Range(range);
        }
    }

    public class DataSource
    {
        public DataSource(string name, string folder, DataProvider provider)
        {
            Name = name;
            Folder = folder;
            Provider = provider;
            BarDataScale = new BarDataScale(BarScale.Daily, 0);
            string list = Path.Combine(folder, "symbols.txt");
            // symbols.txt, when present, gives the symbols as trimmed non-blank lines in file
            // order; otherwise the names of the folder's .csv files, without extension, are used
            // in sorted order.
            Symbols = File.Exists(list)
                ? File.ReadAllLines(list).Select(s => s.Trim()).Where(s => s != "").ToList()
                : Directory.GetFiles(folder, "*.csv").Select(Path.GetFileNameWithoutExtension).OrderBy(s => s).ToList();
        }

        public string Name { get; private set; }
        public string Folder { get; private set; }
        public List<string> Symbols { get; private set; }
        public BarDataScale BarDataScale { get; set; }
        public DataProvider Provider { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// The data sets of the program folder's Data folder and of the user's DataSets folder; the
    /// trees registered as observers are filled again when a set is added.
    /// </summary>
    public class DataSourceManager
    {
        private readonly List<DataSourceTreeView> _observers = new List<DataSourceTreeView>();
        private readonly string _userFolder;

        public DataSourceManager(string programFolder, string userFolder)
        {
            _userFolder = userFolder;
            // The provider gets this before DataSources is assigned; it only reads the list later,
            // when FindFile runs.
            Provider = new DataProvider(this);
            DataSources = new List<DataSource>();
            // The program folder is scanned before the user folder, missing roots are skipped, and
            // subfolders are added sorted by path, each named after its folder.
            foreach (string root in new[] { programFolder, userFolder })
                if (Directory.Exists(root))
                    foreach (string dir in Directory.GetDirectories(root).OrderBy(d => d))
                        DataSources.Add(new DataSource(Path.GetFileName(dir), dir, Provider));
        }

        public List<DataSource> DataSources { get; private set; }
        public DataProvider Provider { get; private set; }
        public bool OnDemandUpdatesEnabled { get; set; }

        public DataSource FindDataSource(string name)
        {
            // Exact, case-sensitive name match; if both roots hold a set with the same name, the
            // program folder's set is found first.
            return DataSources.FirstOrDefault(ds => ds.Name == name);
        }

        public void RegisterObserver(DataSourceTreeView tree)
        {
            _observers.Add(tree);
        }

        public void UnregisterObserver(DataSourceTreeView tree)
        {
            _observers.Remove(tree);
        }

        public DataSource AddDataSource(string name, IEnumerable<string> symbols)
        {
            // The name is checked before anything touches the disk, and a duplicate throws
            // ArgumentException, so a failed call creates no folder.
            FileNameValidator.ValidateFileName(name);
            if (FindDataSource(name) != null)
                throw new ArgumentException("A data set named \"" + name + "\" already exists.");
            string folder = Path.Combine(_userFolder, name);
            Directory.CreateDirectory(folder);
            // Overwrites any existing symbols.txt; the DataSource built next reads it back, so
            // blank lines are dropped and symbols are trimmed.
            File.WriteAllLines(Path.Combine(folder, "symbols.txt"), symbols.ToArray());
            DataSource ds = new DataSource(name, folder, Provider);
            // The set is added before the observers are repopulated, so each tree shows it.
            DataSources.Add(ds);
            foreach (DataSourceTreeView tree in _observers)
                tree.Populate(this);
            return ds;
        }
    }

    public class DataSourceEventArgs : EventArgs
    {
        public DataSourceEventArgs(DataSource dataSource)
        {
            DataSource = dataSource;
        }

        public DataSource DataSource { get; private set; }
    }

    public class DataSourceSymbolEventArgs : DataSourceEventArgs
    {
        public DataSourceSymbolEventArgs(DataSource dataSource, string symbol)
            : base(dataSource)
        {
            Symbol = symbol;
        }

        public string Symbol { get; private set; }
    }

    public static class FileNameValidator
    {
        /// <summary>Throws when the name holds a character that no file name may hold.</summary>
        public static void ValidateFileName(string fileName)
        {
            // Only the text after the last slash or backslash is checked: "a/b?" is tested as "b?"
            // and rejected, as is a blank name.
            string name = fileName.Substring(fileName.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            if (name.Trim() == "" || name.IndexOfAny(new[] { ':', '*', '?', '"', '<', '>', '|', '\0' }) >= 0)
                throw new ArgumentException("\"" + name + "\" is not a valid file name.");
        }
    }
}
