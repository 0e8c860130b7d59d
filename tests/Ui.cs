using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

namespace EEGSampler.Tests
{
    // Mono's Windows Forms is not thread-safe: every form of the run lives on this one thread.
    static class Ui
    {
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        static Ui()
        {
            var thread = new Thread(() => { foreach (Action job in work.GetConsumingEnumerable()) job(); });
            thread.IsBackground = true;
            thread.Start();
        }

        //run a test on the forms thread
        public static void Run(Action test)
        {
            Exception error = null;
            var done = new ManualResetEventSlim();
            work.Add(() => { try { test(); } catch (Exception e) { error = e; } done.Set(); });
            done.Wait();
            if (error != null) { ExceptionDispatchInfo.Capture(error).Throw(); };
        }

        //pump messages until the condition holds or the time is up
        public static bool WaitFor(Func<bool> condition, double seconds)
        {
            DateTime until = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < until) { Application.DoEvents(); Thread.Sleep(1); };
            return condition();
        }

        //answer the next dialogs, one step each, from a timer; lists "caption: text" of each
        public static List<string> Answer(params Action<Form>[] steps)
        {
            var seen = new List<string>();
            var timer = new System.Windows.Forms.Timer();
            timer.Interval = 200;
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => !(f is MyForm));
                if (dialog == null || dialog.Tag != null) { return; };
                dialog.Tag = seen;
                FieldInfo text = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                seen.Add(dialog.Text + ": " + text?.GetValue(dialog));
                if (seen.Count == steps.Length) { timer.Stop(); };
                //after this tick, so that a dialog that the step opens is answered too
                Action<Form> step = steps[seen.Count - 1];
                dialog.BeginInvoke((Action)(() => step(dialog)));
            };
            timer.Start();
            return seen;
        }

        public static Action<Form> Click(string button)
        {
            return f => All(f).OfType<Button>().First(b => b.Text == button).PerformClick();
        }

        //type a path into a file dialog and press its button
        public static Action<Form> File(string path, string button)
        {
            return f =>
            {
                All(f).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                Click(button)(f);
            };
        }

        static IEnumerable<Control> All(Control c)
        {
            return c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(All(k)));
        }

        public static void Menu(Form form, string item)
        {
            foreach (ToolStripMenuItem menu in form.MainMenuStrip.Items)
            {
                if (menu.Name == item) { menu.PerformClick(); return; };
                foreach (ToolStripItem entry in menu.DropDownItems) { if (entry.Name == item) { entry.PerformClick(); return; }; };
            };
        }

        public static object Field(MyForm form, string name)
        {
            return typeof(MyForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        public static string Root()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs"))) { dir = Path.GetDirectoryName(dir.TrimEnd('/')); };
            return dir;
        }
    }

    //the board's stand-in, stubs/board.py, sending the given lines, then the values, on Board.Port
    sealed class Board : IDisposable
    {
        public const string Port = "/dev/ttyUSB7";
        readonly List<string> Received = new List<string>();
        readonly Process process;

        public Board(IEnumerable<int> values, params string[] lines)
        {
            string file = Path.GetTempFileName();
            System.IO.File.WriteAllLines(file, lines.Concat(values.Select(v => v.ToString())));
            var start = new ProcessStartInfo("python3", "\"" + Ui.Root() + "/stubs/board.py\" " + file + " " + Port);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            process = Process.Start(start);
            process.OutputDataReceived += (s, e) => { lock (Received) { if (e.Data != null) { Received.Add(e.Data); }; }; };
            process.BeginOutputReadLine();
            //wait for its "board on" line
            for (int i = 0; i < 500 && Commands().Length == Received.Count; i++) { Thread.Sleep(10); };
        }

        //the commands the board took, "t" and "s"
        public string[] Commands()
        {
            lock (Received) { return Received.Where(l => !l.StartsWith("board on")).ToArray(); };
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
            System.IO.File.Delete(Port);
        }
    }
}
