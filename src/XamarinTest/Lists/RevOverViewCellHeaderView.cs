/*
 * Builds the list cell for a group header in the revision overview. It uses the same five-column
 * layout as the revision child cell, but with a fixed height of EventListCellHeight, a top margin
 * of 5 and a DarkGray default background. Column 0 holds an image bound to ImgSource, followed by
 * the title and the operator, check and note images. A tap on the row runs RefreshItemsCommand
 * through the binding. A tap on the note image opens the revision note dialog and then runs
 * RefreshItemsCommand from code.
 */
using Xamarin.Forms;
namespace XamarinTest.Lists {
    public class RevOverViewCellHeaderView : Xamarin.Forms.ViewCell {
        public RevOverViewCellHeaderView() {
            Xamarin.Forms.Label titleLabel = new Xamarin.Forms.Label {
                FontSize = XamarinTest.Controls.Sizes.EventListFontSize,
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                TextColor = Xamarin.Forms.Color.White,
                Margin = new Xamarin.Forms.Thickness(0)
            };
            switch (Xamarin.Forms.Device.RuntimePlatform) {
                case Xamarin.Forms.Device.Android:
                    titleLabel.FontFamily = "monospace";
                    break;
                case Xamarin.Forms.Device.iOS:
                    titleLabel.FontFamily = "Courier";
                    break;
            }
            titleLabel.SetBinding(Xamarin.Forms.Label.TextProperty, "Text");

            // Thickness(0, 5, 0, 0) adds 5 units of space above each group header and none on the
            // other sides.
            Xamarin.Forms.Grid grid = new Xamarin.Forms.Grid {
                Margin = new Xamarin.Forms.Thickness(0, 5, 0, 0),
                Padding = new Xamarin.Forms.Thickness(0),
                VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand
            };
            grid.RowDefinitions.Add(new Xamarin.Forms.RowDefinition { Height = new Xamarin.Forms.GridLength(XamarinTest.Controls.Sizes.EventListCellHeight, Xamarin.Forms.GridUnitType.Absolute) });
            // A fixed 50-unit first column holds the ImgSource image. The rest of the width splits
            // 4:1:1:1 between the title and the three status images.
            grid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(50, Xamarin.Forms.GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(4, Xamarin.Forms.GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(1, Xamarin.Forms.GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(1, Xamarin.Forms.GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(1, Xamarin.Forms.GridUnitType.Star) });

            // Margin 1,5 leaves 5 units above and below inside the fixed-height row. AspectFit
            // therefore draws this image in less height than the images with margin 1,2.
            ListImage expandImage = new ListImage {
                Aspect = Xamarin.Forms.Aspect.AspectFit,
                Margin = new Xamarin.Forms.Thickness(1, 5)
            };
            expandImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "ImgSource");

            ListImage noteImage = new ListImage {
                Aspect = Xamarin.Forms.Aspect.AspectFit,
                Margin = new Xamarin.Forms.Thickness(1, 2)
            };
            noteImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "ImgNoteSymbol");
            Xamarin.Forms.TapGestureRecognizer noteTapRecognizer = new Xamarin.Forms.TapGestureRecognizer();
            noteTapRecognizer.Tapped += TapGestureRecognizer_Tapped;
            noteImage.GestureRecognizers.Add(noteTapRecognizer);

            ListImage checkImage = new ListImage {
                Aspect = Xamarin.Forms.Aspect.AspectFit,
                Margin = new Xamarin.Forms.Thickness(1, 2)
            };
            checkImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "ImgCheckSymbol");

            ListImage operatorImage = new ListImage {
                Aspect = Xamarin.Forms.Aspect.AspectFit,
                Margin = new Xamarin.Forms.Thickness(1, 2)
            };
            operatorImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "OperatorSymbol");

            // DarkGray is set before the binding, and the bound item's BackgroundColor supplies
            // the color that is shown.
            grid.BackgroundColor = Xamarin.Forms.Color.DarkGray;
            grid.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, new Xamarin.Forms.Binding("BackgroundColor"));

            // The column numbers passed here run from 0 to 4 across the five columns defined
            // above. noteImage is also added directly to column 4.
            Help.CreateHelper(grid, titleLabel, "RevisionOverviewLabelTitle", 1, 0, 1, 1);
            Help.CreateHelper(grid, expandImage, "RevisionOverviewButtonExpand", 0, 0, 1, 1);
            Help.CreateHelper(grid, operatorImage, "RevisionOverviewImgOperator", 2, 0, 1, 1);
            Help.CreateHelper(grid, checkImage, "RevisionOverviewImgCheckState", 3, 0, 1, 1);
            Help.CreateHelper(grid, noteImage, "RevisionOverviewImgNote", 4, 0, 1, 1);
            grid.Children.Add(noteImage, 4, 0);

            Xamarin.Forms.TapGestureRecognizer tapRecognizer = new Xamarin.Forms.TapGestureRecognizer();
            grid.GestureRecognizers.Add(tapRecognizer);
            // A tap on the row runs the bound item's RefreshItemsCommand, as in the plain header
            // cell.
            tapRecognizer.SetBinding(Xamarin.Forms.TapGestureRecognizer.CommandProperty, "RefreshItemsCommand");

            View = grid;
        }

        /// <summary>
        /// The binding context is passed on as IRevItem for the dialog. It is then read as
        /// OverviewGruppe to reach RefreshItemsCommand. If the context is not an OverviewGruppe, or
        /// the command is not a Command, the exception is caught and ignored, so only the dialog
        /// opens.
        /// </summary>
        void TapGestureRecognizer_Tapped(object sender, System.EventArgs e) {
            Content_Event.Instance.openRevisionNoteDialog(BindingContext as ZenteRen.Api.IRevItem);
            try {
                ((Xamarin.Forms.Command)(BindingContext as ZenteRen.OverviewGruppe).RefreshItemsCommand).Execute(null);
            } catch {
            }
        }
    }
}
