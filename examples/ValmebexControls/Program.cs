// Example: the Valmebex WinForms controls (006) in one window.
// Start: mono ValmebexControls.exe [--seconds N] [--screenshot file.png]
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Valmebex.CommonStuff;
using Valmebex.Data;

namespace ValmebexControls
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            int seconds = 0;
            string screenshot = null;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--seconds") seconds = int.Parse(args[i + 1]);
                if (args[i] == "--screenshot") screenshot = args[i + 1];
            }
            Application.EnableVisualStyles();
            Application.Run(new MainForm(seconds, screenshot));
        }
    }

    class MainForm : Form
    {
        readonly ValmebexProgressBar m_Bar = new ValmebexProgressBar();
        readonly ValmebexNumericEntryField m_Entry = new ValmebexNumericEntryField();
        readonly ValmebexListView m_List = new ValmebexListView();
        readonly ValmebexLabel m_Label = new ValmebexLabel();
        readonly Label m_Status = new Label();
        readonly UIUpdater m_Updater = new UIUpdater();
        bool m_ProgressOpen;
        readonly System.Windows.Forms.Timer m_Count = new System.Windows.Forms.Timer { Interval = 100 };

        public MainForm(int seconds, string screenshot)
        {
            Text = "Valmebex controls";
            ClientSize = new Size(520, 360);

            m_Label.SetBounds(12, 12, 496, 20);
            m_Label.Text = "Flow units (Valmebex.Data) - hover for the full text";

            m_List.SetBounds(12, 36, 496, 150);
            m_List.View = View.Details;
            m_List.FullRowSelect = true;
            m_List.Columns.Add("Unit", 300);
            m_List.Columns.Add("Abbreviation", 150);
            foreach (var unit in Unit.UnitsFromDataType(DataTypeEnum.Flow))
                m_List.Items.Add(new ListViewItem(new[] { unit.Description, unit.Abbreviation }) { ToolTipText = unit.Description });
            m_List.Selected += (s, e) =>
            {
                if (m_List.SelectedItems.Count == 1)
                    m_Status.Text = "Selected: " + m_List.SelectedItems[0].Text;
            };

            var entryLabel = new Label { Text = "Pressure (0..10 bar):" };
            entryLabel.SetBounds(12, 198, 140, 20);
            m_Entry.SetBounds(156, 196, 80, 20);
            m_Entry.Initialise("Pressure", "bar", 10, 0);

            m_Bar.SetBounds(12, 230, 496, 24);
            m_Bar.BorderStyle = BorderStyle.FixedSingle;
            m_Bar.Colors = new[] { Color.FromArgb(192, 0, 0), Color.DarkOrange, Color.Yellow, Color.YellowGreen, Color.Lime };
            m_Bar.GradientHigh = Color.LightSteelBlue;
            m_Bar.GradientLow = Color.RoyalBlue;
            m_Bar.Orientation = ValmebexProgressBar.eOrientation.Horizontal;
            m_Bar.MaxValue = 100;

            var progressButton = new Button { Text = "Progress form" };
            progressButton.SetBounds(12, 266, 120, 26);
            progressButton.Click += (s, e) => ShowProgressForm();

            m_Status.SetBounds(12, 304, 496, 44);

            Controls.AddRange(new Control[] { m_Label, m_List, entryLabel, m_Entry, m_Bar, progressButton, m_Status });

            // The bar counts up to its maximum.
            m_Count.Tick += (s, e) => { if (m_Bar.CurrentValue < m_Bar.MaxValue) m_Bar.CurrentValue += 2; };

            // Like ValmebexProgressForm, stop the bar's animation timer before the window goes.
            FormClosing += (s, e) => { m_Count.Stop(); m_Bar.TimerStop(); };

            Shown += (s, e) =>
            {
                m_Bar.TimerStart();
                m_Count.Start();

                // The entry field refuses a value above its range: the error provider flags it and
                // Restrict pulls it back to the maximum.
                m_Entry.Text = "12";
                Console.WriteLine("Entry 12 out of 0..10 -> after Restrict: " + RestrictedText());
                m_List.Items[0].Selected = true;
                ShowProgressForm();

                if (seconds > 0)
                {
                    var close = new System.Windows.Forms.Timer { Interval = seconds * 1000 };
                    close.Tick += (s2, e2) =>
                    {
                        if (screenshot != null)
                            SaveScreenshot(screenshot);
                        screenshot = null;
                        // Closing waits for an open progress form, whose worker still uses it.
                        if (m_ProgressOpen)
                            return;
                        close.Stop();
                        Console.WriteLine("Bar value: " + m_Bar.CurrentValue + ", status: " + m_Status.Text);
                        Close();
                    };
                    close.Start();
                }
            };
        }

        string RestrictedText()
        {
            var before = m_Entry.Text;
            m_Entry.Restrict();
            var after = m_Entry.Text;
            m_Entry.Text = before;
            return after;
        }

        void ShowProgressForm()
        {
            ValmebexProgressForm form = null;
            var worker = new Thread(() =>
            {
                for (int i = 0; i < 20; i++)
                {
                    Thread.Sleep(100);
                    form.Increment();
                    m_Updater.SetText(m_Status, "Progress form step " + (i + 1) + " of 20");
                }
                form.CloseEx();
            });
            form = new ValmebexProgressForm(20, worker, null) { Caption = "Working through 20 steps..." };
            form.FormClosed += (s, e) => { m_ProgressOpen = false; Console.WriteLine("Progress form closed at " + form.Value + " of " + form.MaxItems); };
            m_ProgressOpen = true;
            form.ShowEx(this);
        }

        void SaveScreenshot(string path)
        {
            var screen = Screen.PrimaryScreen.Bounds;
            using (var bmp = new Bitmap(screen.Width, screen.Height))
            {
                using (var g = Graphics.FromImage(bmp))
                    g.CopyFromScreen(screen.Location, Point.Empty, screen.Size);
                bmp.Save(path, ImageFormat.Png);
            }
            Console.WriteLine("Screenshot: " + path);
        }
    }
}
