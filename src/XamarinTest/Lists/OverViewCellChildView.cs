/*
 * Builds the list cell for a child row: a white label bound to Text in the wider of two columns,
 * on a grid whose row height and background come from the bound item's Height and BackgroundColor
 * properties.
 */
using Xamarin.Forms;
namespace XamarinTest.Lists {
    public class OverViewCellChildView : Xamarin.Forms.ViewCell {
        public OverViewCellChildView() {
            Xamarin.Forms.Label titleLabel = new Xamarin.Forms.Label {
                FontSize = XamarinTest.Controls.Sizes.EventListFontSize,
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                TextColor = Xamarin.Forms.Color.White
            };
            // Android and iOS get a monospaced font, and other platforms keep the default font.
            switch (Xamarin.Forms.Device.RuntimePlatform) {
                case Xamarin.Forms.Device.Android:
                    titleLabel.FontFamily = "monospace";
                    break;
                case Xamarin.Forms.Device.iOS:
                    titleLabel.FontFamily = "Courier";
                    break;
            }
            titleLabel.SetBinding(Xamarin.Forms.Label.TextProperty, "Text");

            Xamarin.Forms.Grid grid = new Xamarin.Forms.Grid {
                Margin = new Xamarin.Forms.Thickness(0),
                VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand
            };
            // Star widths 1 and 4 give the empty first column a fifth of the width and the label
            // four fifths, so child text sits indented.
            grid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(1, Xamarin.Forms.GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(4, Xamarin.Forms.GridUnitType.Star) });

            Xamarin.Forms.RowDefinition row = new Xamarin.Forms.RowDefinition();
            // The row height follows the bound item, so child rows can differ in height.
            row.SetBinding(Xamarin.Forms.RowDefinition.HeightProperty, "Height");
            grid.RowDefinitions.Add(row);

            grid.BackgroundColor = Xamarin.Forms.Color.LightGray;
            grid.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, new Xamarin.Forms.Binding("BackgroundColor"));
            grid.Children.Add(titleLabel, 1, 0);

            // A tap anywhere on the row runs the bound item's ItemSelectedCommand.
            Xamarin.Forms.TapGestureRecognizer tapRecognizer = new Xamarin.Forms.TapGestureRecognizer();
            grid.GestureRecognizers.Add(tapRecognizer);
            tapRecognizer.SetBinding(Xamarin.Forms.TapGestureRecognizer.CommandProperty, "ItemSelectedCommand");

            View = grid;
        }
    }
}
