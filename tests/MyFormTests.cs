/*
 * Drives the sampler's main form end to end on the shared forms thread: each test wraps its body
 * in Ui.Run, builds a form with NewForm, often starts a Board process that serves samples on
 * Board.Port, and queues answers to message and file dialogs ahead of time with Ui.Answer. Control
 * state is read by control name through Text, Idle and PortOpen, and saved settings are staged or
 * cleared in the per-user registry key MyForm. Parallel runs are disabled at assembly level, as
 * the tests share that registry key, the single port path and the forms thread.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EEGSampler.Tests
{
    public class MyFormTests
    {
        static MyForm NewForm()
        {
            // Show raises the form's Load event, so anything set up there is in place before a
            // test reads a control.
            var form = new MyForm();
            form.Show();
            return form;
        }

        static string Text(Form form, string control)
        {
            // Only top-level controls are searched by name; a name not found there gives null and
            // the Text read throws.
            return form.Controls[control].Text;
        }

        //pick the capture settings and press the button
        static void StartCapture(MyForm form, string seconds, bool continuous)
        {
            // The port name must match the Board path, or the open fails as in the unplugged case
            // below.
            form.Controls["comboBox1"].Text = Board.Port;
            form.Controls["comboBox2"].Text = "115200";
            form.Controls["comboBox3"].Text = seconds;
            ((CheckBox)form.Controls["checkbox1"]).Checked = continuous;
            ((Button)form.Controls["button1"]).PerformClick();
        }

        static bool Idle(MyForm form)
        {
            // The button returns to this label once no capture is running, so a test can poll it
            // to tell that a capture has ended.
            return Text(form, "button1") == "Click to Start Sampling";
        }

        static bool PortOpen(MyForm form)
        {
            // serialPort1 is private, so it is read through reflection.
            return ((SerialPort)Ui.Field(form, "serialPort1")).IsOpen;
        }

        [Fact]
        public void StartShowsPortsSavedSettingsAndTime() => Ui.Run(() =>
        {
            // A Board with no values just makes the port exist, so that it appears in the form's
            // port list.
            using (new Board(new int[0]))
            {
                // Values named after the controls stand in for settings saved by an earlier run;
                // the form must restore all four when it starts.
                var key = Application.UserAppDataRegistry.CreateSubKey("MyForm");
                key.SetValue("comboBox1", Board.Port);
                key.SetValue("comboBox2", "57600");
                key.SetValue("comboBox3", "30");
                key.SetValue("checkbox1", true);
                MyForm form = NewForm();
                Assert.Equal(new[] { "File", "About" }, form.MainMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text));
                Assert.Equal(SerialPort.GetPortNames(), ((ComboBox)form.Controls["comboBox1"]).Items.Cast<string>());
                Assert.Equal(new[] { Board.Port, "57600", "30" }, new[] { Text(form, "comboBox1"), Text(form, "comboBox2"), Text(form, "comboBox3") });
                Assert.True(((CheckBox)form.Controls["checkbox1"]).Checked);
                // The time box must parse as a date within a minute of now.
                Assert.InRange(DateTime.Now - DateTime.Parse(Text(form, "textBox1")), TimeSpan.Zero, TimeSpan.FromMinutes(1));
                form.Dispose();
                //settings saved without the checkbox
                key.DeleteValue("checkbox1");
                form = NewForm();
                Assert.Equal(Board.Port, Text(form, "comboBox1"));
                Assert.False(((CheckBox)form.Controls["checkbox1"]).Checked);
                form.Dispose();
            }
        });

        [Fact]
        public void CaptureAsksForSettingsAndForAPortThatOpens() => Ui.Run(() =>
        {
            // Removing the key ensures that no saved port or sampling time fills the empty boxes.
            Application.UserAppDataRegistry.DeleteSubKeyTree("MyForm", false);
            MyForm form = NewForm();
            form.Controls["comboBox2"].Text = "57600";
            // The answer is armed before the click because the message box blocks until the timer
            // presses OK.
            var seen = Ui.Answer(Ui.Click("OK"));
            ((Button)form.Controls["button1"]).PerformClick();
            Assert.Equal(new[] { "Settings Not Made: Please Select Port, Baud Rate & Sampling Time!" }, seen);
            Assert.True(Idle(form));
            Assert.False(PortOpen(form));
            form.Dispose();
            //the board is unplugged after the port list is made
            var board = new Board(new int[0]);
            form = NewForm();
            board.Dispose();
            seen = Ui.Answer(Ui.Click("OK"));
            StartCapture(form, "5", false);
            Assert.Equal(new[] { "Port Not Opened: No such file or directory" }, seen);
            Assert.True(Idle(form));
            Assert.False(PortOpen(form));
            form.Dispose();
        });

        [Fact]
        public void OpenRestoresTheFileAndSaveWritesItBack() => Ui.Run(() =>
        {
            string file = Path.GetTempFileName() + ".eeg", copy = Path.GetTempFileName() + ".eeg";
            // Lines hold time, port, baud and seconds, then a count (2 here, 1 in the print test)
            // equal to the number of triplets that follow; each triplet is one sample of channels
            // 1, 2 and 3.
            File.WriteAllLines(file, new[] { "13/12/2026 10:00:00", Board.Port, "57600", "15", "2", "11", "12", "13", "21", "22", "23" });
            using (new Board(new int[0]))
            {
                MyForm form = NewForm();
                Ui.Answer(Ui.File(file, "Open"));
                Ui.Menu(form, "openToolStripMenuItem");
                Assert.Equal(new[] { "13/12/2026 10:00:00", Board.Port, "57600", "15" },
                    new[] { Text(form, "textBox1"), Text(form, "comboBox1"), Text(form, "comboBox2"), Text(form, "comboBox3") });
                Assert.Equal(new short[] { 11, 21 }, form.intSampleArray1.Take(2));
                Assert.Equal(new short[] { 12, 22 }, form.intSampleArray2.Take(2));
                Assert.Equal(new short[] { 13, 23 }, form.intSampleArray3.Take(2));
                // Two steps: the save dialog, then the message box that follows it.
                Ui.Answer(Ui.File(copy, "Save"), Ui.Click("OK"));
                Ui.Menu(form, "saveToolStripMenuItem");
                Assert.Equal(File.ReadAllLines(file), File.ReadAllLines(copy));
                form.Dispose();
            }
        });

        [Fact]
        public void AboutShowsItsBox() => Ui.Run(() =>
        {
            MyForm form = NewForm();
            var seen = Ui.Answer(Ui.Click("OK"));
            Ui.Menu(form, "aboutToolStripMenuItem");
            Assert.StartsWith("ObveFen EEG Sampler: ObveFen EEG Sampler App V1.0", seen.Single());
            form.Dispose();
        });

        [Fact]
        public void CaptureReadsTheChannelsInOrderAndSavesTheSettings() => Ui.Run(() =>
        {
            // Values are sent interleaved, so value 3i+c lands in slot i of channel c+1; for
            // example, slot 2 of channel 2 gets (3·2+1) % 997 = 7.
            using (var board = new Board(Enumerable.Range(0, 3750).Select(v => v % 997), "-"))
            {
                MyForm form = NewForm();
                StartCapture(form, "5", false);
                Assert.True(Ui.WaitFor(() => Idle(form), 20));
                Assert.Equal(Enumerable.Range(0, 1250).Select(i => (short)(3 * i % 997)), form.intSampleArray1.Take(1250));
                Assert.Equal(Enumerable.Range(0, 1250).Select(i => (short)((3 * i + 1) % 997)), form.intSampleArray2.Take(1250));
                Assert.Equal(Enumerable.Range(0, 1250).Select(i => (short)((3 * i + 2) % 997)), form.intSampleArray3.Take(1250));
                Assert.False(PortOpen(form));
                // Commands arrive through asynchronous output events, so the test waits for both
                // before checking their order.
                Assert.True(Ui.WaitFor(() => board.Commands().Length == 2, 2));
                Assert.Equal(new[] { "t", "s" }, board.Commands());
                form.Dispose();
                // A fresh form must show the settings the capture saved, with continuous mode off
                // as it was started.
                MyForm next = NewForm();
                Assert.Equal(new[] { Board.Port, "115200", "5" }, new[] { Text(next, "comboBox1"), Text(next, "comboBox2"), Text(next, "comboBox3") });
                Assert.False(((CheckBox)next.Controls["checkbox1"]).Checked);
                next.Dispose();
            }
        });

        [Fact]
        public void ButtonStopsACaptureEarly() => Ui.Run(() =>
        {
            using (var board = new Board(Enumerable.Range(0, 45000)))
            {
                MyForm form = NewForm();
                StartCapture(form, "60", false);
                // A condition that never holds just pumps messages for a second, so the capture is
                // under way before the button is pressed.
                Ui.WaitFor(() => false, 1);
                Assert.False(Idle(form));
                ((Button)form.Controls["button1"]).PerformClick();
                Assert.True(Idle(form));
                Assert.False(PortOpen(form));
                Assert.True(Ui.WaitFor(() => board.Commands().Length == 2, 2));
                Assert.Equal(new[] { "t", "s" }, board.Commands());
                form.Dispose();
            }
        });

        [Fact]
        public void ContinuousCaptureScrollsWithoutLosingSamples() => Ui.Run(() =>
        {
            // Only channel 1 counts up, by one per sample, so any gap or repeat after scrolling
            // breaks the run of +1 steps checked below.
            using (new Board(Enumerable.Range(0, 3000).SelectMany(i => new[] { i, 0, 0 })))
            {
                MyForm form = NewForm();
                StartCapture(form, "5", true);
                // Once slot 0 holds more than 500, the buffer has scrolled at least that many
                // samples.
                Assert.True(Ui.WaitFor(() => form.intSampleArray1[0] > 500, 15));
                ((Button)form.Controls["button1"]).PerformClick();
                // The last slot waits for the next sample: it still holds the one shifted left.
                short[] ch1 = form.intSampleArray1.Take(1249).ToArray();
                Assert.All(Enumerable.Range(1, 1248), i => Assert.Equal(ch1[i - 1] + 1, ch1[i]));
                form.Dispose();
            }
        });

        [Fact]
        public void BoardStoppingInsideASampleEndsTheCapture() => Ui.Run(() =>
        {
            // 31 values make ten full triplets plus one lone value, so the board stops partway
            // through a sample.
            using (new Board(Enumerable.Range(0, 31)))
            {
                MyForm form = NewForm();
                var seen = Ui.Answer(Ui.Click("OK"));
                StartCapture(form, "5", false);
                Assert.True(Ui.WaitFor(() => seen.Count == 1, 5));
                Assert.Equal("Timeout exception: Port not responding", seen[0]);
                Assert.True(Idle(form));
                Assert.False(PortOpen(form));
                form.Dispose();
            }
        });

        [Fact]
        public void PrintPutsTheHeaderOnALandscapePage() => Ui.Run(() =>
        {
            // The printed page is expected to appear as a new PDF in this directory.
            string file = Path.GetTempFileName() + ".eeg", pdfs = Environment.GetEnvironmentVariable("HOME") + "/PDF";
            File.WriteAllLines(file, new[] { "Print test 1", Board.Port, "28800", "30", "1", "100", "200", "300" });
            Directory.CreateDirectory(pdfs);
            int before = Directory.GetFiles(pdfs, "*.pdf").Length;
            using (new Board(new int[0]))
            {
                MyForm form = NewForm();
                Ui.Answer(Ui.File(file, "Open"));
                Ui.Menu(form, "openToolStripMenuItem");
                Ui.Answer(Ui.Click("OK"));
                Ui.Menu(form, "printToolStripMenuItem");
                form.Dispose();
            }
            Assert.True(Ui.WaitFor(() => Directory.GetFiles(pdfs, "*.pdf").Length > before, 30));
            string pdf = new DirectoryInfo(pdfs).GetFiles("*.pdf").OrderBy(f => f.LastWriteTime).Last().FullName;
            // The pause gives the new file time to be written out before it is read.
            System.Threading.Thread.Sleep(1000);
            string info = Output("pdfinfo", pdf), text = Output("pdftotext", "-raw " + pdf + " -");
            // The pattern requires exactly one page and captures width and height; width greater
            // than height means landscape.
            Match size = Regex.Match(info, @"Pages: +1\n(.|\n)*Page size: +(\d+) x (\d+)");
            Assert.True(size.Success, info);
            Assert.True(int.Parse(size.Groups[2].Value) > int.Parse(size.Groups[3].Value), info);
            Assert.Contains("OBVEFEN EEG PLOT, Print test 1", text);
            Assert.Contains("Baud Rate: 28800 COM Port: " + Board.Port + ", Sampling Time: 30 seconds", text);
        });

        static string Output(string command, string arguments)
        {
            var start = new ProcessStartInfo(command, arguments);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            // Standard output is read to the end before the process is disposed, so the caller
            // gets all of it.
            using (Process process = Process.Start(start)) { return process.StandardOutput.ReadToEnd(); };
        }

        [Fact]
        public void ExitAsksAndClosesOnlyOnYes() => Ui.Run(() =>
        {
            MyForm form = NewForm();
            // No must leave the form open and visible; only Yes disposes it.
            Ui.Answer(Ui.Click("No"));
            Ui.Menu(form, "exitToolStripMenuItem");
            Assert.False(form.IsDisposed);
            Assert.True(form.Visible);
            Ui.Answer(Ui.Click("Yes"));
            Ui.Menu(form, "exitToolStripMenuItem");
            Assert.True(form.IsDisposed);
        });
    }
}
