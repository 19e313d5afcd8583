using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;

[assembly: Apartment(ApartmentState.STA)]

namespace WealthLabPro.Tests
{
    /// <summary>
    /// Starts the program as Program.Main does, on a fresh data folder, and reaches MainForm's
    /// controls and handlers by name.
    /// </summary>
    public static class Harness
    {
        public static readonly List<string> Dialogs = new List<string>();
        public static DialogResult Answer = DialogResult.OK;
        private static readonly System.Windows.Forms.Timer _watcher = new System.Windows.Forms.Timer { Interval = 50 };

        static Harness()
        {
            // Modal dialogs record their text and are answered with Answer.
            _watcher.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    // Mono's message box draws its text instead of holding it in a control.
                    FieldInfo message = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    Dialogs.Add(f.Text + ": " + (message == null ? "" : message.GetValue(f) + " ") + string.Join(" ", AllControls(f).Select(c => c.Text)));
                    // Closed from the message loop, not in this tick, so a box shown while it closes is answered too.
                    DialogResult answer = Answer;
                    f.BeginInvoke((MethodInvoker)delegate { f.DialogResult = answer; f.Close(); });
                }
            };
            _watcher.Start();
        }

        public static IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control child in AllControls(c))
                    yield return child;
            }
        }

        /// <summary>A new data folder and a new start: settings are read again, the first window does the one-time setup.</summary>
        public static MainForm Start(bool freshData = true)
        {
            CloseAll();
            if (freshData)
            {
                string home = Path.Combine(Path.GetTempPath(), "wlp-tests-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(home);
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            }
            typeof(MainModule).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(MainForm).GetField("_firstWindow", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
            typeof(MainForm).GetField("_mainFormCount", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
            // a new process has no single-instance windows left over
            foreach (Type type in typeof(MainForm).Assembly.GetTypes().Where(t => typeof(Form).IsAssignableFrom(t)))
            {
                PropertyInfo instance = type.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static);
                if (instance != null && instance.CanWrite)
                    instance.SetValue(null, null);
            }
            Dialogs.Clear();
            Answer = DialogResult.OK;
            MainForm form = new MainForm();
            form.Show();
            Pump();
            return form;
        }

        public static void CloseAll()
        {
            typeof(MainForm).GetField("_hardExit", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
            foreach (Form f in Application.OpenForms.Cast<Form>().Reverse().ToList())
                f.Close();
            Pump();
            typeof(MainForm).GetField("_hardExit", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        }

        public static void Pump(int milliseconds = 100)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            do
            {
                Application.DoEvents();
                Application.RaiseIdle(EventArgs.Empty); // as the program's message loop does
                Thread.Sleep(10);
            }
            while (DateTime.Now < end);
        }

        public static T Get<T>(object target, string name)
        {
            Type type = target.GetType();
            const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
            FieldInfo field = type.GetField(name, all);
            if (field != null)
                return (T)field.GetValue(target);
            return (T)type.GetProperty(name, all).GetValue(target, null);
        }

        /// <summary>Calls a method by name, e.g. a handler with (sender, EventArgs.Empty).</summary>
        public static object Call(object target, string name, params object[] args)
        {
            MethodInfo method = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
                .First(m => m.Name == name && m.GetParameters().Length == args.Length);
            object result = method.Invoke(target, args);
            Pump(50);
            return result;
        }

        /// <summary>Clicks a tool strip item or button held in a field of the form.</summary>
        public static void Click(object target, string field)
        {
            object item = Get<object>(target, field);
            if (item is ToolStripItem)
                ((ToolStripItem)item).PerformClick();
            else
                ((Button)item).PerformClick();
            Pump(50);
        }
    }
}
