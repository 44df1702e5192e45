/*
 * Tests that check the custom WinForms controls on a real message loop: the progress form driven
 * by a worker thread, value clamping in the progress bar, and minimizing a form. They also check
 * range checks and the decimal separator in the numeric entry field, and list selection events
 * with a text update from another thread. The xUnit collection keeps these tests from running in
 * parallel with each other on the UI.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Valmebex.CommonStuff;
using Xunit;

namespace Xap.Tests.ValmebexLibrary
{
    /// <summary>
    /// Job 14: the Valmebex WinForms controls, run under Xvfb.
    /// </summary>
    [Collection("WinForms")]
    public class ControlsTests
    {
        [Fact]
        public void ProgressFormCountsAndClosesWhenTheWorkIsDone()
        {
            ValmebexProgressForm form = null;
            // The lambda reads form, which is assigned below before the thread is handed to the
            // form. The test depends on the form running this thread.
            var worker = new Thread(() =>
            {
                for (int i = 0; i < 5; i++)
                {
                    Thread.Sleep(20);
                    form.Increment();
                }
                form.CloseEx();
            });
            form = new ValmebexProgressForm(5, worker, null) { Caption = "Reading loggers" };

            var timedOut = false;
            // If the dialog never closes, after 30 s the timer marks the timeout and closes the
            // form on its own thread with BeginInvoke, so the test fails instead of hanging.
            // Disposing the timer stops it once the dialog returns.
            using (new System.Threading.Timer(_ => { timedOut = true; form.BeginInvoke(new Action(form.Close)); }, null, 30000, Timeout.Infinite))
                form.ShowDialogEx();

            Assert.False(timedOut);
            // Five increments are expected to move the value to exactly the count of 5.
            Assert.Equal(5f, form.Value);
            Assert.Equal("Reading loggers", form.Caption);
        }

        [Fact]
        public void ProgressFormClosesWhenTheWorkEndsShortOfItsCount()
        {
            ValmebexProgressForm form = null;
            var worker = new Thread(() =>
            {
                form.Increment();
                form.Increment();
                // Only two of the five steps are done, and CloseEx must still end the modal
                // dialog.
                form.CloseEx();
            });
            form = new ValmebexProgressForm(5, worker, null);

            var timedOut = false;
            using (new System.Threading.Timer(_ => { timedOut = true; form.BeginInvoke(new Action(form.Close)); }, null, 10000, Timeout.Infinite))
                form.ShowDialogEx();

            Assert.False(timedOut);
        }

        [Fact]
        public void ProgressBarKeepsItsValueInRange()
        {
            using (var bar = new ValmebexProgressBar { MaxValue = 50 })
            {
                // Values are clamped to the range 0 to MaxValue: 70 becomes 50 and −3 becomes 0.
                bar.CurrentValue = 70;
                Assert.Equal(50f, bar.CurrentValue);
                bar.CurrentValue = -3;
                Assert.Equal(0f, bar.CurrentValue);
            }
        }

        [Fact]
        public void ProgressBarSurvivesItsFormBeingMinimized()
        {
            Exception thrown = null;
            // Exceptions thrown during layout or painting on the UI thread are passed to this
            // handler instead of escaping, so the test records them here.
            ThreadExceptionEventHandler seen = (s, e) => thrown = e.Exception;
            System.Windows.Forms.Application.ThreadException += seen;
            try
            {
                using (var form = new Form())
                {
                    // A minimized form lays its docked controls out to a client size of zero.
                    var area = new Panel { Dock = DockStyle.Fill };
                    area.Controls.Add(new ValmebexProgressBar { Dock = DockStyle.Fill, BorderStyle = BorderStyle.None, CurrentValue = 60 });
                    form.Controls.Add(area);
                    form.Show();
                    System.Windows.Forms.Application.DoEvents();
                    // Undocking, shrinking to zero and docking again forces a layout with a zero
                    // client size.
                    area.Dock = DockStyle.None;
                    area.Size = System.Drawing.Size.Empty;
                    area.Dock = DockStyle.Fill;
                    form.Close();
                }
            }
            finally
            {
                // The handler is removed even if the form throws, so it does not catch exceptions
                // from later tests.
                System.Windows.Forms.Application.ThreadException -= seen;
            }
            Assert.Null(thrown);
        }

        [Fact]
        public void NumericEntryFieldRefusesAValueOutOfRange()
        {
            using (var field = new ValmebexNumericEntryField())
            {
                field.Initialise("Pressure", "bar", 10, 0);
                // The error message is only reachable through the private error provider, so the
                // test reads it by reflection.
                var errors = (ErrorProvider)typeof(ValmebexNumericEntryField)
                    .GetField("m_ErrorProvider", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(field);

                field.Text = "12";
                Assert.Equal("Pressure must be less than 10 bar.", errors.GetError(field));
                // Restrict clamps the text to the maximum of 10 and clears the error.
                field.Restrict();
                Assert.Equal("10", field.Text);
                Assert.Equal("", errors.GetError(field));

                field.Text = "3.46";
                Assert.Equal("", errors.GetError(field));
                field.Restrict();
                // An in-range 3.46 has no error, and the test expects Restrict to turn it into
                // 3.5.
                Assert.Equal(3.5, field.GetValue());
            }
        }

        [Fact]
        public void NumericEntryFieldTakesTheRegionsDecimalSeparator()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            var uiCulture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                // The number format is de-DE while the UI language is en-GB, which shows the
                // separator comes from the number format and not from the display language.
                Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-GB");
                using (var field = new ValmebexNumericEntryField { Text = "3" })
                {
                    var key = new KeyPressEventArgs(',');
                    // OnKeyPress is protected, so it is called by reflection with a comma
                    // keystroke. Handled staying false means the key is let through to the text.
                    typeof(ValmebexNumericEntryField).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(KeyPressEventArgs) }, null).Invoke(field, new object[] { key });
                    Assert.False(key.Handled);
                    Assert.True(field.DoNotHandle());
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
        }

        [Fact]
        public void ListViewReportsSelectionAndUpdaterSetsTextFromAnotherThread()
        {
            using (var form = new Form())
            {
                var list = new ValmebexListView { Dock = DockStyle.Fill };
                list.Items.Add("Site 1");
                list.Items.Add("Site 2");
                var label = new ValmebexLabel { Dock = DockStyle.Top };
                form.Controls.Add(list);
                form.Controls.Add(label);
                form.Show();

                int selected = 0;
                list.Selected += (s, e) => selected++;
                list.Items[1].Selected = true;
                // Pumping messages lets the selection change raise the Selected event.
                System.Windows.Forms.Application.DoEvents();
                Assert.True(selected > 0);

                // SetText is called from a new thread, and the loop below pumps this thread's
                // messages for up to 10 s so an update posted to the UI thread can run.
                new Thread(() => new UIUpdater().SetText(label, "Site 2 selected")).Start();
                var until = DateTime.Now.AddSeconds(10);
                while (label.Text != "Site 2 selected" && DateTime.Now < until)
                {
                    System.Windows.Forms.Application.DoEvents();
                    Thread.Sleep(10);
                }
                Assert.Equal("Site 2 selected", label.Text);
                form.Close();
            }
        }
    }
}
