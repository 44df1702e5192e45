/*
 * Provides a ToggleButton that moves between "On" and "Off" visual states as it is checked and
 * unchecked. Content defaults to the sOn resource, while OffContent (default sOff) and
 * OffBackground (default red) are extra properties for the control template to show in the off
 * state. The static constructor makes WPF look up a default style keyed on Switch instead of
 * ToggleButton.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace Xap.Presentation.Controls
{
    public class Switch : ToggleButton
    {

        public static readonly DependencyProperty OffBackgroundProperty =
            DependencyProperty.Register("OffBackground", typeof(Brush), typeof(Switch), new PropertyMetadata(Brushes.Red));

        public Brush OffBackground
        {
            get { return (Brush)GetValue(OffBackgroundProperty); }
            set { SetValue(OffBackgroundProperty, value); }
        }

        public static readonly DependencyProperty OffContentProperty =
            DependencyProperty.Register("OffContent", typeof(object), typeof(Switch), new PropertyMetadata(Properties.Resources.sOff));

        public object OffContent
        {
            get { return GetValue(OffContentProperty); }
            set { SetValue(OffContentProperty, value); }
        }

        static Switch()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(Switch), new FrameworkPropertyMetadata(typeof(Switch)));
            // Gives Content a metadata default of the sOn text for every Switch.
            ContentControl.ContentProperty.OverrideMetadata(typeof(Switch), new FrameworkPropertyMetadata(Properties.Resources.sOn));
        }

        public Switch()
        {
            Checked += new RoutedEventHandler(Switch_Checked);
            Unchecked += new RoutedEventHandler(Switch_Unchecked);
            // This sets a local value, which in WPF takes precedence over style setters. A style
            // therefore cannot replace this default Content unless the value is cleared.
            Content = Properties.Resources.sOn;
        }

        private void Switch_Unchecked(object sender, RoutedEventArgs e)
        {
            // Passing true for useTransitions lets the template animate between states instead of
            // jumping.
            VisualStateManager.GoToState(this, "Off", true);
        }

        private void Switch_Checked(object sender, RoutedEventArgs e)
        {
            VisualStateManager.GoToState(this, "On", true);
        }

    }
}
