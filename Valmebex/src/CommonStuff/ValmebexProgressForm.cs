/*
 * Shows a small tool-window progress dialog made of a ValmebexProgressBar and a caption label, and
 * lets a worker thread drive it. A caller may pass in a Thread and its argument, and the form
 * starts that thread in its Load handler, so the work begins only once the form is loading.
 * Progress, caption and close requests from the worker are moved to the UI thread with
 * BeginInvoke. The Show*Ex methods start the bar's timer and FormClosing stops it. Closing goes
 * through the bar: CloseEx sets its IsClosing flag, and the bar's Closing event is wired to
 * CloseProgress, which closes the form.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace Valmebex.CommonStuff
{
    public class ValmebexProgressForm : Form
    {
        #region Nested type: ChangeCaptionDelegate

        /// <summary>
        /// These private delegates let the public methods repost themselves to the UI thread.
        /// </summary>
        private delegate void ChangeCaptionDelegate(string Caption);

        #endregion

        #region Nested type: CloseExDelegate

        private delegate void CloseExDelegate();

        #endregion

        #region Nested type: Delegates

        private delegate void CloseProgressDelegate();

        private delegate void IncrementDelegate(float a_value);

        #endregion

        private IContainer components = null;

        private ValmebexProgressBar m_barGraphic;
        private Label m_lblCaption;
        private int m_OldCaptionHeight;
        private Thread m_Thread;
        /// <summary>
        /// When this is not null, Load passes it to Thread.Start(object), which requires m_Thread
        /// to have been built from a ParameterizedThreadStart.
        /// </summary>
        private object m_ThreadParams;

        #region Constructors

        public ValmebexProgressForm()
        {
            Init();
        }

        /// <summary>
        /// Init must run first because MaxItems writes to m_barGraphic, which InitializeComponent
        /// creates; a_NumItems replaces the designer maximum of 100.
        /// </summary>
        public ValmebexProgressForm(int a_NumItems, Thread a_Thread, object a_Params)
        {
            Init();
            m_Thread = a_Thread;
            m_ThreadParams = a_Params;
            MaxItems = a_NumItems;
        }

        #endregion

        /// <summary>
        /// These properties pass straight through to the bar and do no thread switching, so set
        /// them from the UI thread or use Increment.
        /// </summary>
        public float Value
        {
            get { return m_barGraphic.CurrentValue; }
            set { m_barGraphic.CurrentValue = value; }
        }

        public float MaxItems
        {
            get { return m_barGraphic.MaxValue; }
            set { m_barGraphic.MaxValue = value; }
        }

        public Color GradientHigh
        {
            get { return m_barGraphic.GradientHigh; }
            set { m_barGraphic.GradientHigh = value; }
        }

        public Color GradientLow
        {
            get { return m_barGraphic.GradientLow; }
            set { m_barGraphic.GradientLow = value; }
        }

        /// <summary>
        /// Setting Caption goes through ChangeCaption, so the text may be wrapped and the form may
        /// grow.
        /// </summary>
        public string Caption
        {
            get { return m_lblCaption.Text; }
            set { ChangeCaption(value); }
        }

        private void Init()
        {
            InitializeComponent();

            m_OldCaptionHeight = m_lblCaption.Height;
            // This subscription routes every Closing event from the bar to CloseProgress, which
            // closes the form on the UI thread.
            m_barGraphic.Closing += CloseProgress;
        }

        /// <summary>
        /// Wraps the caption to the label's width in at most ten passes, then makes the label, bar
        /// and form taller if the wrapped text is taller than the label.
        /// </summary>
        public void ChangeCaption(string newCaption)
        {
            Graphics g = CreateGraphics();

            if (InvokeRequired)
            {
                BeginInvoke(new ChangeCaptionDelegate(ChangeCaption), new object[] {newCaption});
                return;
            }

            bool done = true;
            var delta = 0f;

            var measured = new SizeF();
            var captionBounds = new SizeF();

            // Update the caption control's text.
            m_lblCaption.Text = newCaption;

            // try to get the string to fit in the provided bounds of the label control
            for (int i = 0; done && i < 10; i++)
            {
                // Example: "Copying two files", if too wide, becomes "Copying two\nfiles" and then
                // "Copying\ntwo\nfiles"; once no spaces are left, a newline goes before the last
                // backslash instead.
                captionBounds = m_lblCaption.Size;
                // MeasureString with no width limit returns the width of the widest line, so each
                // inserted newline can only make the width smaller and the height larger.
                measured = g.MeasureString(newCaption, m_lblCaption.Font);

                // capture the excess space, which could be negative!
                delta = measured.Height - captionBounds.Height;

                // are we done?
                if (measured.Width <= captionBounds.Width)
                {
                    // done keeps the loop going; clearing it stops the loop once the measured
                    // width fits.
                    done = false;
                }
                else
                {
                    // isolate the last space - we replace that with a newline
                    int last = newCaption.LastIndexOf(' ');

                    // did we find a space
                    if (last > -1)
                    {
                        // remove the space       
                        newCaption = newCaption.Remove(last, 1);

                        // insert the newline char
                        newCaption = newCaption.Insert(last, "\n");
                    }
                    else
                    {
                        // isolate the last backslash - try to break the line that way
                        last = newCaption.LastIndexOf('\\');

                        // did we find it?
                        if (last > -1)
                        {
                            // break the line, but don't remove the backslash!  I kinda like it.
                            newCaption = newCaption.Insert(last, "\n");
                        }
                    }
                }
            }

            // The label shows the unwrapped text while the loop measures, and takes the wrapped
            // text only here.
            m_lblCaption.Text = newCaption;

            // More height needed?
            if (delta > 0)
            {
                // Yes, resize controls to accommodate new text   
                m_lblCaption.Height = Convert.ToInt32(measured.Height);
                // Example: a 13 px label with text that measures 26 px gives delta 13, so the
                // label becomes 26 px tall, the bar sits 9 px below it and the form ends 40 px
                // below the bar. When delta is zero or negative the layout is left unchanged.
                m_barGraphic.Top = m_lblCaption.Bottom + 9;
                Height = m_barGraphic.Bottom + 40;
            }
        }

        public void ShowDialogEx()
        {
            // The timer starts before showing because ShowDialog blocks until the form closes.
            m_barGraphic.TimerStart();
            ShowDialog();
        }

        public void ShowDialogEx(Form parent)
        {
            m_barGraphic.TimerStart();
            ShowDialog(parent);
        }

        public void ShowEx()
        {
            m_barGraphic.TimerStart();
            base.Show();
        }

        public void ShowEx(Form parent)
        {
            m_barGraphic.TimerStart();
            Show(parent);
        }

        #region Closing

        /// <summary>
        /// CloseEx does not close the form itself; it only flags the bar, and the form closes
        /// through CloseProgress once the bar raises Closing.
        /// </summary>
        public void CloseEx()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new CloseExDelegate(CloseEx));
                return;
            }

            m_barGraphic.IsClosing = true;
        }

        #endregion

        #region Progress

        public void Increment()
        {
            // With MaxItems set to the item count, one call per finished item fills the bar.
            Increment(1f);
        }

        /// <summary>
        /// Update the progress bar's Value property by the given amount
        /// </summary>
        public void Increment(float a_value)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new IncrementDelegate(Increment), new object[] {a_value});
                return;
            }

            // This reads and writes the bar's CurrentValue; no limit against MaxItems is applied
            // here.
            Value += a_value;
        }

        /// <summary>
        /// Update the progress bar's Value property by 1
        /// </summary>
        public void Increment(string a_NewCaption)
        {
            // ChangeCaption and Increment each switch threads on their own, so a call from a
            // worker posts two separate messages, caption first.
            ChangeCaption(a_NewCaption);
            Increment();
        }

        private void CloseProgress()
        {
            if (InvokeRequired)
            {
                var d = new CloseProgressDelegate(CloseProgress);
                BeginInvoke(d);
                return;
            }

            Close();
        }

        #endregion

        #region Event Handlers

        private void ValmebexProgressForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // This stops the timer that the Show*Ex methods start.
            m_barGraphic.TimerStop();
        }

        private void ValmebexProgressForm_Load(object sender, EventArgs e)
        {
            // With no thread supplied, the form only displays progress that other code reports.
            if (m_Thread != null)
            {
                if (m_ThreadParams == null)
                    m_Thread.Start();
                else
                    m_Thread.Start(m_ThreadParams);
            }
        }

        #endregion

        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Label size and position come from the form's resources. The bar starts horizontal at 0
        /// of 100, and the form has no control box and shows a wait cursor.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(ValmebexProgressForm));
            m_lblCaption = new Label();
            m_barGraphic = new ValmebexProgressBar();
            SuspendLayout();
            // 
            // m_lblCaption
            // 
            m_lblCaption.BackColor = Color.Transparent;
            resources.ApplyResources(m_lblCaption, "m_lblCaption");
            m_lblCaption.Name = "m_lblCaption";
            // 
            // m_barGraphic
            // 
            m_barGraphic.Acceleration = 0.1f;
            resources.ApplyResources(m_barGraphic, "m_barGraphic");
            m_barGraphic.BorderStyle = BorderStyle.FixedSingle;
            m_barGraphic.Colors = new Color[]
                                      {
                                          Color.FromArgb(192, 0, 0),
                                          Color.DarkOrange,
                                          Color.Yellow,
                                          Color.YellowGreen,
                                          Color.Lime
                                      };
            m_barGraphic.CurrentValue = 0f;
            m_barGraphic.Cursor = Cursors.Arrow;
            m_barGraphic.GradientHigh = Color.LightSteelBlue;
            m_barGraphic.GradientLow = Color.RoyalBlue;
            m_barGraphic.IsClosing = false;
            m_barGraphic.MaxValue = 100f;
            m_barGraphic.Name = "m_barGraphic";
            m_barGraphic.Orientation = ValmebexProgressBar.eOrientation.Horizontal;
            // 
            // ValmebexProgressForm
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            ControlBox = false;
            Controls.Add(m_barGraphic);
            Controls.Add(m_lblCaption);
            Cursor = Cursors.WaitCursor;
            DoubleBuffered = true;
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ValmebexProgressForm";
            ShowInTaskbar = false;
            SizeGripStyle = SizeGripStyle.Hide;
            Load += ValmebexProgressForm_Load;
            FormClosing += ValmebexProgressForm_FormClosing;
            ResumeLayout(false);
        }

        #endregion
    }
}
