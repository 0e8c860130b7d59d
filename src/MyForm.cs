/*
 * Captures three channels of short integer samples from a serial port, plots them live in three
 * stacked panels of a picture box, and saves, loads and prints captures. A start sends "t". It
 * sets the sample count to 250 per second times the chosen seconds and starts a timer. Each tick
 * reads three text lines per sample into three parallel arrays and draws the newest segment, and
 * stopping sends "s" and closes the port. The arrays, the counters and the cached screen Graphics
 * are shared by the timer, the menu handlers and the paint, print and load paths, and the file
 * menu stays disabled from a start until StopSampling. Every full redraw runs ShowGraticules and
 * then the per-channel plot methods, whose fixed pixel offsets must agree.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.IO.Ports;
using Microsoft.Win32;
using System.Drawing.Printing;
using System.IO;

namespace EEGSampler
{
    public partial class MyForm : Form
    {

        /// <summary>
        /// Seconds from comboBox3 or from a loaded file; it also sets the per-second grid in
        /// ShowGraticules, and while it is 0 no per-second lines are drawn.
        /// </summary>
        short intSamplingTime = 0;  //time for sampling in seconds
        short intTLCntr = 0; //sample timer counter
        /// <summary>
        /// Pixels per second, set in ShowGraticules as 960 / intSamplingTime; e.g. 15 s gives 64.
        /// It keeps its last value when the sampling time is 0.
        /// </summary>
        short intSecSp = 0; //x-axis screen space for 1 second
        short intScaledSmplVal = 0; //used to compute scaled sample values
        /// <summary>
        /// Index of the next sample to plot. Added to the current tick's read count, it gives the
        /// next slot to fill, and while sampling it is also the number of samples already shown.
        /// </summary>
        volatile short intCurrArrayCntr = 0; //sample count
        /// <summary>
        /// Set to 250 in the constructor; multiplied by the sampling time it gives intNumofSamples.
        /// </summary>
        short intSmplPerSec = 0; //sample size
        /// <summary>
        /// Samples per channel in the current capture or loaded file: 5, 15, 30 or 60 s give 1250,
        /// 3750, 7500 or 15000, all within the 20000-slot arrays and a short. Every x position is
        /// divided by it, and the plot loops only reach that division when it is above 0.
        /// </summary>
        short intNumofSamples = 0;//total number of samples
        /// <summary>
        /// True from a successful start until StopSampling; the tick loop stops reading when it is
        /// false, and RedrawGraticuleandPlots uses it to choose how many samples to draw.
        /// </summary>
        volatile bool samplingActive = false; //sampling state
        int samplingLastShownPoint;

        //plot parameters
        PointF point1 = new PointF();
        /// <summary>
        /// Like point1, a scratch endpoint reused by all three PlotCh*Sample methods; each call
        /// overwrites both, so nothing carries over between calls.
        /// </summary>
        PointF point2 = new PointF();
        /// <summary>
        /// Picture box Graphics made by CreateGraphics on the first start, open or save and kept
        /// until Exit; the timer draws live segments on it, and a later repaint replaces them with
        /// a redraw from the arrays.
        /// </summary>
        Graphics FormGraphic;
        /// <summary>
        /// Created on first use in ShowGraticules and shared by screen and print drawing; its width
        /// is switched between 2 and 1 on each call.
        /// </summary>
        Pen myBlackPen = null;
        /// <summary>
        /// Shared by the three plot methods, which set its width on every call because live
        /// updates, paint, load and print use 2, 2, 2.5 and 1.
        /// </summary>
        Pen myRedPen = null;
        /// <summary>
        /// White background fill for ShowGraticules, which reaches it as this.myBrush because a
        /// local of the same name there holds the black text brush.
        /// </summary>
        SolidBrush myBrush;
        Point ptStart;
        Point ptEnd;
        /// <summary>
        /// Channel 1 samples in capture order; arrays 1 to 3 are written and read at the same
        /// index, so one index addresses one three-channel sample.
        /// </summary>
        public short[] intSampleArray1;
        public short[] intSampleArray2;
        public short[] intSampleArray3;

        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.TextBox textBox1;
        /// <summary>
        /// Created in the constructor before InitializeComponent, which attaches
        /// TimerEventProcessor and sets the interval.
        /// </summary>
        private System.Windows.Forms.Timer myTimer;


        //on start of form
        public MyForm()
        {
            // printDocument1 and myTimer are created before InitializeComponent; that method adds
            // a Tick handler to myTimer and needs the timer to exist.
            printDocument1 = new PrintDocument();
            //form components
            this.myTimer = new System.Windows.Forms.Timer();

            //sample space
            intSampleArray1 = new short[20000];
            intSampleArray2 = new short[20000];
            intSampleArray3 = new short[20000];

            //fix samples per second
            intSmplPerSec = 250;
            myBrush = new SolidBrush(Color.White);
            try
            {
                InitializeComponent();
            }
            catch (Exception)
            {
                // If control setup throws, the partly built form is disposed before the exception
                // is passed on.
                Dispose();
                throw;
            }
        }

        //stop sampling
        private void StopSampling()
        {
            // The timer is stopped first so no further tick reads or draws; the port is left open
            // here, and each caller closes it and decides whether to send "s".
            myTimer.Stop();
            // 1 is the Minimum that button1_Click sets, so this returns the bar to empty.
            progressBar1.Value = 1;
            button1.Text = "Click to Start Sampling";
            samplingActive = false;
            // Re-enables the file menu items that button1_Click disables at start.
            openToolStripMenuItem.Enabled = true;
            saveToolStripMenuItem.Enabled = true;
            printToolStripMenuItem.Enabled = true;
            exitToolStripMenuItem.Enabled = true;
        }


        //sample timer event
        private void TimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {
            // Samples completed in this tick; new samples are written at intCurrArrayCntr +
            // myCounter.
            int myCounter = 0;
            // Set on a read timeout; it ends the loop and selects the error path below.
            bool myPortStatus = false;
            // Set when the buffer was scrolled in this tick, which switches the display from
            // incremental drawing to a full repaint.
            bool myShiftFlag = false;

            //update samples to buffer array
            // Drains whatever the port has buffered on this tick. It stops early on a timeout,
            // when sampling is switched off, or when the buffer holds intNumofSamples samples.
            // intCurrArrayCntr stays fixed here, so new samples land at intCurrArrayCntr +
            // myCounter.
            while ((serialPort1.BytesToRead > 0) && (!myPortStatus) && (samplingActive) && ((intCurrArrayCntr + myCounter) < intNumofSamples))
            {
                //read samples to temp array
                try
                {
                    // Each sample arrives as three text lines, channel 1, 2 and 3, each parsed as
                    // a short. For example, the lines "512", "300" and "0" put 512, 300 and 0 into
                    // one slot of the three arrays.
                    intSampleArray1[intCurrArrayCntr + myCounter] = short.Parse(serialPort1.ReadLine());
                    intSampleArray2[intCurrArrayCntr + myCounter] = short.Parse(serialPort1.ReadLine());
                    intSampleArray3[intCurrArrayCntr + myCounter] = short.Parse(serialPort1.ReadLine());
                    // Counted only after all three channels parse, so after a failed parse the
                    // same slot is filled again.
                    myCounter = myCounter + 1;

                    //check if we need to scroll the sample array left by one sample location
                    if (checkbox1.Checked && ((intCurrArrayCntr + myCounter) == intNumofSamples))
                    {
                        // Moves slots 1..N-1 down to 0..N-2 in each array, and slot N-1 keeps its
                        // old value until the next read overwrites it. With N = 1250, slot 1249
                        // moves to 1248 and the next sample goes into 1249.
                        Array.Copy(intSampleArray1, 1, intSampleArray1, 0, intNumofSamples - 1);
                        Array.Copy(intSampleArray2, 1, intSampleArray2, 0, intNumofSamples - 1);
                        Array.Copy(intSampleArray3, 1, intSampleArray3, 0, intNumofSamples - 1);
                        // intCurrArrayCntr is moved back, so the read index intCurrArrayCntr +
                        // myCounter stays at intNumofSamples - 1 for every sample that follows.
                        // After the loop it is moved on by the samples read in this tick.
                        intCurrArrayCntr = (short)(intCurrArrayCntr - 1);
                        myShiftFlag = true;
                    }
                }
                catch (TimeoutException)
                {
                    // ReadLine found no complete line within the 500 ms ReadTimeout set on the
                    // port.
                    myPortStatus = true;
                }
                catch (FormatException)
                {
                    // A line that is not a number, such as a partial first line, is skipped and
                    // its sample is read again from the lines that follow.
                };
            };

            //if port not respond, stop sampling
            if (myPortStatus == true)
            {
                // On a timeout the port is closed without sending "s", and a message box reports
                // it.
                StopSampling();
                serialPort1.Close();
                MessageBox.Show("Port not responding", "Timeout exception", MessageBoxButtons.OK);
            }
            else
            {
                //update display
                if (myShiftFlag == true)
                { 
                    //scroll left for continuous update
                    intCurrArrayCntr = (short)(intCurrArrayCntr + myCounter);
                    // After a scroll every point has moved one slot, so the whole picture box is
                    // invalidated and pictureBox1_Paint redraws all samples instead of one new
                    // segment.
                    pictureBox1.Invalidate();
                }
                else
                {
                    //update the latest plot
                    while (myCounter-- > 0)
                    {
                        // UpdatePlots draws the slot at intCurrArrayCntr, so the counter moves on
                        // only after drawing. At counter 10 with 3 samples read, slots 10, 11 and
                        // 12 are drawn and the counter ends at 13.
                        Rectangle bounds = new Rectangle(0, 0, pictureBox1.Bounds.Width, pictureBox1.Bounds.Height);
                        UpdatePlots(FormGraphic, bounds);
                        intCurrArrayCntr = (short)(intCurrArrayCntr + 1);
                    };

                }

                //close port if sample done
                if ((samplingActive == false) || (intCurrArrayCntr >= intNumofSamples))
                {
                    // Runs when samplingActive was cleared or the buffer holds intNumofSamples;
                    // "s" is sent before the port closes, as in button1_Click.
                    StopSampling();
                    serialPort1.WriteLine("s");
                    serialPort1.Close();
                };
            };
        }

        /// <summary>
        /// Builds the controls, lists the ports and restores saved settings from the registry
        /// subkey named after the form. It then hooks the timer with a 1 ms interval, and each tick
        /// reads everything already buffered. The subkey name comes from this.Name, set to "MyForm"
        /// in the designer block, so the registry lookup must stay after it. Ports are listed
        /// before the saved port name is applied. Each value is read by control name with the
        /// control's current value as the default. The checkbox value, written by button1_Click
        /// from a bool, is read back as text through Convert.ToBoolean.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.printToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.checkbox1 = new System.Windows.Forms.CheckBox();
            this.button1 = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.comboBox2 = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.comboBox3 = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.label4 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.serialPort1 = new System.IO.Ports.SerialPort(this.components);
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.printDialog1 = new System.Windows.Forms.PrintDialog();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.menuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.aboutToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(1051, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem,
            this.saveToolStripMenuItem,
            this.printToolStripMenuItem,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(40, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.Size = new System.Drawing.Size(103, 22);
            this.openToolStripMenuItem.Text = "Open";
            this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
            // 
            // saveToolStripMenuItem
            // 
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.Size = new System.Drawing.Size(103, 22);
            this.saveToolStripMenuItem.Text = "Save";
            this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
            // 
            // printToolStripMenuItem
            // 
            this.printToolStripMenuItem.Name = "printToolStripMenuItem";
            this.printToolStripMenuItem.Size = new System.Drawing.Size(103, 22);
            this.printToolStripMenuItem.Text = "Print";
            this.printToolStripMenuItem.Click += new System.EventHandler(this.printToolStripMenuItem_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(103, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(58, 20);
            this.aboutToolStripMenuItem.Text = "About";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // checkbox1
            // 
            this.checkbox1.Location = new System.Drawing.Point(43, 58);
            this.checkbox1.Name = "checkbox1";
            this.checkbox1.Size = new System.Drawing.Size(137, 23);
            this.checkbox1.TabIndex = 1;
            this.checkbox1.Text = "Continuous sampling";
            this.checkbox1.UseVisualStyleBackColor = true;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(183, 58);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(137, 23);
            this.button1.TabIndex = 1;
            this.button1.Text = "Click to Start Sampling";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(343, 35);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(56, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "COM Port:";
            // 
            // comboBox2
            // 
            this.comboBox2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox2.FormattingEnabled = true;
            this.comboBox2.Items.AddRange(new object[] {
            "14400",
            "28800",
            "57600",
            "115200"});
            this.comboBox2.Location = new System.Drawing.Point(604, 32);
            this.comboBox2.Name = "comboBox2";
            this.comboBox2.Size = new System.Drawing.Size(121, 21);
            this.comboBox2.TabIndex = 4;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(537, 35);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(61, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Baud Rate:\r\n";
            // 
            // comboBox3
            // 
            this.comboBox3.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox3.FormattingEnabled = true;
            this.comboBox3.Items.AddRange(new object[] {
            "5",
            "15",
            "30",
            "60"});
            this.comboBox3.Location = new System.Drawing.Point(852, 32);
            this.comboBox3.Name = "comboBox3";
            this.comboBox3.Size = new System.Drawing.Size(136, 21);
            this.comboBox3.TabIndex = 6;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(741, 35);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(105, 13);
            this.label3.TabIndex = 7;
            this.label3.Text = "Sampling Time (sec):";
            // 
            // progressBar1
            // 
            this.progressBar1.BackColor = System.Drawing.SystemColors.Window;
            this.progressBar1.Location = new System.Drawing.Point(446, 60);
            this.progressBar1.MarqueeAnimationSpeed = 1;
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(380, 20);
            this.progressBar1.Step = 1;
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBar1.TabIndex = 8;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(343, 63);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(97, 13);
            this.label4.TabIndex = 9;
            this.label4.Text = "Sampling Progress:";
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.SystemColors.Window;
            this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBox1.Location = new System.Drawing.Point(12, 90);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(1027, 555);
            this.pictureBox1.TabIndex = 12;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBox1_Paint);
            // 
            // serialPort1
            // 
            this.serialPort1.ReadTimeout = 500;
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // printDialog1
            // 
            this.printDialog1.UseEXDialog = true;
            // 
            // comboBox1
            // 
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new System.Drawing.Point(405, 32);
            this.comboBox1.MaxDropDownItems = 15;
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(121, 21);
            this.comboBox1.TabIndex = 13;
            // 
            // textBox1
            // 
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBox1.Location = new System.Drawing.Point(852, 60);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(165, 20);
            this.textBox1.TabIndex = 14;
            // 
            // MyForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
            this.ClientSize = new System.Drawing.Size(1051, 657);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.comboBox1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.comboBox3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.comboBox2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.checkbox1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "MyForm";
            this.Text = "ObveFen EEG Sampler";
            this.Load += new System.EventHandler(this.MyForm_Load);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

      

            findPorts();

            RegistryKey theKey = Application.UserAppDataRegistry.OpenSubKey(this.Name);
            if (theKey != null)
            {
                comboBox1.Text = theKey.GetValue(comboBox1.Name, comboBox1.Text).ToString();
                comboBox2.Text = theKey.GetValue(comboBox2.Name, comboBox2.Text).ToString();
                comboBox3.Text = theKey.GetValue(comboBox3.Name, comboBox3.Text).ToString();
                string myIntString;
                if (checkbox1.Checked == true)
                { myIntString = "True"; }
                else { myIntString = "False"; };
                checkbox1.Checked = Convert.ToBoolean(theKey.GetValue(checkbox1.Name, myIntString).ToString());
            }
            //create sampling timer
            myTimer.Tick += new EventHandler(TimerEventProcessor);
            myTimer.Interval = 1;
        }

        /// <summary>
        /// Fills comboBox1 with the serial port names present at this moment; if there are none,
        /// the list stays empty and a start asks for a port.
        /// </summary>
        private void findPorts()
        {
            string[] ports = SerialPort.GetPortNames();
            comboBox1.Items.AddRange(ports);
        }

        //open file
        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Reads the text format that saveToolStripMenuItem_Click writes: date text, port, baud
            // rate, seconds, sample count, then three lines per sample in channel order. A 5 s
            // capture has 5 + 3 × 1250 = 3755 lines.
            StreamReader myReader = null;

            var openFD = new OpenFileDialog();
            openFD.FileName = "MyEEGSample1";
            openFD.DefaultExt = "eeg";
            openFD.Filter = "EEG files (*.eeg)|*.eeg|All files (*.*)|*.*";
            DialogResult result = openFD.ShowDialog();
            if (result == DialogResult.OK)
            {
                string myfile = openFD.FileName;
                myReader = new StreamReader(myfile);

                //load form parameters
                textBox1.Text = myReader.ReadLine();
                // Port and baud rate only restore the displayed settings; no port is opened here.
                comboBox1.Text = myReader.ReadLine();
                comboBox2.Text = myReader.ReadLine();
                // Both fields are replaced here, and they set the axis spacing and the x scaling
                // of the redraw below.
                intSamplingTime = Int16.Parse(myReader.ReadLine());
                intNumofSamples = Int16.Parse(myReader.ReadLine());

                //load sample arrays from file
                for (int i1 = 0; i1 < intNumofSamples; i1++)
                {
                    // Lines are read in the same interleaved order they were written; a line that
                    // is not a valid short makes Int16.Parse throw.
                    intSampleArray1[i1] = Int16.Parse(myReader.ReadLine());
                    intSampleArray2[i1] = Int16.Parse(myReader.ReadLine());
                    intSampleArray3[i1] = Int16.Parse(myReader.ReadLine());
                };
                myReader.Close();
                comboBox3.Text = intSamplingTime.ToString();

                //plot loaded data
                if (FormGraphic == null) { FormGraphic = pictureBox1.CreateGraphics(); };
                Rectangle bounds = new Rectangle(0, 0, pictureBox1.Bounds.Width, pictureBox1.Bounds.Height);
                // Draws through the cached FormGraphic; the next paint of the picture box redraws
                // the same data from the arrays.
                drawGratsandPlots(FormGraphic, bounds);
            }
        }

        //save file
        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Writes the header lines and then intNumofSamples three-line samples, in the order
            // openToolStripMenuItem_Click reads them; before any capture or load the count is 0
            // and only the header is written.
            StreamWriter myWriter = null;

            var saveFD = new SaveFileDialog();
            // The dialog asks before creating a new file and before overwriting an existing one.
            saveFD.CreatePrompt = true;
            saveFD.OverwritePrompt = true;
            saveFD.FileName = "MyEEGSample1";
            saveFD.DefaultExt = "eeg";
            saveFD.Filter = "EEG files (*.eeg)|*.eeg|All files (*.*)|*.*";
            DialogResult result = saveFD.ShowDialog();
            if (result == DialogResult.OK)
            {
                string myfile = saveFD.FileName;
                myWriter = new StreamWriter(myfile);

                //save form parameters
                myWriter.WriteLine(textBox1.Text);
                myWriter.WriteLine(comboBox1.Text);
                myWriter.WriteLine(comboBox2.Text);
                // Seconds and count come from the fields, not from the combo boxes, so they
                // describe the last capture or load.
                myWriter.WriteLine(intSamplingTime);
                myWriter.WriteLine(intNumofSamples);

                //save sample arrays to file
                for (int i1 = 0; i1 < intNumofSamples; i1++)
                {
                    myWriter.WriteLine(intSampleArray1[i1]);
                    myWriter.WriteLine(intSampleArray2[i1]);
                    myWriter.WriteLine(intSampleArray3[i1]);
                };
                myWriter.Close();

                //plot data
                if (FormGraphic == null) { FormGraphic = pictureBox1.CreateGraphics(); };
                Rectangle bounds = new Rectangle(0, 0, pictureBox1.Bounds.Width, pictureBox1.Bounds.Height);
                // Draws the saved data again on the picture box after writing.
                drawGratsandPlots(FormGraphic, bounds);
            }
        }

        //print
        private void printToolStripMenuItem_Click(object sender, EventArgs e)
        {
            //setup printer
            this.printDocument1.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.PrintDocument1_PrintPage);
            // The dialog is bound to printDocument1 in landscape, and PrintDocument1_PrintPage
            // draws the header and plots for the page.
            this.printDialog1.AllowSomePages = true;
            this.printDialog1.ShowHelp = true;
            this.printDialog1.AllowSelection = true;
            printDialog1.AllowCurrentPage = true;
            this.printDialog1.Document = this.printDocument1;
            this.printDocument1.DefaultPageSettings.Landscape = true;

            DialogResult result = printDialog1.ShowDialog();
            if (result == DialogResult.OK)
            {
                // Print raises PrintPage, which draws on the printer's Graphics rather than on
                // FormGraphic.
                this.printDocument1.Print();
            }
        }

        //exit
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Can run only while sampling is stopped, because the item is disabled from a start
            // until StopSampling.
            DialogResult quit = MessageBox.Show("Sure you want to Exit?", "Confirm Exit", MessageBoxButtons.YesNo);
            if (quit == DialogResult.Yes)
            {
                // Releases the drawing objects held in fields before closing; each is checked for
                // null because the pens and FormGraphic are only made on first use.
                if (myRedPen != null) { myRedPen.Dispose(); };
                if (myBlackPen != null) { myBlackPen.Dispose(); };
                if (FormGraphic != null) { FormGraphic.Dispose(); };
                if (myBrush != null) { myBrush.Dispose(); };
                Close();
            };
        }

        //about
        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MessageBox.Show("ObveFen EEG Sampler App V1.0" + "\n" + "Written by Alex Example, June 2018", "ObveFen EEG Sampler", MessageBoxButtons.OK);
        }

        //on app.load - setup current date and time
        private void MyForm_Load(object sender, EventArgs e)
        {
            // The load time fills textBox1 until a start or a file load replaces it; saved files
            // and printouts carry this text.
            textBox1.Text = System.DateTime.Now.ToString();
        }

        //setup graticules
        private void ShowGraticules(Graphics FormGraphic, Rectangle bounds)
        {
            // Clears the target and draws three 160-pixel panels at Top+10, Top+190 and Top+370,
            // with bottoms at Top+170, Top+350 and Top+530. These bottoms are the baselines in
            // getSmplC1XY to getSmplC3XY, so both must change together. Each panel gets grid lines
            // every 20 pixels and a 2-pixel centre line at +80.
            int x, x1, y, y1, y2;
            string myText;   //to display string on x-axix
            StringFormat myStrFmt = null;
            int i1, mywidth;
            Font myFont = null;
            SolidBrush myBrush = null;

            // x and x1 are the left and right plot edges; for the 1027-pixel picture box, x1 - x
            // is 960, the span that the per-second spacing below is based on.
            x = bounds.Left + 50;
            x1 = bounds.Width - 17;
            y = bounds.Top + 10;
            short mystep = 0, i;
            float fx1;
            int width, my, my1, my2;
            my1 = bounds.Top + 170;
            my = bounds.Top + 190;
            my2 = bounds.Top + 350;
            y1 = bounds.Top + 370;
            y2 = bounds.Top + 530;

            //compute graphs and axis
            width = x1 - x;
            int height1 = 160;
            // this.myBrush is the white field; the local myBrush declared above becomes the black
            // text brush further down.
            FormGraphic.FillRectangle(this.myBrush, bounds);

            if (myBlackPen == null)
            {
                myBlackPen = new Pen(Color.Black);
            }

            //setup pen for black graticules
            myBlackPen.Width = 2;

            //draw X and Y axis
            FormGraphic.DrawLine(myBlackPen, x, y, x, my1);
            FormGraphic.DrawLine(myBlackPen, x, my, x, my2);
            FormGraphic.DrawLine(myBlackPen, x, y1, x, y2);
            FormGraphic.DrawLine(myBlackPen, x, y + 80, x1, y + 80);
            FormGraphic.DrawLine(myBlackPen, x, my + 80, x1, my + 80);
            FormGraphic.DrawLine(myBlackPen, x, y1 + 80, x1, y1 + 80);
            // The pen drops back to width 1 for the rest of the grid; the next call sets 2 again
            // before the axes.
            myBlackPen.Width = 1;

            //draw boundaries
            Rectangle myRec = new Rectangle(x, y, width, height1);
            FormGraphic.DrawRectangle(myBlackPen, myRec);
            Rectangle myRec1 = new Rectangle(x, my, width, height1);
            FormGraphic.DrawRectangle(myBlackPen, myRec1);
            Rectangle myRec2 = new Rectangle(x, y1, width, height1);
            FormGraphic.DrawRectangle(myBlackPen, myRec2);

            //draw intermediate graticules
            FormGraphic.DrawLine(myBlackPen, x, y + 20, x1, y + 20);
            FormGraphic.DrawLine(myBlackPen, x, y + 40, x1, y + 40);
            FormGraphic.DrawLine(myBlackPen, x, y + 60, x1, y + 60);
            FormGraphic.DrawLine(myBlackPen, x, y + 100, x1, y + 100);
            FormGraphic.DrawLine(myBlackPen, x, y + 120, x1, y + 120);
            FormGraphic.DrawLine(myBlackPen, x, y + 140, x1, y + 140);

            FormGraphic.DrawLine(myBlackPen, x, my + 20, x1, my + 20);
            FormGraphic.DrawLine(myBlackPen, x, my + 40, x1, my + 40);
            FormGraphic.DrawLine(myBlackPen, x, my + 60, x1, my + 60);
            FormGraphic.DrawLine(myBlackPen, x, my + 100, x1, my + 100);
            FormGraphic.DrawLine(myBlackPen, x, my + 120, x1, my + 120);
            FormGraphic.DrawLine(myBlackPen, x, my + 140, x1, my + 140);

            FormGraphic.DrawLine(myBlackPen, x, y1 + 20, x1, y1 + 20);
            FormGraphic.DrawLine(myBlackPen, x, y1 + 40, x1, y1 + 40);
            FormGraphic.DrawLine(myBlackPen, x, y1 + 60, x1, y1 + 60);
            FormGraphic.DrawLine(myBlackPen, x, y1 + 100, x1, y1 + 100);
            FormGraphic.DrawLine(myBlackPen, x, y1 + 120, x1, y1 + 120);
            FormGraphic.DrawLine(myBlackPen, x, y1 + 140, x1, y1 + 140);

            //draw vertical line
            if (intSamplingTime != 0)
            {
                // One vertical line per second at 960 / seconds pixels: 5 s gives 192 and lines at
                // 192, 384, 576 and 768, and 60 s gives 16 and 59 lines.
                intSecSp = (short)(960 / intSamplingTime);
                for (i1 = 1; (i1 * intSecSp) < 960; i1++)
                {
                    FormGraphic.DrawLine(myBlackPen, x + (i1 * intSecSp), y, x + (i1 * intSecSp), y + height1);
                    FormGraphic.DrawLine(myBlackPen, x + (i1 * intSecSp), my, x + (i1 *
                   intSecSp), my + height1);
                    FormGraphic.DrawLine(myBlackPen, x + (i1 * intSecSp), y1, x + (i1 *
                   intSecSp), y1 + height1);
                }
                ;
            }
            ;

            //label axis
            myFont = new Font("Arial", 10);
            myBrush = new SolidBrush(Color.Black);
            myStrFmt = new StringFormat();

            //write text on graph
            myText = "SECONDS";
            // The axis title is centred three quarters of the way across, below the third panel.
            fx1 = (x + (width * 3) / 4);
            float fy = y2 + 8;
            myStrFmt.Alignment = StringAlignment.Center;
            FormGraphic.DrawString(myText, myFont, myBrush, fx1, fy, myStrFmt);

            //write minor scale
            myFont.Dispose();
            myFont = new Font("Arial", 8);
            mystep = 5;
            // Label step by sampling time: 5 s (case 0) labels every second, 15 and 30 s every 5,
            // and 60 s every 10; any other time keeps 5.
            mywidth = intSamplingTime - 5;
            switch (mywidth)
            {
                case 0: mystep = 1; break;
                case 1: break;
                case 2: break;
                case 3: break;
                case 4: break;
                case 5: break;
                case 6: break;
                case 7: break;
                case 8: break;
                case 9: break;
                case 10: mystep = 5; break;
                case 11: break;
                case 12: break;
                case 13: break;
                case 14: break;
                case 15: break;
                case 16: break;
                case 17: break;
                case 18: break;
                case 19: break;
                case 20: break;
                case 21: break;
                case 22: break;
                case 23: break;
                case 24: break;
                case 25: mystep = 5; break;
                case 26: break;
                case 27: break;
                case 28: break;
                case 29: break;
                case 30: break;
                case 31: break;
                case 32: break;
                case 33: break;
                case 34: break;
                case 35: break;
                case 36: break;
                case 37: break;
                case 38: break;
                case 39: break;
                case 40: break;
                case 41: break;
                case 42: break;
                case 43: break;
                case 44: break;
                case 45: break;
                case 46: break;
                case 47: break;
                case 48: break;
                case 49: break;
                case 50: break;
                case 51: break;
                case 52: break;
                case 53: break;
                case 54: break;
                case 55: mystep = 10; break;
            };

            // Draws labels 0, step, 2 × step and so on up to the sampling time under each panel,
            // at x + seconds × intSecSp; 60 s puts 0 to 60 every 160 pixels, and a time of 0 draws
            // only "0" at x.
            for (i = 0; (i * mystep) <= intSamplingTime; i++)
            {
                int k = i * mystep;
                myText = k.ToString();
                myStrFmt.Alignment = StringAlignment.Center;
                fx1 = x + (i * mystep) * intSecSp;
                FormGraphic.DrawString(myText, myFont, myBrush, fx1, my1 + 2, myStrFmt);
                FormGraphic.DrawString(myText, myFont, myBrush, fx1, my2 + 2, myStrFmt);
                FormGraphic.DrawString(myText, myFont, myBrush, fx1, y2 + 2, myStrFmt);
            };

            //label Y-axis
            myStrFmt.Alignment = StringAlignment.Center;
            myStrFmt.LineAlignment = StringAlignment.Center;
            myText = "Ch 1";
            // Channel names are centred 20 pixels left of the axis, at each panel's middle height
            // (bottom - 80).
            FormGraphic.DrawString(myText, myFont, myBrush, x - 20, my1 - 80, myStrFmt);
            myText = "Ch 2";
            FormGraphic.DrawString(myText, myFont, myBrush, x - 20, my2 - 80, myStrFmt);
            myText = "Ch 3";
            FormGraphic.DrawString(myText, myFont, myBrush, x - 20, y2 - 80, myStrFmt);
            myFont.Dispose();
            myBrush.Dispose();
            myStrFmt.Dispose();
        }

        //start sampling
        private void button1_Click(object sender, EventArgs e)
        {
            // Toggles sampling. A click while sampling stops it and sends "s". Otherwise it checks
            // the three selections, saves them, opens the port, sizes the capture and draws empty
            // graticules, and only then resets the counter, sends "t" and starts the timer.
            RegistryKey theKey = null;

            //stop sampling if active
            if (samplingActive == true)
            {
                StopSampling();
                serialPort1.WriteLine("s");
                serialPort1.Close();
                return;
            };
            // Set before the checks below, and cleared again if the settings are incomplete or the
            // port does not open.
            samplingActive = true;

            //at start of sampling
            if ((comboBox1.Text == string.Empty) || (comboBox2.Text == string.Empty) || (comboBox3.Text == string.Empty))
            {
                samplingActive = false;
                MessageBox.Show("Please Select Port, Baud Rate & Sampling Time!", "Settings Not Made", MessageBoxButtons.OK);
                return;
            };

            //create reg entry for main form settings
            theKey = Application.UserAppDataRegistry.CreateSubKey(this.Name);
            // Writes to the subkey that InitializeComponent reads, one value per control name; the
            // checkbox is stored as a bool.
            if (theKey != null)
            {
                theKey.SetValue(comboBox1.Name, comboBox1.Text);
                theKey.SetValue(comboBox2.Name, comboBox2.Text);
                theKey.SetValue(comboBox3.Name, comboBox3.Text);
                theKey.SetValue(checkbox1.Name, checkbox1.Checked);
                theKey.Close();
            }

            //start serial port
            try
            {
                // A port that is already open keeps its name and baud rate; only a closed port
                // takes the new selections.
                if (!serialPort1.IsOpen)
                {
                    serialPort1.PortName = comboBox1.Text;
                    serialPort1.BaudRate = int.Parse(comboBox2.Text);
                    serialPort1.Open();
                }
                ;
            }
            catch (UnauthorizedAccessException)
            {
                samplingActive = false;
                MessageBox.Show("Unauthorised Access", "Unauthorised Access", MessageBoxButtons.OK);
            }
            catch (IOException ex)
            {
                // A port that is gone, or under Mono one that is denied, gives an IOException.
                samplingActive = false;
                MessageBox.Show(ex.Message, "Port Not Opened", MessageBoxButtons.OK);
            };
            // Every failed open ends here, and "s" is sent only if the port is open.
            if (samplingActive == false)
            {
                if (serialPort1.IsOpen) { serialPort1.WriteLine("s"); };
                serialPort1.Close();
                return;
            };

            //fetch sampling configuration
            intSamplingTime = Int16.Parse(comboBox3.Text);
            // For example, 30 s gives 250 × 30 = 7500 samples.
            intNumofSamples = (short)(intSmplPerSec * intSamplingTime);

            //fix graduations for plot
            textBox1.Text = DateTime.Now.ToString();
            // The Graphics is created once and then reused by every tick through UpdatePlots.
            if (FormGraphic == null) { FormGraphic = pictureBox1.CreateGraphics(); };
            Rectangle bounds = new Rectangle(0, 0, pictureBox1.Bounds.Width, pictureBox1.Bounds.Height);
            // Clears the picture box to empty panels before the first sample segment is drawn.
            ShowGraticules(FormGraphic, bounds);

            //setup graphics for drawing
            button1.Text = "Click to Stop Sampling";
            this.progressBar1.Visible = true;
            progressBar1.Minimum = 1;
            // The bar runs from 1 to intNumofSamples in steps of 1, and UpdatePlots steps it once
            // for each sample drawn.
            progressBar1.Maximum = intNumofSamples;
            progressBar1.Step = 1;
            progressBar1.Value = 1;
            // The file menu stays disabled while the timer writes the arrays; StopSampling enables
            // it again.
            openToolStripMenuItem.Enabled = false;
            saveToolStripMenuItem.Enabled = false;
            printToolStripMenuItem.Enabled = false;
            exitToolStripMenuItem.Enabled = false;
            samplingActive = true;
            samplingLastShownPoint = 0;

            //start sampling and timer
            intCurrArrayCntr = 0; //sample array pointer
            // The counter reset must come before "t" and the timer start, since the first tick
            // writes at intCurrArrayCntr + 0.
            serialPort1.WriteLine("t");
            myTimer.Start();
        }

        //update plots
        private void UpdatePlots(Graphics FormGraphic, Rectangle bounds)
        {
            // Draws the segment ending at slot intCurrArrayCntr for all three channels and steps
            // the progress bar; the timer calls it once per newly read sample, before it advances
            // the counter.
            float lineWidth = 2f;

            //plot next sample
            progressBar1.PerformStep();
            PlotCh1Sample(FormGraphic, bounds, lineWidth, intCurrArrayCntr);
            PlotCh2Sample(FormGraphic, bounds, lineWidth, intCurrArrayCntr);
            PlotCh3Sample(FormGraphic, bounds, lineWidth, intCurrArrayCntr);
            samplingLastShownPoint = intCurrArrayCntr;
        }

        private void PlotCh1Sample(Graphics FormGraphic, Rectangle bounds, float lineWidth, int samplePos)
        {
            // Draws one channel 1 segment from slot samplePos - 1 to samplePos; slot 0 draws a
            // zero-length line because both ends map to the same point. Calling it for 0..n-1 in
            // order draws the whole trace.
            if (myRedPen == null)
            {
                myRedPen = new Pen(Color.Red);
            };
            // Width is set on every call because every caller shares this pen with its own width.
            myRedPen.Width = lineWidth;

            //first sample
            if (samplePos == 0)
            {
                point1 = getSmplC1XY(bounds, 0, intSampleArray1[samplePos]);
            }
            //plot from previous sample
            else
            {
                point1 = getSmplC1XY(bounds, samplePos - 1, intSampleArray1[samplePos - 1]);
            };

            //plot new sample
            point2 = getSmplC1XY(bounds, samplePos, intSampleArray1[samplePos]);

            //plot
            FormGraphic.DrawLine(myRedPen, point1, point2);     //draw line
        }

        //plot to current sample
        private Point getSmplC1XY(Rectangle bounds, int SamplePos, int rawSampleValue)
        {
            // Maps a sample into channel 1's panel: y rises from the baseline at Top+170 by value
            // / 6.4, truncated and clamped to 0..160, and x is Left+50 plus the sample's integer
            // share of the plot width.
            int rawOffsetValue;

            //setup offsets
            int myHOffsetAdj = bounds.Left + 50;    //shift to the right-hand side to allow for Y-axis text
            int myArrayWidth = bounds.Width - 17;
            int myVOffsetAdj = bounds.Top + 170;    //offset to input 1
            int myRange = myArrayWidth - myHOffsetAdj;
            int height1 = 160;

            //compute offsets
            rawOffsetValue = (int)(rawSampleValue / 6.4);

            //check bounds
            if (rawOffsetValue > height1)
            {
                // Values from 1024 up reach the panel top, and negative values sit on the
                // baseline; 512 gives 80 and y 90, the panel's centre line.
                rawOffsetValue = height1;
            }
            else if (rawOffsetValue < 0)
            {
                rawOffsetValue = 0;
            };

            // With a screen width of 1027 the range is 960; with 1250 samples, slot 625 gives 50 +
            // 600000 / 1250 = 530.
            float SampleXV = myHOffsetAdj + ((myRange * SamplePos) / intNumofSamples);
            float SampleYV = myVOffsetAdj - rawOffsetValue;
            Point outputPoint = new Point((int)SampleXV, (int)SampleYV);
            return outputPoint;
        }

        private void PlotCh2Sample(Graphics FormGraphic, Rectangle bounds, float lineWidth, int samplePos)
        {
            // Same as PlotCh1Sample, for channel 2 through getSmplC2XY.
            if (myRedPen == null)
            {
                myRedPen = new Pen(Color.Red);
            };
            myRedPen.Width = lineWidth;

            //first sample
            if (samplePos == 0)
            {
                point1 = getSmplC2XY(bounds, 0, intSampleArray2[samplePos]);
            }
            //plot from previous sample
            else
            {
                point1 = getSmplC2XY(bounds, samplePos - 1, intSampleArray2[samplePos - 1]);
            };

            //plot new sample
            point2 = getSmplC2XY(bounds, samplePos, intSampleArray2[samplePos]);

            //plot
            FormGraphic.DrawLine(myRedPen, point1, point2);     //draw line
        }

        //plot to current sample
        private Point getSmplC2XY(Rectangle bounds, int SamplePos, int rawSampleValue)
        {
            // Same mapping as getSmplC1XY, with the baseline at Top+350, the bottom of the second
            // panel.
            int rawOffsetValue;

            //setup offsets
            int myHOffsetAdj = bounds.Left + 50;    //shift to the right-hand side to allow for Y-axis text
            int myArrayWidth = bounds.Width - 17;
            int myVOffsetAdj = bounds.Top + 350;    //offset to input 2
            int myRange = myArrayWidth - myHOffsetAdj;
            int height1 = 160;

            //compute offsets
            rawOffsetValue = (int)(rawSampleValue / 6.4);

            //check bounds
            if (rawOffsetValue > height1)
            {
                rawOffsetValue = height1;
            }
            else if (rawOffsetValue < 0)
            {
                rawOffsetValue = 0;
            };

            float SampleXV = myHOffsetAdj + ((myRange * SamplePos) / intNumofSamples);
            float SampleYV = myVOffsetAdj - rawOffsetValue;
            Point outputPoint = new Point((int)SampleXV, (int)SampleYV);
            return outputPoint;
        }

        private void PlotCh3Sample(Graphics FormGraphic, Rectangle bounds, float lineWidth, int samplePos)
        {
            // Same as PlotCh1Sample, for channel 3 through getSmplC3XY.
            if (myRedPen == null)
            {
                myRedPen = new Pen(Color.Red);
            };
            myRedPen.Width = lineWidth;

            //first sample
            if (samplePos == 0)
            {
                point1 = getSmplC3XY(bounds, 0, intSampleArray3[samplePos]);
            }
            //plot from previous sample
            else
            {
                point1 = getSmplC3XY(bounds, samplePos - 1, intSampleArray3[samplePos - 1]);
            };

            //plot new sample
            point2 = getSmplC3XY(bounds, samplePos, intSampleArray3[samplePos]);

            //plot
            FormGraphic.DrawLine(myRedPen, point1, point2);     //draw line
        }

        //plot to current sample
        private Point getSmplC3XY(Rectangle bounds, int SamplePos, int rawSampleValue)
        {
            // Same mapping as getSmplC1XY, with the baseline at Top+530, the bottom of the third
            // panel.
            int rawOffsetValue;

            //setup offsets
            int myHOffsetAdj = bounds.Left + 50;    //shift to the right-hand side to allow for Y-axis text
            int myArrayWidth = bounds.Width - 17;
            int myVOffsetAdj = bounds.Top + 530;    //offset to input 3
            int myRange = myArrayWidth - myHOffsetAdj;
            int height1 = 160;

            //compute offsets
            rawOffsetValue = (int)(rawSampleValue / 6.4);

            //check bounds
            if (rawOffsetValue > height1)
            {
                rawOffsetValue = height1;
            }
            else if (rawOffsetValue < 0)
            {
                rawOffsetValue = 0;
            };

            float SampleXV = myHOffsetAdj + ((myRange * SamplePos) / intNumofSamples);
            float SampleYV = myVOffsetAdj - rawOffsetValue;
            Point outputPoint = new Point((int)SampleXV, (int)SampleYV);
            return outputPoint;
        }

        //printing functions

        //setup printer options and print
        private void PrintDocument1_PrintPage(System.Object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            // Lays out the page: a 20-unit margin on each side, a 60-unit header strip, then a
            // plot area no taller than 9/16 of its width. PageBounds of 1100 × 850 give a 1060 ×
            // 810 area at (20, 20), a header from 20 to 80, and a plot area from 80 whose height
            // of 750 is capped to 596 (1060 × 9 / 16).
            int pagep1;

            //define print area
            Rectangle pagearea = e.PageBounds;

            //reduce the print zone
            pagearea.Width = pagearea.Width - 40;        //reduce width 
            pagearea.Height = pagearea.Height - 40;      //reduce to height
            pagearea.X = pagearea.X + 20;
            pagearea.Y = pagearea.Y + 20;

            Rectangle headerarea = pagearea;
            headerarea.Height = 60;
            pagearea.Y = pagearea.Y + 60;
            pagearea.Height = pagearea.Height - 60;
            drawPrintoutText(e.Graphics, headerarea);

            pagep1 = pagearea.Top + (pagearea.Width * 9) / 16;
            if (pagearea.Bottom > pagep1)
            {
                pagearea.Height = pagep1 - pagearea.Top;
            };

            //plot samples
            RedrawGraticuleandPlots(e.Graphics, pagearea, 1f);
        }

        /// <summary>
        /// Full redraw for paint and print: graticules first, then each available sample of each
        /// channel as consecutive segments at the given line width.
        /// </summary>
        private void RedrawGraticuleandPlots(Graphics pGraphics, Rectangle bounds, float lineWidth)
        {
            //draw available samples
            ShowGraticules(pGraphics, bounds);
            // While sampling, only the slots already read this capture are plotted; otherwise the
            // first intNumofSamples slots, so after a scroll it shows the shifted buffer.
            int myNumsamples = samplingActive ? intCurrArrayCntr : intNumofSamples;
            for (int i1 = 0; i1 < myNumsamples; i1++)
            {
                PlotCh1Sample(pGraphics, bounds, lineWidth, i1);
                PlotCh2Sample(pGraphics, bounds, lineWidth, i1);
                PlotCh3Sample(pGraphics, bounds, lineWidth, i1);
            };
        }

        //update header on printout
        private void drawPrintoutText(Graphics pGraphics, Rectangle bounds)
        {
            // Writes two centred header lines: a title with textBox1's date text at Top+10, and
            // baud rate, port and intSamplingTime at Top+40.
            string myText;
            StringFormat myStrFmt = null;
            float x1, y;
            SolidBrush myBrush;
            Font myFontlarge = null;
            Font myFontsmall = null;

            //create font
            myFontlarge = new Font("Arial Bold", 14);
            myFontsmall = new Font("Arial", 10);
            myBrush = new SolidBrush(Color.Black);
            myStrFmt = new StringFormat();

            //write text on graph header
            myText = "OBVEFEN EEG PLOT, " + textBox1.Text;
            x1 = (float)((bounds.Left + bounds.Right) / 2.0);
            y = bounds.Top + 10;
            myStrFmt.Alignment = StringAlignment.Center;
            pGraphics.DrawString(myText, myFontlarge, myBrush, x1, y, myStrFmt);
            myText = "Baud Rate: " + comboBox2.Text + "   COM Port: " + comboBox1.Text;
            myText = myText + ",   Sampling Time: " + intSamplingTime + " seconds";
            x1 = (float)((bounds.Left + bounds.Right) / 2.0);
            y = bounds.Top + 40;
            myStrFmt.Alignment = StringAlignment.Center;
            pGraphics.DrawString(myText, myFontsmall, myBrush, x1, y, myStrFmt);
        }

        //paint event - redraw plots if screen resized
        private void pictureBox1_Paint(object sender, PaintEventArgs e)
        {
            //do the draw
            Rectangle bounds = new Rectangle(0, 0, pictureBox1.Bounds.Width, pictureBox1.Bounds.Height);
            // Paint redraws everything from the arrays on e.Graphics, replacing anything drawn
            // earlier through FormGraphic; while sampling, only the slots already read are drawn.
            RedrawGraticuleandPlots(e.Graphics, bounds, 2f);
        }

        //resize event
        protected override void OnResize(EventArgs e)
        {
            // The picture box is always held at this fixed size, so the plot scale does not follow
            // the window size.
            //fill to max dimensions
            pictureBox1.Size = new Size(1027, 553);
            //reload the data
            pictureBox1.Invalidate();
        }

        //draw graticules and plots
        private void drawGratsandPlots(Graphics pGraphics, Rectangle bounds)
        {
            //setup for new sample
            Rectangle bounds1 = new Rectangle(0, 0, pictureBox1.Bounds.Width, pictureBox1.Bounds.Height);
            // Graticules are sized from the picture box, while the plots use the bounds passed in,
            // and both callers pass that same rectangle; all intNumofSamples slots are drawn at
            // width 2.5.
            ShowGraticules(pGraphics, bounds1);
            float lineWidth = 2.5f;

            //draw available samples
            for (int i1 = 0; i1 < intNumofSamples; i1++)
            {
                PlotCh1Sample(pGraphics, bounds, lineWidth, i1);
                PlotCh2Sample(pGraphics, bounds, lineWidth, i1);
                PlotCh3Sample(pGraphics, bounds, lineWidth, i1);
            };
        }

        /// <summary>
        /// Built in the constructor; printToolStripMenuItem_Click attaches PrintDocument1_PrintPage
        /// to it.
        /// </summary>
        public PrintDocument printDocument1;
        /// <summary>
        /// Container that serialPort1 joins through its constructor.
        /// </summary>
        private IContainer components;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem openToolStripMenuItem;
        private ToolStripMenuItem saveToolStripMenuItem;
        private ToolStripMenuItem printToolStripMenuItem;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private CheckBox checkbox1;
        private Button button1;
        private Label label1;
        private ComboBox comboBox2;
        private Label label2;
        private ComboBox comboBox3;
        private Label label3;
        private ProgressBar progressBar1;
        private Label label4;
        /// <summary>
        /// ReadTimeout is 500 ms. The port is opened in button1_Click and closed on stop, on
        /// completion, on a timeout or after a failed open.
        /// </summary>
        private System.IO.Ports.SerialPort serialPort1;
        private OpenFileDialog openFileDialog1;
        private SaveFileDialog saveFileDialog1;
        private PrintDialog printDialog1;
    }
}
