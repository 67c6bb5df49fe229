using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RENTERO.Tests
{
    /// <summary>
    /// The program as a user runs it: the board stand-in on a pseudo-terminal linked as COM<n> in
    /// the working folder, and Form1 run as Main runs it, on its own UI thread. Controls are found
    /// by name; dialogs are answered with xdotool keystrokes.
    /// </summary>
    public sealed class App : IDisposable
    {
        // a new number each run, so a port saved by an earlier run is never taken for this one's
        private static int nextPort = Process.GetCurrentProcess().Id % 30000 * 10;
        public readonly string Port = "COM" + nextPort++;
        public readonly List<string> Board = new List<string>();
        public Form1 Form;
        private Process board;

        public App(string boardArgs = "", bool connect = true, string culture = null)
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "board.py")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            board = Process.Start(new ProcessStartInfo("python3", "-u " + Path.Combine(root, "stubs", "board.py") + " " + Port + " " + boardArgs)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = Environment.CurrentDirectory,
            });
            board.OutputDataReceived += (s, e) => { if (e.Data != null) lock (Board) Board.Add(e.Data); };
            board.BeginOutputReadLine();
            Until(() => File.Exists(Port), "board link");
            var shown = new ManualResetEvent(false);
            var ui = new Thread(() =>
            {
                if (culture != null)
                {
                    Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(culture);
                    Thread.CurrentThread.CurrentCulture.ClearCachedData();
                }
                Form = new Form1();
                Form.Shown += (s, e) => shown.Set();
                Application.Run(Form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            Assert.True(shown.WaitOne(60000), "window shown");
            if (connect)
            {
                Set("commportB", Port);
                Menu("connectToolStripMenuItem1");
                Until(() => Title.EndsWith("Connected") && Text("map_select_ss") != "0", "connected");
            }
        }

        public string Title => Ui(() => Form.Text);

        public T Ui<T>(Func<T> f) => (T)Form.Invoke(f);

        public void Ui(Action a) => Form.Invoke(a);

        public Control C(string name) => Ui(() => Form.Controls.Find(name, true).Single());

        public T C<T>(string name) where T : Control => (T)C(name);

        public string Text(string name) => Ui(() => C(name).Text);

        /// <summary>Types a field's text; a handler that shows a message runs while the test goes on.</summary>
        public void Set(string name, string text)
        {
            Control c = C(name);
            Form.BeginInvoke((Action)(() => c.Text = text));
        }

        /// <summary>
        /// Shows the button's tab and clicks it; the handler runs on the UI thread while the test
        /// goes on.
        /// </summary>
        public void Click(string name)
        {
            var b = (Button)C(name);
            Ui(() => C<TabControl>("tab1").SelectedTab = (TabPage)b.Parent);
            Form.BeginInvoke((Action)(() => b.PerformClick()));
        }

        public void Menu(string name)
        {
            var menus = ((MenuStrip)C("menuStrip1")).Items.Cast<ToolStripMenuItem>();
            ToolStripItem item = Ui(() => menus.SelectMany(m => m.DropDownItems.Cast<ToolStripItem>())
                .Concat(menus.SelectMany(m => m.DropDownItems.OfType<ToolStripMenuItem>().SelectMany(s => s.DropDownItems.Cast<ToolStripItem>())))
                .Single(i => i.Name == name));
            Form.BeginInvoke((Action)(() => item.PerformClick()));
        }

        /// <summary>Presses a key in the window, as a user would.</summary>
        public void Key(string key)
        {
            long id = Ui(() => (long)Form.Handle);
            Thread.Sleep(500);
            Xdo("windowfocus --sync " + id);
            // after a dialog Mono no longer knows which control has the keyboard: give it back
            Ui(() => (Form.ActiveControl ?? Form).Focus());
            Xdo("key " + key);
        }

        private static readonly string root = Xdo("search --maxdepth 0 --name \".*\"").Trim();

        private static string[] Dialogs(string title) =>
            Xdo("search --onlyvisible --maxdepth 1 --name \"^" + title + "$\"").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Where(w => w != root).ToArray();

        /// <summary>Waits for a dialog window titled title, types text (if any) and Return until it closes.</summary>
        public void Answer(string title, string text = null)
        {
            string[] found = null;
            Until(() => (found = Dialogs(title)).Length > 0, "dialog " + title);
            string id = found.Last();
            Thread.Sleep(500);
            Xdo("windowfocus --sync " + id);
            if (text != null)
                Xdo("type --delay 20 \"" + text + "\"");
            for (int i = 0; i < 4 && Dialogs(title).Contains(id); i++)
            {
                Xdo("windowfocus --sync " + id);
                Xdo("key Return");
                Thread.Sleep(i * 1000 + 300);
            }
            Assert.DoesNotContain(id, Dialogs(title));
        }

        /// <summary>Reads a private field of the form, for the rules the jobs rest on.</summary>
        public T Field<T>(string name) => Ui(() => (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form));

        public void SetField(string name, object value) => Ui(() => typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Form, value));

        /// <summary>Calls a private method of the form on its UI thread.</summary>
        public object Call(string name, params object[] args) => Ui(() => typeof(Form1).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, args));

        public bool BoardSaid(string line)
        {
            lock (Board) return Board.Contains(line);
        }

        public static string Xdo(string args)
        {
            var p = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true });
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }

        public void Until(Func<bool> condition, string what, int seconds = 30)
        {
            var sw = Stopwatch.StartNew();
            while (!condition())
            {
                if (sw.Elapsed.TotalSeconds > seconds)
                    lock (Board) Assert.True(false, "timed out waiting for " + what + "; title: " + Title + "; board: " + string.Join(" | ", Board.Skip(Board.Count - 15)));
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            try
            {
                Form.BeginInvoke((Action)(() => Form.Close()));
            }
            catch (InvalidOperationException) { }
            for (int i = 0; i < 100 && !Form.IsDisposed; i++)
                Thread.Sleep(100);
            if (!board.HasExited)
                board.Kill();
            board.WaitForExit();
            File.Delete(Port);
        }
    }
}
