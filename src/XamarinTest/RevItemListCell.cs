/*
 * Builds the visual row for one RevItemElement in a Xamarin.Forms list. The constructor creates
 * labels and icons, binds each to a property name of the element, and lays them out in a
 * single-row grid. Because bindings go by name, the element's PropertyChanged notices refresh
 * text, icons, row height and background without rebuilding the cell. Three icons carry tap
 * handlers that read the current BindingContext as a RevItemElement and call into the app-wide
 * Iras project, the main page or the event content page. Each icon sits in a grid from getImgGrid,
 * which centres it vertically.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using ZenteRen;
using ZenteRen.Api;


using ZenteRen.IrasBasicCommon.Utility;

using ZenteRen.Db;


namespace XamarinTest
{
    class RevItemListCell : ViewCell
    {
        /// <summary>
        /// Static, so it is shared by all cells; it is incremented once for each cell whose
        /// constructor finishes.
        /// </summary>
        public static int m_createcount = 0;
        public RevItemListCell()
        {

            try
            {
                // Phones use font size 10 and other idioms 15; all four labels share this size.
                double size = 15;
                if (Device.Idiom == TargetIdiom.Phone)
                    size = 10;
                Label newText = new Label
                {

                    FontSize = size,
                    VerticalTextAlignment = TextAlignment.Start,
                    Margin = new Thickness(5),
                    TextColor = IrasColors.ListItemTextColor
                };
                newText.SetBinding(Label.TextProperty, "Text");
                Label newTyp = new Label
                {
                    FontSize = size,
                    VerticalTextAlignment = TextAlignment.Start,
                    Margin = new Thickness(5),
                    TextColor = IrasColors.ListItemTextColor
                };
                newTyp.SetBinding(Label.TextProperty, "Typ");

                Label newDate = new Label
                {
                    FontSize = size,
                    VerticalTextAlignment = TextAlignment.Start,
                    Margin = new Thickness(5),
                    TextColor = IrasColors.ListItemTextColor
                };

                newDate.SetBinding(Label.TextProperty, "Date");
                Label newGruppeMelder = new Label
                {

                    FontSize = size,
                    VerticalTextAlignment = TextAlignment.Start,
                    Margin = new Thickness(5),
                    TextColor = IrasColors.ListItemTextColor
                };
                newGruppeMelder.SetBinding(Label.TextProperty, "GruppeMelderText");


                // Nine star columns totalling 180 parts, so widths are proportional: the 40-part
                // date column gets 40/180 of the row width. Column 0 (3 parts) stays empty as a
                // left margin, because filling starts at column 1.
                Grid rowGrid = new Grid()
                {
                    Margin = new Thickness(1),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(30, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(40, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(30, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(40, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) },
                }
                };

                var typeImage = new ImageClassUsed();
                typeImage.SetBinding(Image.SourceProperty, "ImgType");
                Grid newGridImg = getImgGrid();

                newGridImg.Children.Add(typeImage, 0, 1);
                RowDefinition newRowDefinition = new RowDefinition();
                // Height comes from RevItemElement.Height, so a row grows with the number and
                // length of its text lines.
                newRowDefinition.SetBinding(RowDefinition.HeightProperty, "Height");
                rowGrid.RowDefinitions.Add(newRowDefinition);
                rowGrid.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");

                var foxSymbolImage = new ImageClassUsed();
                foxSymbolImage.SetBinding(Image.SourceProperty, "ImgFoxSymbol");
                Grid newGridFoxsymbol = getImgGrid();

                newGridFoxsymbol.Children.Add(foxSymbolImage, 0, 1);
                // The recognizer sits on the image itself, which is transparent when there is no
                // status. Taps there still reach the handler, which ignores them unless the status
                // is "errors".
                var tapGestureRecognizerFoxSymbol = new TapGestureRecognizer();
                tapGestureRecognizerFoxSymbol.Tapped += TapGestureRecognizerFoxSymbol_Tapped;
                foxSymbolImage.GestureRecognizers.Add(tapGestureRecognizerFoxSymbol);

                var noteSymbolImage = new ImageClassUsed();
                noteSymbolImage.SetBinding(Image.SourceProperty, "ImgNoteSymbol");
                Grid newGridNoteSymbol = getImgGrid();

                newGridNoteSymbol.Children.Add(noteSymbolImage, 0, 1);
                var tapGestureRecognizerNote = new TapGestureRecognizer();
                tapGestureRecognizerNote.Tapped += TapGestureRecognizerNote_Tapped;
                noteSymbolImage.GestureRecognizers.Add(tapGestureRecognizerNote);

                var routeCardImage = new ImageClassUsed();
                routeCardImage.SetBinding(Image.SourceProperty, "RouteCardSymbol");
                Grid newGridRouteCardSymbol = getImgGrid();

                newGridRouteCardSymbol.Children.Add(routeCardImage, 0, 1);
                // Attached even when HasRouteCard is false; the transparent placeholder is
                // tappable too.
                var tapGestureRecognizerRouteCard = new TapGestureRecognizer();
                tapGestureRecognizerRouteCard.Tapped += TapGestureRecognizerRouteCard_Tapped;
                routeCardImage.GestureRecognizers.Add(tapGestureRecognizerRouteCard);
                // The order of these adds fixes the on-screen column order: Typ, date, type icon,
                // GruppeMelderText, text, Fox tag, note, route card.
                int column = 1;

                rowGrid.Children.Add(newTyp, column++, 0);
                rowGrid.Children.Add(newDate, column++, 0);
                rowGrid.Children.Add(newGridImg, column++, 0);
                rowGrid.Children.Add(newGruppeMelder, column++, 0);
                rowGrid.Children.Add(newText, column++, 0);
                rowGrid.Children.Add(newGridFoxsymbol, column++, 0);
                rowGrid.Children.Add(newGridNoteSymbol, column++, 0);
                rowGrid.Children.Add(newGridRouteCardSymbol, column++, 0);
                View = rowGrid;
                m_createcount++;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Three rows sized star, 35 absolute, star. The outer rows split the leftover height
        /// equally, so an image placed in row 1 is 35 units high and vertically centred, whatever
        /// row height is bound from Height.
        /// </summary>
        private Grid getImgGrid()
        {
            Grid g = new Grid()
            {
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35, GridUnitType.Absolute) });
            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            return g;
        }

        /// <summary>
        /// Asks the project API for the PDF URL of the event, then hands it to OpenPdfFile together
        /// with the event's mapKey. This assumes the BindingContext is a RevItemElement.
        /// </summary>
        private void TapGestureRecognizerRouteCard_Tapped(object sender, EventArgs e)
        {
            var url = Iras.Instance.ModelProject.Api.GetPdfUrlForEvent((BindingContext as RevItemElement).Baseitem);

            this.OpenPdfFile(url, (BindingContext as RevItemElement).Baseitem.mapKey, Iras.Instance.ModelProject);
        }

        private async void TapGestureRecognizerFoxSymbol_Tapped(object sender, EventArgs e)
        {
            // Only the "errors" status shows the stored error text in an alert; any other status
            // does nothing on tap.
            if ((BindingContext as RevItemElement).FoxTagStatus == "errors")
            {
                await IRASMainPage.Instance.DisplayAlert("Foxtag-Fehlercode", (BindingContext as RevItemElement).FoxTagErrorText, "OK");
            }
        }



        /// <summary>
        /// Declared async void, so the tap handler does not wait for it. Exceptions from the file
        /// lookup or from opening the PDF are caught and logged here rather than propagated. The
        /// database call receives the project, the mapKey and the URL, and a null result opens
        /// nothing.
        /// </summary>
        private async void OpenPdfFile(string _url, string _mapkey, IrasProject project)
        {

            // Covers both http and https. Any other URL, or none, is ignored without feedback.
            if (_url != null && _url.StartsWith("http"))
            {
                try
                {
                    FileDBEntry file = await ZenteRen.Db.Database.GetFileAsync(project, _mapkey, true, _url, "");
                    if (file != null)
                        await Systemtools.OpenPdfFileAsync(file.Data);
                }
                catch (Exception e)
                {
                    Systemtools.ConsoleWriteLine("exception 17 " + e.Message + " -> " + e.StackTrace);
                    Log.Write(LogCategory.Network, "Open PDF fail: " + e);
                }

            }

        }

        /// <summary>
        /// Opens the note editor for the overview element of this event (same panel, group,
        /// detector and type); an event without one in the overview opens nothing.
        /// </summary>
        private void TapGestureRecognizerNote_Tapped(object sender, EventArgs e)
        {
            var item = BindingContext as RevItemElement;
            // Unlike SelectBMZGruppeMelder, this lookup needs BMZ and Melder to match exactly. If
            // several overview items fit, the first in RevItemList is used.
            IRevItem revitem = Iras.Instance.ModelProject.Api.OverViewManager.Gruppen.RevItemList.FirstOrDefault(x => x.BMZ == item.BMZ && x.Gruppe == item.Gruppe && x.Melder == item.Melder && x.Typ == item.Baseitem.typ);
            if (revitem != null)
            {
                Content_Event.Instance.openRevisionNoteDialog(revitem);
            }
        }
    }



}
