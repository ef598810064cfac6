/*
 * Builds the list cell for a child row of the revision overview: an empty 50-unit indent column, a
 * label bound to Text, and three images bound to OperatorSymbol, ImgCheckSymbol and ImgNoteSymbol.
 * The row height and background come from the bound item's Height and BackgroundColor. A tap on
 * the row runs ItemSelectedCommand through the binding. A tap on the note image opens the revision
 * note dialog and then runs the same command from code.
 */
using Xamarin.Forms;
namespace XamarinTest.Lists {
    public class RevOverViewCellChildView : Xamarin.Forms.ViewCell {
        private FFImageLoading.Forms.CachedImage m_imgcheck;

        public RevOverViewCellChildView() {
            Xamarin.Forms.Label titleLabel = new Xamarin.Forms.Label {
                FontSize = XamarinTest.Controls.Sizes.EventListFontSize,
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                TextColor = Xamarin.Forms.Color.White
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

            Xamarin.Forms.Grid grid = new Xamarin.Forms.Grid {
                Margin = new Xamarin.Forms.Thickness(0),
                VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand
            };
            // The first column is fixed at 50 units and left empty. The remaining width splits
            // 4:1:1:1 between the label and the three images, so the label gets 4/7 of it.
            grid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(50, Xamarin.Forms.GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(4, Xamarin.Forms.GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(1, Xamarin.Forms.GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(1, Xamarin.Forms.GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(1, Xamarin.Forms.GridUnitType.Star) });

            Xamarin.Forms.RowDefinition row = new Xamarin.Forms.RowDefinition();
            row.SetBinding(Xamarin.Forms.RowDefinition.HeightProperty, "Height");
            grid.RowDefinitions.Add(row);

            ListImage noteImage = new ListImage {
                Aspect = Xamarin.Forms.Aspect.AspectFit,
                Margin = new Xamarin.Forms.Thickness(1, 2)
            };
            noteImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "ImgNoteSymbol");
            Xamarin.Forms.TapGestureRecognizer noteTapRecognizer = new Xamarin.Forms.TapGestureRecognizer();
            // The note image has its own recognizer, so the note dialog can be opened from that
            // image alone.
            noteTapRecognizer.Tapped += TapGestureRecognizer_Tapped;
            noteImage.GestureRecognizers.Add(noteTapRecognizer);

            m_imgcheck = new FFImageLoading.Forms.CachedImage {
                Aspect = Xamarin.Forms.Aspect.AspectFit,
                Margin = new Xamarin.Forms.Thickness(1, 2)
            };
            // The check image is kept in a field, while the other views exist only as locals of
            // the constructor.
            m_imgcheck.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "ImgCheckSymbol");

            ListImage operatorImage = new ListImage {
                Aspect = Xamarin.Forms.Aspect.AspectFit,
                Margin = new Xamarin.Forms.Thickness(1, 2)
            };
            operatorImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "OperatorSymbol");

            grid.BackgroundColor = Xamarin.Forms.Color.LightGray;
            grid.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, new Xamarin.Forms.Binding("BackgroundColor"));

            // Each view is passed to Help.CreateHelper with a string key and four numbers. The
            // first number equals the column the view occupies in the layout above: 1 for the
            // title, then 2 to 4 for the images.
            Help.CreateHelper(grid, titleLabel, "RevisionOverviewLabelTitle", 1, 0, 1, 1);
            Help.CreateHelper(grid, operatorImage, "RevisionOverviewImgOperator", 2, 0, 1, 1);
            Help.CreateHelper(grid, m_imgcheck, "RevisionOverviewImgCheckState", 3, 0, 1, 1);
            Help.CreateHelper(grid, noteImage, "RevisionOverviewImgNote", 4, 0, 1, 1);
            grid.Children.Add(noteImage, 4, 0);

            Xamarin.Forms.TapGestureRecognizer tapRecognizer = new Xamarin.Forms.TapGestureRecognizer();
            grid.GestureRecognizers.Add(tapRecognizer);
            tapRecognizer.SetBinding(Xamarin.Forms.TapGestureRecognizer.CommandProperty, "ItemSelectedCommand");

            View = grid;
        }

        /// <summary>
        /// BindingContext is passed on as IRevItem, so a context of another type gives null to the
        /// dialog call. The command is then read from the context as an OverviewMelder and cast to
        /// Command. If either step fails, the exception is caught and ignored, so only the dialog
        /// opens.
        /// </summary>
        void TapGestureRecognizer_Tapped(object sender, System.EventArgs e) {
            Content_Event.Instance.openRevisionNoteDialog(BindingContext as ZenteRen.Api.IRevItem);
            try {
                ((Xamarin.Forms.Command)(BindingContext as ZenteRen.OverviewMelder).ItemSelectedCommand).Execute(null);
            } catch {
            }
        }
    }
}
