/*
 * A panel key that wraps a single black button with white text inside a 2-unit padded ContentView.
 * Its own bindable Text, Command and CommandParameter are passed through to that button by
 * bindings whose source is the view itself, so callers set or bind only the wrapper's properties.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace NoRA.UserControls
{
    /// <summary>
    /// Direct switch key of the panel: a key with a text that runs Command with CommandParameter.
    /// A key without a command is an empty slot; a command that cannot execute disables the key.
    /// </summary>
    public class NF3BedienKnopf2 : ContentView
    {
        /// <summary>
        /// Text starts as an empty string, while Command and CommandParameter have no default and
        /// start as null.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(NF3BedienKnopf2), string.Empty);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(NF3BedienKnopf2));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(NF3BedienKnopf2));

        public NF3BedienKnopf2()
        {
            Padding = new Thickness(2);
            var button = new Button
            {
                BackgroundColor = Color.Black,
                TextColor = Color.White,
            };
            // These bindings name this view as their source, so the button follows the wrapper's
            // properties even when a different BindingContext is inherited.
            button.SetBinding(Button.TextProperty, new Binding(nameof(Text), source: this));
            button.SetBinding(Button.CommandProperty, new Binding(nameof(Command), source: this));
            button.SetBinding(Button.CommandParameterProperty, new Binding(nameof(CommandParameter), source: this));
            Content = button;
        }

        /// <summary>
        /// Values go through GetValue and SetValue, so XAML bindings on the wrapper reach the inner
        /// button.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }
    }
}
