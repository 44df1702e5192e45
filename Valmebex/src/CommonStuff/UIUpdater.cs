/*
 * Moves simple WinForms property changes onto the thread that owns the target control. Every
 * public method follows one pattern: if the caller is on another thread, the method wraps itself
 * in a matching private delegate, posts it with BeginInvoke and returns at once. The posted call
 * then runs on the UI thread, where InvokeRequired is false, and makes the change there. The class
 * holds no state, so one instance can serve any number of controls and threads.
 */
using System;
using System.Windows.Forms;


namespace Valmebex.CommonStuff
{
    public class UIUpdater
    {
        #region Delegates
        
        /// <summary>
        /// Each delegate matches the signature of one public method below, so that method can post
        /// a call to itself through BeginInvoke.
        /// </summary>
        private delegate void CloseForm(Form form);
        private delegate void SetProgress(ProgressBar ctrl, Int32 value);
        private delegate void SetDate(DateTimePicker ctrl, DateTime datetime);
        private delegate void SetCheckBox(CheckBox ctrl, Boolean Checked);
        private delegate void SetControlText(Control ctrl, String strText);
        private delegate void SetEnabled(Control ctrl, Boolean blnEnabled);
        private delegate void ShowMessageBoxForm(Form owner, String strText);
        private delegate void SetControlVisible(Control ctrl, Boolean value);
        private delegate void SetComboBox(ComboBox  cmb, Object value);

        #endregion

        #region Constructors

        public UIUpdater()
        {

        }

        #endregion

        #region Methods

        public void Close(Form form)
        {

            // On the owning thread InvokeRequired is false, so the reposted call takes the direct
            // path and the recursion stops after one hop.
            if (form.InvokeRequired)
            {
                CloseForm d = new CloseForm(Close);
                // BeginInvoke does not wait, so a worker calling Close returns before the form has
                // closed, and code after the call must not assume the form is gone.
                form.BeginInvoke(d, new object[] { form });
                return;
            }

            form.Close();
        }

        public void SetVisible(Control ctrl, Boolean value)
        {
            if (ctrl.InvokeRequired)
            {
                SetControlVisible d = new SetControlVisible(SetVisible);
                ctrl.BeginInvoke(d, new object[] { ctrl, value });

                return;
            }

            ctrl.Visible = value;
        }

        /// <summary>
        /// Calls posted from one thread run on the UI thread in the order they were posted, so
        /// setting Maximum before Value keeps the value in range.
        /// </summary>
        public void SetProgressMax(ProgressBar ctrl, Int32 value)
        {
            if (ctrl.InvokeRequired)
            {
                SetProgress d = new SetProgress(SetProgressMax);
                ctrl.BeginInvoke(d, new object[] { ctrl, value });

                return;
            }

            ctrl.Maximum = value;
        }

        public void SetProgressMin(ProgressBar ctrl, Int32 value)
        {
            if (ctrl.InvokeRequired)
            {
                SetProgress d = new SetProgress(SetProgressMin);
                ctrl.BeginInvoke(d, new object[] { ctrl, value });

                return;
            }

            ctrl.Minimum = value;
        }

        public void SetProgressValue(ProgressBar ctrl, Int32 value)
        {
            if (ctrl.InvokeRequired)
            {
                SetProgress d = new SetProgress(SetProgressValue);
                ctrl.BeginInvoke(d, new object[] { ctrl, value });

                return;
            }

            // ProgressBar throws ArgumentOutOfRangeException when Value is outside
            // Minimum..Maximum; when the call was posted from a worker, that exception is raised
            // on the UI thread, not in the caller.
            ctrl.Value = value;
        }

        public void SetDateTime(DateTimePicker ctrl, DateTime datetime)
        {
            if (ctrl.InvokeRequired)
            {
                SetDate d = new SetDate(SetDateTime);
                ctrl.BeginInvoke(d, new object[] { ctrl, datetime });

                return;
            }

            ctrl.Value = datetime;
        }

        public void SetChecked(CheckBox ctrl, Boolean Checked)
        {
            if (ctrl.InvokeRequired)
            {
                SetCheckBox d = new SetCheckBox(SetChecked);
                ctrl.BeginInvoke(d, new object[] { ctrl, Checked });
                return;
            }

            ctrl.Checked = Checked;
        }

        public void SetText(Control ctrl, String strText)
        {
            if (ctrl.InvokeRequired)
            {
                SetControlText d = new SetControlText(SetText);
                ctrl.BeginInvoke(d, new object[] { ctrl, strText });
                return;
            }

            ctrl.Text = strText;
        }

        public void EnableControl(Control ctrl, bool blnEnabled)
        {
            if (ctrl.InvokeRequired)
            {
                SetEnabled d = new SetEnabled(EnableControl);
                ctrl.BeginInvoke(d, new object[] { ctrl, blnEnabled });
                return;
            }

            ctrl.Enabled = blnEnabled;
        }

        /// <summary>
        /// Posting instead of invoking means a worker thread does not wait while the user dismisses
        /// the box, but on the UI thread the call blocks until the box is closed.
        /// </summary>
        public void ShowMessageBox(Form owner, String strText)
        {
            if (owner.InvokeRequired)
            {
                ShowMessageBoxForm d = new ShowMessageBoxForm(ShowMessageBox);
                owner.BeginInvoke(d, new object[] { owner, strText });
                return;
            }

            MessageBox.Show(owner, strText);
            
        }

        public void SetComboBoxValue(ComboBox cmb, object value)
        {
            if(cmb.InvokeRequired)
            {
                SetComboBox d = SetComboBoxValue;
                cmb.BeginInvoke(d, new object[]  { cmb, value });
                return;
            }

            // SelectedValue is matched against the items through ValueMember, so the combo box
            // needs its DataSource and ValueMember set before this is called.
            cmb.SelectedValue = value;

        }



        #endregion
    }
}
