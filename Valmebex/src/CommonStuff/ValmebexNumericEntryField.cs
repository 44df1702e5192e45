/*
 * A text box for a bounded, non-negative decimal number. Key presses are filtered to digits, a few
 * control keys and one decimal separator of the current culture. Each typed change and each leave
 * checks the parsed value against the limits and sets an error-provider message built from
 * quantity, a localized phrase, the limit and the units. Restrict clamps the text into range, or
 * rounds it, while suppressing that check. Text that cannot be parsed counts as the minimum in
 * GetValue, Restrict and the range check alike.
 */
using System;

namespace Valmebex.CommonStuff
{
    public class ValmebexNumericEntryField:System.Windows.Forms.TextBox
    {
        #region Member Variables
        /// <summary>
        /// Words placed before the limit in error messages; null after the two-argument Initialise,
        /// which string concatenation turns into nothing.
        /// </summary>
        private string m_Quantity;
        /// <summary>
        /// Words placed after the limit in error messages; null after the two-argument Initialise.
        /// </summary>
        private string m_Units;
        /// <summary>
        /// Recorded for every key press, including rejected ones, and read by DoNotHandle; starts
        /// as the null character.
        /// </summary>
        private char m_LastChar;
        /// <summary>
        /// False only while Restrict rewrites the text, so OnTextChanged skips validating that
        /// rewrite.
        /// </summary>
        private bool m_bUserEntry = true;
        private System.Windows.Forms.ErrorProvider m_ErrorProvider = new System.Windows.Forms.ErrorProvider();
        private double m_Max = double.MaxValue;
        private double m_Min = double.MinValue;
        /// <summary>
        /// Decimal places Restrict rounds to; nothing in the class changes it.
        /// </summary>
        private int m_NoOfDecimalPlaces = 1;
        #endregion

        #region Constructors
        public ValmebexNumericEntryField()
        {
            this.Leave += new EventHandler(OnLeave);
            this.TextChanged += new EventHandler(OnTextChanged);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(OnKeyPress);
            this.Disposed += new EventHandler(OnDispose);
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Neither Initialise re-runs the range check, so an error shown earlier stays until the
        /// next typed change or leave.
        /// </summary>
        public void Initialise(string quantity, string units, double max, double min)
        {
            m_Quantity = quantity;
            m_Units = units;
            m_Max = max;
            m_Min = min;
        }

        // If units not required...
        public void Initialise(double max, double min)
        {
            m_Max = max;
            m_Min = min;
        }

        public double GetValue()
        {
            // Empty or unparsable text falls back to the minimum, e.g. "abc" with min 0 returns 0.
            double value = m_Min;
            try
            {
                // Parses with the current culture, the same one whose decimal separator the key
                // filter accepts.
                value = double.Parse(this.Text);
            }
            catch (Exception ex)
            {
                ex.ToString();// Do nothing....
            }
            return value;
        }

        /// <summary>
        /// Example with min 0 and max 10: "12" becomes "10", "3.456" becomes "3.5", and empty text
        /// becomes "0", since it parses as the minimum and is then rounded.
        /// </summary>
        public void Restrict()
        {
            m_bUserEntry = false;
            double value = m_Min;
            try
            {
                value = double.Parse(this.Text);
            }
            catch (Exception ex)
            {
                ex.ToString(); // Do nothing...
            }
            if (value > m_Max)
            {
                this.Text = m_Max.ToString();
            }
            else if (value < m_Min)
            {
                this.Text = m_Min.ToString();
            }
            else
            {
                value = Math.Round(value, m_NoOfDecimalPlaces);
                this.Text = value.ToString();
            }
            m_bUserEntry = true;
            // The text is now in range, so any error from the range check is cleared directly.
            m_ErrorProvider.SetError(this, "");
        }

        /// <summary>
        /// True when the last key typed was the culture's decimal separator or the box is empty,
        /// so the text may still be incomplete.
        /// </summary>
        public bool DoNotHandle()
        {
            // m_LastChar keeps its value until the next key press, so before any key press only
            // empty text makes this true.
            return new string(m_LastChar,1) == System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator || this.Text == "";
        }
        #endregion

        #region Private Functions
        private void OnDispose(object sender, EventArgs e)
        {
            this.Leave -= new EventHandler(OnLeave);
            this.TextChanged -= new EventHandler(OnTextChanged);
            this.KeyPress -= new System.Windows.Forms.KeyPressEventHandler(OnKeyPress);
        }

        /// <summary>
        /// Leaving always validates, which also covers text set in code while m_bUserEntry was
        /// false.
        /// </summary>
        private void OnLeave(object sender, EventArgs e)
        {
            ValidateRange();
        }

        private void OnTextChanged(object sender, EventArgs e)
        {
            if (m_bUserEntry)
            {
                ValidateRange();
            }
        }

        private void OnKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            m_LastChar = e.KeyChar;
            // Setting Handled to true discards the keystroke, so a rejected key never reaches the
            // text.
            bool bHandled = IsPositiveDecimalKeyStroke(this.Text, e);
            e.Handled = !bHandled;
        }

        private void ValidateRange()
        {
            double value = m_Min;
            try
            {
                value = double.Parse(this.Text);
            }
            catch (Exception ex)
            {
                ex.ToString();
            }                      
            // Unparsable or empty text becomes the minimum and passes both checks, so it shows no
            // error.
            if (value > m_Max)
            {
                // Example: quantity "Speed", max 10 and units "m/s" give "Speed", the localized
                // phrase, "10 m/s." joined by spaces.
                m_ErrorProvider.SetError(this, m_Quantity + " " + VelsaTra.Language.srMustBeLessThan + " " + m_Max.ToString() + " " + m_Units + ".");
                return;
            }
            if (value < m_Min)
            {
                m_ErrorProvider.SetError(this, m_Quantity + " " + VelsaTra.Language.srMustBeGreaterThan +" " + m_Min.ToString() + " " + m_Units + ".");
                return;
            }
            // If no problem just clear all errors
            m_ErrorProvider.SetError(this, "");
        }

        /// <summary>
        /// Accepts digits, backspace (8), the Ctrl+C, Ctrl+V, Ctrl+X and Ctrl+Z characters (3, 22,
        /// 24, 26), and the culture's decimal separator only while the text holds none yet. Minus
        /// signs and other letters are rejected. An accepted key must then still leave text that
        /// parses.
        /// </summary>
        private bool IsPositiveDecimalKeyStroke(string contents, System.Windows.Forms.KeyPressEventArgs e)
        {
            bool bResult = (Char.IsDigit(e.KeyChar) ||
                          (e.KeyChar == 8) ||
                          (e.KeyChar == 3) ||
                          (e.KeyChar == 22) ||
                          (e.KeyChar == 24) ||
                          (e.KeyChar == 26) ||
                          ((new string(e.KeyChar,1) == System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator) &&
                           (contents.IndexOf(System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator) <= 0) &&
                           (contents.StartsWith(System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator) == false)));

            if(bResult)
            {
                try
                {
                    if (Char.IsDigit(e.KeyChar) || new string(e.KeyChar,1) == System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator)
                    {
                        // The candidate text appends the key at the end: "12" plus '.' gives
                        // "12.", which parses, while '.' into an empty box gives ".", which fails
                        // and is rejected.
                        contents += e.KeyChar;
                    }
                    // With empty text, backspace or a control key skips parsing and is accepted.
                    if (contents != "")
                    {
                        double.Parse(contents);
                    }
                }
                catch (Exception ex)
                {
                    ex.ToString();
                    bResult = false;
                    // Do Nothing...
                }
            }
            return bResult;

        }
        #endregion
    }
}
