/*
 * Edits a TimeSpan as hours and minutes, using the current culture's time separator. When Time
 * changes, TimeToText rewrites Text while m_HandleTextChanged suppresses parsing, and it restores
 * the selection afterwards. Typing and losing focus both run TexttoTime, which pads four digits
 * with a separator, parses five-character text into Time and trims text that has grown past five
 * characters. Assignments to Text inside TexttoTime re-enter OnTextChanged, so each rewrite is
 * parsed again by the same method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using Valmebex.MVVM;
using System.Globalization;

namespace Xap.Presentation.Controls
{
    internal class TimeTextBox : TextBox
    {
        #region Dependency Properties
        public TimeSpan Time
        {
            get { return (TimeSpan)GetValue(TimeProperty); }
            set { SetValue(TimeProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Time.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TimeProperty =
            DependencyProperty.Register("Time", typeof(TimeSpan), typeof(TimeTextBox), new PropertyMetadata(default(TimeSpan), new PropertyChangedCallback(OnTimeChanged)));

        static private void OnTimeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TimeTextBox ctrl = sender as TimeTextBox;
            // When the flag is false, Text is already being written by TimeToText, so no second
            // rewrite is started.
            if (ctrl.m_HandleTextChanged)
            {
                ctrl.TimeToText();
            }
        }
        #endregion
        /// <summary>
        /// Read from the current culture; the parser accepts it as well as ':' in five-character
        /// input.
        /// </summary>
        private string sep = String.Empty;
        /// <summary>
        /// These hold the caret and selection across the Text rewrite in TimeToText, so formatting
        /// does not move the cursor.
        /// </summary>
        int m_SelectionStart;
        int m_SelectionLength;
        /// <summary>
        /// This is cleared while TimeToText writes Text, so OnTextChanged does not parse the
        /// formatted string back into Time.
        /// </summary>
        bool m_HandleTextChanged = true;
        public TimeTextBox()
        {
            // The separator must be read before TimeToText, because the display format embeds it.
            sep = CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator;
            TimeToText();
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (!m_HandleTextChanged) return;
            TexttoTime();
        }

        protected override void OnSelectionChanged(RoutedEventArgs e)
        {
            base.OnSelectionChanged(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            TexttoTime(true);
        }

        private void Validate()
        {
        }

        private void TexttoTime(bool revertOnFailure = false)
        {
            // If there aren't enough characters, then abort
            if (Text.Length < 4)
            {
                return;
            }

            // For example, "0930" becomes "09:30". The assignment re-enters this method, and the
            // five-character branch parses it as 9 hours 30 minutes.
            if (Text.Length == 4 && !Text.Contains(":") && !Text.Contains(sep))
            {
                Text = Text.Insert(2, ":");
                TimeSpan tmp;
                if (TimeSpan.TryParse(Text, out tmp))
                {
                    Time = tmp;
                    Text = Time.ToString(string.Format("hh\\{0}mm", sep));
                }
                else
                {
                    // Input such as "9960" gives "99:60", which does not parse, so the text falls
                    // back to zero.
                    Text = "00:00";
                }
            }

            if (Text.Length == 5 && (Text.Contains(":") || Text.Contains(sep)))
            {
                TimeSpan tmp;
                // The culture-aware parse handles ':' text. The exact parse uses the escaped
                // culture separator, so text written with that separator also parses.
                if (TimeSpan.TryParse(Text, out tmp) || TimeSpan.TryParseExact(Text, string.Format("hh\\{0}mm", sep), CultureInfo.InvariantCulture, out tmp))
                {
                    Time = tmp;
                    Text = Time.ToString(string.Format("hh\\{0}mm", sep));
                }
                else
                {
                    Text = string.Format("00{0}00", sep);
                }
            }

            // Typing into a full field yields six characters. For example, "123:45" loses its
            // leading character to become "23:45", which re-enters and parses. Likewise "12:345"
            // loses its trailing character.
            if (Text.Length > 5)
            {
                int index = Text.IndexOf(sep);
                if (index != -1)
                {
                    string left = Text.Substring(0, index);
                    if (left.Length > 2)
                    {
                        Text = Text.Remove(0, 1);
                    }
                    index = Text.IndexOf(sep);
                    string right = Text.Substring(index + 1, Text.Length - (index + 1));
                    if (right.Length > 2)
                    {
                        Text = Text.Remove(Text.Length - 1);
                    }
                }
            }
        }

        private void TimeToText()
        {
            m_SelectionStart = this.SelectionStart;
            m_SelectionLength = this.SelectionLength;
            m_HandleTextChanged = false;
            // The backslash escapes the separator so it is taken literally, not as a format
            // specifier. With ':' as the separator, 9 hours 5 minutes gives "09:05".
            Text = Time.ToString(string.Format("hh\\{0}mm", sep));
            this.SelectionStart = m_SelectionStart;
            SelectionLength = m_SelectionLength;
            m_HandleTextChanged = true;
        }
    }
}
