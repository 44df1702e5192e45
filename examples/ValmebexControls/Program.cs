// Example: the Valmebex WinForms controls in one window, and the progress form shown once.
// Start: mono ValmebexControls.exe
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Valmebex.CommonStuff;
using Valmebex.Data;

namespace ValmebexControls
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            var form = new Form { Text = "Valmebex controls", ClientSize = new Size(520, 330) };
            var label = new ValmebexLabel { Text = "Flow units (Valmebex.Data) - hover for the full text" };
            label.SetBounds(12, 12, 496, 20);

            var list = new ValmebexListView { View = View.Details, FullRowSelect = true };
            list.SetBounds(12, 36, 496, 150);
            list.Columns.Add("Unit", 300);
            list.Columns.Add("Abbreviation", 150);
            // One row is added per flow unit; the tooltip repeats the description, so a cut-off
            // description can be read by hovering.
            foreach (var unit in Unit.UnitsFromDataType(DataTypeEnum.Flow))
                list.Items.Add(new ListViewItem(new[] { unit.Description, unit.Abbreviation }) { ToolTipText = unit.Description });

            // The entry field flags a value outside its range.
            var entry = new ValmebexNumericEntryField();
            entry.SetBounds(12, 196, 80, 20);
            entry.Initialise("Pressure", "bar", 10, 0);
            entry.Text = "12";

            // The bar starts at 60 of its 100.
            var bar = new ValmebexProgressBar { MaxValue = 100, CurrentValue = 60, BorderStyle = BorderStyle.FixedSingle };
            bar.SetBounds(12, 230, 496, 24);
            var status = new Label();
            status.SetBounds(12, 270, 496, 44);
            form.Controls.AddRange(new Control[] { label, list, entry, bar, status });

            // The progress form counts 20 steps of a worker thread, which writes the status through UIUpdater.
            form.Shown += (s, e) =>
            {
                // The UIUpdater is made on the UI thread, and the worker writes the status label
                // through it.
                var updater = new UIUpdater();
                // The worker reads progress through its closure, so the variable is declared first
                // and assigned below, once the thread exists to be passed to the form.
                ValmebexProgressForm progress = null;
                var worker = new Thread(() =>
                {
                    // Twenty steps of 100 ms take about two seconds, and each step increments the
                    // form once, which matches the 20 steps the form is given.
                    for (int i = 1; i <= 20; i++)
                    {
                        Thread.Sleep(100);
                        progress.Increment();
                        updater.SetText(status, "Progress form step " + i + " of 20");
                    }
                    // The form is closed from the worker after the last step.
                    progress.CloseEx();
                });
                progress = new ValmebexProgressForm(20, worker, null) { Caption = "Working through 20 steps..." };
                // Shown fires once for the window, so the progress form appears only at the first
                // showing.
                progress.ShowEx(form);
            };
            Application.Run(form);
        }
    }
}
