/*
 * Holds the program-wide services in one lazily created instance and fans sign-in, on-demand and
 * recent-strategy changes out to every open main window. The constructor builds the services in
 * dependency order, and later members read and change them through the instance. SettingsStore
 * underlies most persisted state, including the recent list, the default account, the on-demand
 * flag and window placement. It keeps key=value pairs in memory and rewrites its whole file on
 * each Set, so every change is on disk as soon as it is made.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Media;
using System.Windows.Forms;
using Fidelity.Components;
using WealthLab;
using WealthLab.ChartControl;

namespace WealthLabPro
{
    /// <summary>
    /// The program's state, shared by every main window: settings, data, strategies, the
    /// providers and the order book.
    /// </summary>
    public class MainModule
    {
        /// <summary>
        /// Stays null until Instance is first read; that read runs the constructor, and later reads
        /// return the same object.
        /// </summary>
        private static MainModule _instance;

        public static MainModule Instance
        {
            get { return _instance ?? (_instance = new MainModule()); }
        }

        /// <summary>
        /// DataPath is created before Settings because the settings file lives inside it, and
        /// DataSources is built before BrokerProvider and StreamingProvider, which both receive it.
        /// </summary>
        private MainModule()
        {
            DataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WealthLabPro");
            Directory.CreateDirectory(DataPath);
            Settings = new SettingsStore(Path.Combine(DataPath, "Settings.txt"));
            HelpProvider = new HelpProvider();
            // The help path is assigned even when the file is absent; ContextSensitiveHelp checks
            // for the file before using it.
            HelpProvider.HelpNamespace = HelpFile;
            Renderer = new ChartRenderer();
            DataSources = new DataSourceManager(Path.Combine(ProgramFolder, "Data"), Path.Combine(DataPath, "DataSets"));
            Strategies = new StrategyManager(Path.Combine(DataPath, "Strategies"));
            Executor = new StrategyExecutor();
            DataRange = new DataRange(0);
            AuthProvider = new AuthenticationProvider();
            BrokerProvider = new BrokerProvider(DataSources);
            TradeManager = new TradeManager();
            StreamingProvider = new StreamingDataProvider(DataSources);
        }

        public static string ProgramFolder
        {
            get { return Path.GetDirectoryName(Application.ExecutablePath); }
        }

        private static string HelpFile
        {
            get { return Path.Combine(ProgramFolder, "WealthLabPro.chm"); }
        }

        public static IEnumerable<MainForm> MainForms
        {
            // ToList takes a snapshot, so the loops in Authenticate, UnAuthenticate and
            // SetOnDemand walk a fixed list rather than the live OpenForms collection.
            get { return Application.OpenForms.OfType<MainForm>().ToList(); }
        }

        public static void NotImplemented()
        {
            MessageBox.Show("This feature is not implemented.", Application.ProductName);
        }

        public string DataPath { get; private set; }
        public HelpProvider HelpProvider { get; private set; }
        public SettingsStore Settings { get; private set; }
        public ChartRenderer Renderer { get; private set; }
        public DataSourceManager DataSources { get; private set; }
        public StrategyManager Strategies { get; private set; }
        public StrategyExecutor Executor { get; private set; }
        public DataRange DataRange { get; set; }
        public AuthenticationProvider AuthProvider { get; private set; }
        public TradeManager TradeManager { get; private set; }
        public StreamingDataProvider StreamingProvider { get; private set; }

        public BrokerProvider BrokerProvider { get; private set; }

        public bool IsAuthenticated
        {
            get { return AuthProvider.IsAuthenticated; }
        }

        public IEnumerable<string> AccountNumbers
        {
            // When signed out this is empty, which makes DefaultAccountNumber fall back to an
            // empty string.
            get { return IsAuthenticated ? BrokerProvider.Accounts.Select(a => a.AccountNumber) : new string[0]; }
        }

        public string DefaultAccountNumber
        {
            // A saved DefaultAccount wins; otherwise the first account is used. For example, with
            // no saved value and accounts A1 and A2 this gives A1, and when signed out it gives
            // "".
            get { return Settings.Get("DefaultAccount", AccountNumbers.FirstOrDefault() ?? ""); }
        }

        /// <summary>
        /// Returns true at once when already signed in, with no prompt. Windows are switched to the
        /// signed-in state only after AuthProvider.Authenticate succeeds, so a failed or cancelled
        /// sign-in leaves them unchanged.
        /// </summary>
        public bool Authenticate()
        {
            if (IsAuthenticated)
                return true;
            if (!AuthProvider.Authenticate())
                return false;
            foreach (MainForm form in MainForms)
                form.ShowLoggedInState(true);
            return true;
        }

        public void UnAuthenticate()
        {
            // The logout runs without checking the current state, and every window is then shown
            // as signed out.
            AuthProvider.LogOut();
            foreach (MainForm form in MainForms)
                form.ShowLoggedInState(false);
        }

        public string StrategyTemplateCode
        {
            get
            {
                string file = Path.Combine(DataPath, "TemplateCode.txt");
                // A TemplateCode.txt in DataPath overrides the built-in template; the setter
                // creates or overwrites that file.
                return File.Exists(file) ? File.ReadAllText(file) : WealthScript.TemplateCode;
            }
            set { File.WriteAllText(Path.Combine(DataPath, "TemplateCode.txt"), value); }
        }

        /// <summary>The names of the strategies opened last, newest first.</summary>
        public List<string> RecentStrategies
        {
            // The list is stored as one '|'-joined value, and empty pieces are dropped so a
            // missing setting yields an empty list rather than one blank name.
            get { return Settings.Get("RecentStrategies", "").Split('|').Where(s => s != "").ToList(); }
        }

        /// <summary>
        /// Unnamed strategies are not recorded. An existing name is moved to the front and the list
        /// is cut to ten; for example, "B|A|C" becomes "A|B|C" when A is opened.
        /// </summary>
        public void AddStrategyToMRU(Strategy s)
        {
            if (string.IsNullOrEmpty(s.Name))
                return;
            List<string> recent = RecentStrategies;
            recent.Remove(s.Name);
            recent.Insert(0, s.Name);
            Settings.Set("RecentStrategies", string.Join("|", recent.Take(10)));
            if (HomeForm.Instance != null)
                HomeForm.Instance.ShowRecent();
        }

        /// <summary>Menu items of the plug-ins beside the program.</summary>
        public IEnumerable<DynamicMenuItem> DynamicMenuitems
        {
            get
            {
                // Each read scans ProgramFolder again and builds new instances of every
                // DynamicMenuItem type found; ToList creates them once per read.
                AssemblyLoader loader = new AssemblyLoader();
                loader.BaseClass = "DynamicMenuItem";
                loader.Path = ProgramFolder;
                return loader.Types.Select(t => (DynamicMenuItem)loader.CreateInstance(t)).ToList();
            }
        }

        public IEnumerable<string> WorkspaceMenuItems
        {
            get
            {
                string folder = Path.Combine(DataPath, "Workspaces");
                if (!Directory.Exists(folder))
                    return new string[0];
                // Lists the .ws files by name without extension, sorted; a missing Workspaces
                // folder gives an empty list.
                return Directory.GetFiles(folder, "*.ws").Select(Path.GetFileNameWithoutExtension).OrderBy(s => s).ToList();
            }
        }

        public void SetOnDemand(bool onDemand)
        {
            // The choice is saved first, then applied to the data manager and shown in every main
            // window.
            Settings.Set("OnDemandDataEnabled", onDemand);
            DataSources.OnDemandUpdatesEnabled = onDemand;
            foreach (MainForm form in MainForms)
                form.SetOnDemand(onDemand);
        }

        /// <summary>Asks a name and symbols, and adds the data set to every main window's tree.</summary>
        public void CreateNewDataSource()
        {
            // The dialog is built in code and disposed by the using block, including on the early
            // return after Cancel.
            using (Form dlg = new Form())
            {
                dlg.Text = "New Data Set";
                dlg.FormBorderStyle = FormBorderStyle.FixedDialog;
                dlg.ClientSize = new Size(320, 150);
                TextBox name = new TextBox { Bounds = new Rectangle(100, 12, 200, 20) };
                TextBox symbols = new TextBox { Bounds = new Rectangle(100, 44, 200, 20) };
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(140, 110, 75, 25) };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(225, 110, 75, 25) };
                dlg.Controls.AddRange(new Control[] {
                    new Label { Text = "Name:", Bounds = new Rectangle(12, 15, 85, 20) }, name,
                    new Label { Text = "Symbols:", Bounds = new Rectangle(12, 47, 85, 20) }, symbols,
                    new Label { Text = "Separate the symbols with commas or spaces.", Bounds = new Rectangle(12, 75, 300, 20) }, ok, cancel });
                dlg.AcceptButton = ok;
                dlg.CancelButton = cancel;
                if (dlg.ShowDialog() != DialogResult.OK)
                    return;
                try
                {
                    // The name is trimmed, and the symbols are upper-cased and split on commas and
                    // spaces with empties dropped; for example, "msft, aapl  ibm" gives MSFT,
                    // AAPL, IBM.
                    DataSources.AddDataSource(name.Text.Trim(),
                        symbols.Text.ToUpper().Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries));
                }
                catch (Exception exc)
                {
                    // Any error from AddDataSource is shown under the dialog's title, and no data
                    // set is added.
                    MessageBox.Show(exc.Message, dlg.Text);
                }
            }
        }

        public void ContextSensitiveHelp(string topic)
        {
            // The help topic opens only when the installed help file exists; otherwise an
            // information box names the topic.
            if (File.Exists(HelpFile))
                Help.ShowHelp(null, HelpFile, HelpNavigator.Topic, topic);
            else
                MessageBox.Show("Help on \"" + topic + "\" is not available: the help file is not installed.",
                    Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public bool NavigateToThirdPartySite(string url)
        {
            // Only asks for confirmation: true means the user chose Yes, and the caller must open
            // the URL itself.
            return MessageBox.Show("You are leaving " + Application.ProductName + " for a third-party site:\n" + url + "\n\nContinue?",
                Application.ProductName, MessageBoxButtons.YesNo) == DialogResult.Yes;
        }

        public void SaveSettings()
        {
            Settings.Save();
        }

        public void PlaySound(UnmanagedMemoryStream sound, bool wait)
        {
            // The stream is rewound so the same sound resource can be played again after an
            // earlier play has read it to its end.
            sound.Position = 0;
            using (SoundPlayer player = new SoundPlayer(sound))
            {
                // With wait true, PlaySync blocks until the sound ends; otherwise Play returns at
                // once.
                try
                {
                    if (wait)
                        player.PlaySync();
                    else
                        player.Play();
                }
                catch (Exception exc)
                {
                    // a machine without a sound device plays nothing
                    System.Diagnostics.Trace.WriteLine(exc.Message);
                }
            }
        }
    }

    /// <summary>
    /// Settings kept as key=value lines in one file, written on every change.
    /// </summary>
    public class SettingsStore
    {
        private readonly string _fileName;
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public SettingsStore(string fileName)
        {
            _fileName = fileName;
            // Only the first '=' splits a line, so "A=b=c" stores key A with value "b=c". Lines
            // with no '=', or with '=' first, are skipped, and a repeated key keeps its last
            // value.
            if (File.Exists(fileName))
                foreach (string line in File.ReadAllLines(fileName))
                {
                    int idx = line.IndexOf('=');
                    if (idx > 0)
                        _values[line.Substring(0, idx)] = line.Substring(idx + 1);
                }
        }

        public string Get(string name, string defaultValue)
        {
            string value;
            return _values.TryGetValue(name, out value) ? value : defaultValue;
        }

        public bool Get(string name, bool defaultValue)
        {
            bool value;
            // A missing key reads as "", which fails to parse and returns the default. "True" or
            // "false" parse in any case.
            return bool.TryParse(Get(name, ""), out value) ? value : defaultValue;
        }

        public int Get(string name, int defaultValue)
        {
            int value;
            return int.TryParse(Get(name, ""), out value) ? value : defaultValue;
        }

        /// <summary>Restores the form's bounds and window state saved under the name.</summary>
        public void Get(Form form, string name)
        {
            // Bounds are stored as "x,y,w,h", and any unparseable part becomes -1. For example,
            // "10,20,800,600" places the form at (10,20) with size 800x600.
            int[] b = Get(name + ".Bounds", "").Split(',').Select(s => { int i; return int.TryParse(s, out i) ? i : -1; }).ToArray();
            // Bounds are applied only with exactly four parts and a positive width and height.
            // Manual start position keeps the restored location from being replaced when the form
            // is shown.
            if (b.Length == 4 && b[2] > 0 && b[3] > 0)
            {
                form.StartPosition = FormStartPosition.Manual;
                form.SetBounds(b[0], b[1], b[2], b[3]);
            }
            // A missing state keeps the form's current one; a stored name that is not a
            // FormWindowState member makes Enum.Parse throw.
            form.WindowState = (FormWindowState)Enum.Parse(typeof(FormWindowState), Get(name + ".State", form.WindowState.ToString()));
        }

        public void Set(string name, string value)
        {
            // Carriage returns are removed and line feeds become spaces so each value stays on one
            // line of the file. The whole file is then rewritten.
            _values[name] = value.Replace("\r", "").Replace("\n", " ");
            Save();
        }

        public void Set(string name, bool value)
        {
            Set(name, value.ToString());
        }

        public void Set(string name, int value)
        {
            Set(name, value.ToString());
        }

        public void Set(Form form, string name)
        {
            // A maximized or minimized form saves its RestoreBounds, so restoring gives its normal
            // size. Minimized is stored as Normal so the window does not reopen minimized.
            Rectangle r = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
            Set(name + ".Bounds", r.X + "," + r.Y + "," + r.Width + "," + r.Height);
            Set(name + ".State", form.WindowState == FormWindowState.Minimized ? "Normal" : form.WindowState.ToString());
        }

        public void Save()
        {
            // Writes every entry in dictionary order, replacing the file's previous contents.
            File.WriteAllLines(_fileName, _values.Select(kv => kv.Key + "=" + kv.Value).ToArray());
        }
    }
}
