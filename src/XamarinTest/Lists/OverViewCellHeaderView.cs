/*
 * Builds the list cell for a header row: an icon bound to ImgSource in the narrow first column and
 * a white label bound to Text in the wide second column. Unlike the child cell, the row height is
 * fixed at EventListCellHeight and the default background is DarkGray. A tap runs
 * RefreshItemsCommand instead of ItemSelectedCommand.
 */
using Xamarin.Forms;
namespace XamarinTest.Lists {
    public class OverViewCellHeaderView : Xamarin.Forms.ViewCell {
        public OverViewCellHeaderView() {
            Xamarin.Forms.Label titleLabel = new Xamarin.Forms.Label {
                FontSize = XamarinTest.Controls.Sizes.EventListFontSize,
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                TextColor = Xamarin.Forms.Color.White,
                Margin = new Xamarin.Forms.Thickness(0)
            };
            // Uses the same font choice as the child cell, so header and child text use one
            // typeface.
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
                Margin = new Xamarin.Forms.Thickness(0, 0, 0, 0),
                Padding = new Xamarin.Forms.Thickness(0),
                VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand
            };
            // This absolute height ignores any Height property on the bound item, so every header
            // row has the same height.
            grid.RowDefinitions.Add(new Xamarin.Forms.RowDefinition { Height = new Xamarin.Forms.GridLength(XamarinTest.Controls.Sizes.EventListCellHeight, Xamarin.Forms.GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(1, Xamarin.Forms.GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(4, Xamarin.Forms.GridUnitType.Star) });

            // AspectFit scales the icon to fit its cell without cropping. Margin 1,5 leaves 1 unit
            // on each side and 5 units above and below.
            ImageClassUsed iconImage = new ImageClassUsed {
                Aspect = Xamarin.Forms.Aspect.AspectFit,
                Margin = new Xamarin.Forms.Thickness(1, 5)
            };
            iconImage.SetBinding(Xamarin.Forms.Image.SourceProperty, "ImgSource");

            grid.BackgroundColor = Xamarin.Forms.Color.DarkGray;
            // DarkGray is set first. The bound item's BackgroundColor then supplies the color that
            // is shown.
            grid.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, new Xamarin.Forms.Binding("BackgroundColor"));
            grid.Children.Add(titleLabel, 1, 0);
            grid.Children.Add(iconImage, 0, 0);

            // A tap on the header runs the bound item's RefreshItemsCommand.
            Xamarin.Forms.TapGestureRecognizer tapRecognizer = new Xamarin.Forms.TapGestureRecognizer();
            grid.GestureRecognizers.Add(tapRecognizer);
            tapRecognizer.SetBinding(Xamarin.Forms.TapGestureRecognizer.CommandProperty, "RefreshItemsCommand");

            View = grid;
        }
    }
}
