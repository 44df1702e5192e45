/*
 * Extends KeyBinding with a CommandBinding dependency property whose change callback copies each
 * non-null value into the inherited Command, so a key gesture's command can be supplied through a
 * property that accepts bindings.
 */
namespace Valmebex.MVVM
{
    using System.Windows;
    using System.Windows.Input;

    public class RelayKeyBinding : KeyBinding
    {
        public static readonly DependencyProperty CommandBindingProperty =
            DependencyProperty.Register(
                "CommandBinding",
                typeof(ICommand), typeof(RelayKeyBinding),
                new FrameworkPropertyMetadata(OnCommandBindingChanged));

        static RelayKeyBinding()
        {
            // Overrides the inherited CommandParameter metadata for this type only, so that
            // changes to it reach OnCommandParameterChanged.
            CommandParameterProperty.OverrideMetadata(typeof(RelayKeyBinding),
                new PropertyMetadata(OnCommandParameterChanged));
        }

        public ICommand CommandBinding
        {
            get { return (ICommand)GetValue(CommandBindingProperty); }
            set { SetValue(CommandBindingProperty, value); }
        }

        private static void OnCommandBindingChanged(
            DependencyObject d, 
            DependencyPropertyChangedEventArgs e)
        {
            var binding = (RelayKeyBinding)d;
            // A null value is ignored, so clearing CommandBinding leaves the previously copied
            // Command in place.
            if (e.NewValue != null)
                binding.Command = (ICommand)e.NewValue;
        }

        private static void OnCommandParameterChanged(
            DependencyObject sender, 
            DependencyPropertyChangedEventArgs e)
        {
            (sender as KeyBinding).CommandParameter = e.NewValue;
        }
    }
}
