/*
 * Builds the whole landscape screen in code as a black five-row root grid: a connection bar, an
 * LCD-style display with an arrow pad, a block of direct-switch buttons next to a numeric keypad,
 * a row of collective indicator lamps and an empty bottom strip. The view holds no panel state of
 * its own. Every changing text, colour, visibility and button action comes from a binding that is
 * looked up by property name on the MainViewModel passed to the constructor. Four overlays share
 * one display cell and are switched by separate visibility flags. The two label styles are built
 * first in the constructor because the labels created afterwards take them as they are at that
 * moment.
 */
using Xamarin;
using Xamarin.Forms;
using XFControls;
using NoRA.Controller;
using NoRA.UserControls;
using XamarinTest;

namespace NoRA.View
{
    /// <summary>
    /// Diese Datei enthält die Code-Beschreibung der View für das NF3 im
    /// Querformat
    /// </summary>
    class LandscapeView2 : AutoFontSizeView
    {
        /// <summary>
        /// Its only use is as the BindingContext. Every SetBinding path below names a property or
        /// command on this object.
        /// </summary>
        private MainViewModel _viewModel;
        /// <summary>
        /// SilverBackground and GrayBackground fill the horizontal bands. The root grid itself is
        /// black, so its one-unit spacing shows as dark lines between the bands.
        /// </summary>
        private Color SilverBackground = Color.Silver;
        private Color BlackBackground = Color.Black;
        private Color GrayBackground = Color.Gray;
        /// <summary>
        /// Fills the LCD area. DisplayFrameColor below is reused for the display's one-unit border
        /// and for the thin separator lines inside the display, so the border and separators share
        /// one colour and stay matched.
        /// </summary>
        private Color DisplayBackground = Color.FromHex("63AB59");	// Green
        private Color DisplayFrameColor = Color.FromHex("135B09");	// DarkGreen
        // Style for Display Text
        public static Font DisplayFont
        {
            // The value is computed anew on every read. The DisplayText style and the three
            // right-hand lamp labels each get the font for the current platform and idiom at the
            // moment they are built.
            get
            {
                // Device.RuntimePlatform is compared with literal platform strings. Any value
                // other than "Android" or "UWP" falls into the default branch.
                switch (Device.RuntimePlatform)
                {
                    case "Android":
                        // On Android, phones get a fixed size of 10, while every other idiom gets
                        // the named Medium size. Both are bold monospace.
                        return (Device.Idiom == TargetIdiom.Phone) ?
                            Font.OfSize("monospace", 10).WithAttributes(FontAttributes.Bold) :
                           Font.OfSize("monospace", NamedSize.Medium).WithAttributes(FontAttributes.Bold);
                    case "UWP":
                        // On UWP the pattern is reversed: phones use the named Small size and
                        // every other idiom a fixed 10, both in bold Courier New.
                        return (Device.Idiom == TargetIdiom.Phone) ?
                            Font.OfSize("Courier New", NamedSize.Small).WithAttributes(FontAttributes.Bold) :
                            Font.OfSize("Courier New", 10).WithAttributes(FontAttributes.Bold);
                    default:    // iOS
                        // Every remaining platform, whatever its idiom, gets bold Courier at the
                        // named Medium size.
                        return Font.OfSize("Courier", NamedSize.Medium).WithAttributes(FontAttributes.Bold);
                }
            }
        }
        /// <summary>
        /// Shared by the logo caption, the six text lines and all labels of the input form. It
        /// gives black, non-wrapping, vertically centred, left-aligned text in DisplayFont.
        /// </summary>
        private Style DisplayText;
        /// <summary>
        /// Used only by the FEUER and STÖRUNG labels. It sets black bold text and no font size, so
        /// the size is left to the labels themselves.
        /// </summary>
        private Style BigLabel;

        /// <summary>
        /// Builds the whole visual tree once and never rebuilds it. Layout changes therefore mean
        /// editing this constructor, while run-time changes must go through the bound view-model
        /// properties.
        /// </summary>
        public LandscapeView2(MainViewModel viewModel)
        {
            // The styles are created before any label because each label copies the field's
            // current value into its Style when it is constructed. If the styles were assigned
            // later, those labels would be left without them.
            DisplayText = new Style(typeof(Label))
            {
                Setters = {
                new Setter { Property = Label.TextColorProperty, Value = Color.Black },
                new Setter { Property = Label.LineBreakModeProperty, Value = LineBreakMode.NoWrap },
                new Setter { Property = Label.FontProperty, Value = DisplayFont },
                new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start }
                }
            };
            // Only text colour and bold are set here. The FEUER and STÖRUNG labels add their own
            // vertical fill and centring.
            BigLabel = new Style(typeof(Label))
            {
                Setters = {
                new Setter { Property = Label.TextColorProperty, Value = Color.Black },
                new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                }
            };
            // set the BindingContext
            _viewModel = viewModel;
            // This is set before any child is added, and children inherit it. Every binding path
            // below, such as "ConnectionText" or "UpCommand", is resolved by name on the view
            // model at run time, so renaming a property there breaks the link without a compile
            // error.
            BindingContext = _viewModel;

            //
            // Das Root-Grid der Hauptseite
            //
            var rootGrid = new Grid
            {
                ColumnSpacing = 1,		// Zellen im horizontalen Abstand voneinander
                RowSpacing = 1,			// Zellen im vertikalen Abstand voneinander
                BackgroundColor = Color.Black,	// Hintergrund des Rasters
                RowDefinitions = {		// Zeilenhöhe
                    new RowDefinition { Height = new GridLength(0.5, GridUnitType.Star) },  // Connection
                    new RowDefinition { Height = new GridLength(3, GridUnitType.Star) },    // Bedienebene
                    new RowDefinition { Height = new GridLength(4.6, GridUnitType.Star) },  // Direktschalttasten / Tastenfeld
                    new RowDefinition { Height = new GridLength(1.8, GridUnitType.Star) },  // Alarme / Sammelanzeigen
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },    // Untere Leerzeile
                }
            };
            // The row stars add up to 10.9, and the rows share the height left after the four
            // one-unit spacings in those ratios. For example, with 1090 units left, one star is
            // 100 units, so the rows get 50, 300, 460, 180 and 100. The grid becomes the content
            // before it is filled; the children added later still appear because this same
            // instance is modified.
            this.Content = rootGrid;

            //
            // Zeile 0: Connection
            //
            {
                // Column 0 takes all the width not used by column 1. Column 1 is Auto and is sized
                // to the status-lock image.
                var connectionGrid = new Grid
                {
                    ColumnSpacing = 1,
                    RowSpacing = 1,
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },      // Connection Spalte
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },      // Status Lock Icons Spalte
                    },
                };
                // The gray text colour is only a starting value. The ConnectionColor binding
                // replaces it as soon as the view model supplies a colour.
                var connectionLabel = new AutoSizeLabel
                {
                    TextColor = Color.Gray,
                    AutoSizeGroup = "Connection",
                    VerticalOptions = LayoutOptions.Center,
                    ProportionalPadding = "20%",
                };
                // Both the text and its colour come from the view model, so connection state is
                // shown purely through these two properties.
                connectionLabel.SetBinding(AutoSizeLabel.TextProperty, "ConnectionText");
                connectionLabel.SetBinding(AutoSizeLabel.TextColorProperty, "ConnectionColor");
                var statusLockImage = new Image();     // Status / Eingeschlossen Icons
                // The icon has no fixed source. It shows whatever image StatusLockImg supplies.
                statusLockImage.SetBinding(Image.SourceProperty, "StatusLockImg");
                // Grid.Children.Add(view, left, top) takes the column first and the row second, so
                // this puts the label in column 0 and the image in column 1 of row 0. Every
                // two-number Add call in this constructor uses the same column-then-row order.
                connectionGrid.Children.Add(connectionLabel, 0, 0);
                connectionGrid.Children.Add(statusLockImage, 1, 0);

                // The silver wrapper with a 10-unit left inset keeps the connection text off the
                // left edge and fills root row 0, column 0.
                rootGrid.Children.Add(
                    new ContentView 	// Grauer Rand
                    {
                        AutomationId = "Grauer Rand",
                        Padding = new Thickness(10, 0, 0, 0),
                        BackgroundColor = SilverBackground,
                        Content = connectionGrid
                    }
                , 0, 0);
            }
            //
            // Zeile 1: Bedienebene
            //
            {
                // Uses the same five column ratios, 1 : 7 : 0.5 : 2 : 1, as the key row and the
                // indicator row. This places the display above the switch buttons and the arrow
                // pad above the keypad, so all three grids must change together or the columns
                // stop lining up. The total is 11.5 stars; on a width of 1150 the display column
                // gets 700 and the arrow column 200.
                var controlGrid = new Grid	    // Bedienebene und graue Umrandung
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    BackgroundColor = GrayBackground,
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) },     // Display
                        new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },     // Pfeiltasten
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    },
                };
                // The control grid fills root row 1, the band of the display and the arrow pad.
                rootGrid.Children.Add(controlGrid, 0, 1);

                // hide Button when not logged in
                var settingsView = new ContentView
                {
                    Padding = new Thickness(5),
                };
                // Visibility is bound on the padded wrapper rather than on the button, so hiding
                // it removes the padding as well. The wrapper sits in column 0, the left gray
                // margin next to the display.
                settingsView.SetBinding(VisualElement.IsVisibleProperty, "ShowProjectSettingsButton");
                var settingsButton = new XFControls.ImageButton
                {
                    Image = "gear.png",
                    WidthRequest = 40,
                    HeightRequest = 40,
                    BackgroundColor = Color.Transparent,
                    HasGloss = false,
                    HasShadow = false,
                    ImagePadding = "20%"
                };
                // Tapping runs ProjektSettingsCommand on the view model. The fixed 40 by 40 size
                // request keeps the gear small whatever the row height.
                settingsButton.SetBinding(XFControls.ImageButton.CommandProperty, "ProjektSettingsCommand");
                settingsView.Content = settingsButton;
                // Column 0, row 0 of the control grid.
                controlGrid.Children.Add(settingsView, 0, 0);

                // Surrounds the LCD with margins inside display column 1: 1 : 32 : 1 vertically
                // and 1 : n : 1 horizontally. On a phone n is 500, so each side margin is 1/502 of
                // the width, about 2 units on 1000. On other idioms n is 8, so each margin is a
                // tenth, 100 units on 1000.
                var panelGrid = new Grid	// Bedienebene, Bereich des LCD
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    RowDefinitions = {
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },    // Abstand LCD oben
                        new RowDefinition { Height = new GridLength(32, GridUnitType.Star) },   // LCD
                        new RowDefinition { Height = new GridLength(1,  GridUnitType.Star) },   // Abstand LCD unten
                    },
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = (Device.Idiom == TargetIdiom.Phone) ?
                                    new GridLength(500, GridUnitType.Star) : new GridLength(8, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    },
                };
                // Column 1 of the control grid, the 7-star display column.
                controlGrid.Children.Add(panelGrid, 1, 0);

                // A one-unit padding on a DisplayFrameColor background shows as a thin dark border
                // once displayGrid fills the content.
                var displayFrame = new ContentView     // Displayumrandung
                {
                    Padding = new Thickness(1),
                    BackgroundColor = DisplayFrameColor,
                };
                // Placed in the centre cell, column 1 and row 1, of panelGrid.
                panelGrid.Children.Add(displayFrame, 1, 1);

                // Again content sits in a centre cell between thin margins. Rows are 0.1 : 24 :
                // 0.1 on phones and 0.1 : 6.1 : 0.1 otherwise; columns are 1 : 500 : 1 on phones
                // and 1 : 40 : 1 otherwise. For a non-phone display 630 units high, one star is
                // 100 units, giving 10 units above, 610 for the content and 10 below.
                var displayGrid = new Grid	// LCD Bildschirm
                {
                    Padding = new Thickness(0),
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    BackgroundColor = DisplayBackground,           // use a "LCD" background
                    RowDefinitions = {
                            new RowDefinition { Height = new GridLength(0.1, GridUnitType.Star) },
                            new RowDefinition { Height = (Device.Idiom == TargetIdiom.Phone)?
                                      new GridLength(24, GridUnitType.Star) : new GridLength(6.1, GridUnitType.Star) },
                            new RowDefinition { Height = new GridLength(0.1, GridUnitType.Star) },
                    },
                    ColumnDefinitions = {
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },  // LCD links
                            new ColumnDefinition { Width = (Device.Idiom == TargetIdiom.Phone)?
                                        new GridLength(500, GridUnitType.Star) : new GridLength(40, GridUnitType.Star) }, // LCD Breite
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },  // LCD rechts
                    },
                };
                // All four overlays below (logo, text lines, input form and selection list) go
                // into this grid's single centre cell (1,1) and cover it completely.
                displayFrame.Content = displayGrid;

                // Logo
                var logoGrid = new Grid
                {
                    Padding = new Thickness(0),
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    RowDefinitions = {      // logo bitmap height
                        new RowDefinition { Height = new GridLength(5, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(0.05, GridUnitType.Star) },     // Linie
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },        // LogotextHeight
                    },
                };
                // Shown only while DisplayShowLogo is true. Because the overlays share one cell,
                // the view model has to keep the other overlay flags false while the logo shows.
                // Otherwise they are drawn over one another, with the child added later on top.
                logoGrid.SetBinding(VisualElement.IsVisibleProperty, "DisplayShowLogo");
                // The logo overlay is added first, so any other overlay that is visible at the
                // same time is drawn over it.
                displayGrid.Children.Add(logoGrid, 1, 1);
                // The bitmap fills row 0, which is 5 of the logo grid's 6.05 stars, and is centred
                // horizontally.
                logoGrid.Children.Add(
                    new MyImage    // Logo-Bitmap
                    {
                        Padding = new Thickness(3),
                        Source = "notifier_by_honeywell.png",
                        VerticalOptions = LayoutOptions.Fill,
                        HorizontalOptions = LayoutOptions.Center,
                        AutomationId = "LogoBitmap"
                    }, 0, 0);
                // A dark line one unit high in the 0.05-star row separates the bitmap from the
                // caption.
                logoGrid.Children.Add(
                    new BoxView {			// line
                        BackgroundColor = DisplayFrameColor,
                        HeightRequest = 1,
                    }, 0, 1);
                // The caption is bound to DisplayZeile6, the same property as the sixth text line.
                // The bottom line therefore reads the same whether the logo or the text overlay is
                // showing.
                var logoText = new AutoSizeLabel      // logo text
                {
                    AutoSizeGroup = "LogoText",
                    ProportionalPadding = "5%",
                    Style = DisplayText,
                };
                logoText.SetBinding(AutoSizeLabel.TextProperty, "DisplayZeile6");
                logoGrid.Children.Add(logoText, 0, 2);

                // Textzeilen
                var textGrid = new Grid
                {
                    Padding = new Thickness(0),
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    RowDefinitions = {  // lines height
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(0.05, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(0.05, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    },
                };
                textGrid.SetBinding(VisualElement.IsVisibleProperty, "DisplayShowTextlines");
                // Added after the logo grid into the same cell, so it lies above the logo if both
                // flags are true.
                displayGrid.Children.Add(textGrid, 1, 1);

                // All six lines carry the AutoSizeGroup name "DisplayText", 5 % proportional
                // padding and the DisplayText style. Line N is bound to DisplayZeileN.
                var line1 = new AutoSizeLabel { AutoSizeGroup = "DisplayText", ProportionalPadding = "5%", Style = DisplayText };
                line1.SetBinding(AutoSizeLabel.TextProperty, "DisplayZeile1");
                textGrid.Children.Add(line1, 0, 0);
                // Separator in row 1, between the first line and the block of four.
                textGrid.Children.Add(
                    new BoxView {			// line
                        BackgroundColor = DisplayFrameColor,
                        HeightRequest = 1,
                    }, 0, 1);
                var line2 = new AutoSizeLabel { AutoSizeGroup = "DisplayText", ProportionalPadding = "5%", Style = DisplayText };
                line2.SetBinding(AutoSizeLabel.TextProperty, "DisplayZeile2");
                textGrid.Children.Add(line2, 0, 2);
                var line3 = new AutoSizeLabel { AutoSizeGroup = "DisplayText", ProportionalPadding = "5%", Style = DisplayText };
                line3.SetBinding(AutoSizeLabel.TextProperty, "DisplayZeile3");
                textGrid.Children.Add(line3, 0, 3);
                var line4 = new AutoSizeLabel { AutoSizeGroup = "DisplayText", ProportionalPadding = "5%", Style = DisplayText };
                line4.SetBinding(AutoSizeLabel.TextProperty, "DisplayZeile4");
                textGrid.Children.Add(line4, 0, 4);
                var line5 = new AutoSizeLabel { AutoSizeGroup = "DisplayText", ProportionalPadding = "5%", Style = DisplayText };
                line5.SetBinding(AutoSizeLabel.TextProperty, "DisplayZeile5");
                textGrid.Children.Add(line5, 0, 5);
                // Separator in row 6, above the last line.
                textGrid.Children.Add(
                    new BoxView {			// line
                        BackgroundColor = DisplayFrameColor,
                        HeightRequest = 1,
                    }, 0, 6);
                var line6 = new AutoSizeLabel { AutoSizeGroup = "DisplayText", ProportionalPadding = "5%", Style = DisplayText };
                line6.SetBinding(AutoSizeLabel.TextProperty, "DisplayZeile6");
                textGrid.Children.Add(line6, 0, 7);

                // Eingabe-Anzeige, untere Zeile enthält Hinweis OK/Cancel
                var inputGrid = new Grid
                {
                    Padding = new Thickness(0),
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    RowDefinitions = {
                        new RowDefinition { Height = new GridLength(0.1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },    // Titel
                        new RowDefinition { Height = new GridLength(0.1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },    // Eingabe 1
                        new RowDefinition { Height = new GridLength(0.1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },    // Eingabe 2
                        new RowDefinition { Height = new GridLength(0.1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },    // OK / Cancel
                        new RowDefinition { Height = new GridLength(0.1, GridUnitType.Star) }
                    },
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) },
                    },
                };
                // Shown while DisplayShowInput is true. Rows 1, 3, 5 and 7 hold the title, two
                // entries and a fixed OK/Cancel hint that is not bound to anything. The 0.1-star
                // rows between them are gaps. The columns split 0.4 : 0.6 between captions and
                // values.
                inputGrid.SetBinding(VisualElement.IsVisibleProperty, "DisplayShowInput");
                // Added into the shared display cell after the text grid, so it lies above both
                // the logo and the text lines.
                displayGrid.Children.Add(inputGrid, 1, 1);

                var inputTitle = new AutoSizeLabel
                {
                    AutoSizeGroup = "InputText",
                    Style = DisplayText,
                };
                inputTitle.SetBinding(AutoSizeLabel.TextProperty, "InputTitle");
                // Unlike the other children, the title is placed through GridExtension.AddChild,
                // which takes four numbers after the child instead of two. Check that helper's
                // parameter order before moving the title.
                GridExtension.AddChild(inputGrid, inputTitle, 1, 0, 1, 2);

                // Col 1: Label 1
                var inputLabel1 = new AutoSizeLabel
                {
                    AutoSizeGroup = "InputText",
                    Style = DisplayText,
                };
                // The caption and its framed value share EntryIsVisible1, so hiding the first
                // input removes both halves of row 3 together.
                inputLabel1.SetBinding(VisualElement.IsVisibleProperty, "EntryIsVisible1");
                inputLabel1.SetBinding(AutoSizeLabel.TextProperty, "InputLabel1");
                inputGrid.Children.Add(inputLabel1, 0, 3);

                // Col 2: Entry 1 with border
                var entryView1 = new ContentView
                {
                    Padding = new Thickness(5, 0, 5, 0),
                };
                entryView1.SetBinding(VisualElement.IsVisibleProperty, "EntryIsVisible1");
                // The field's highlight comes from EntryBgColor1 on the wrapper. The 5-unit side
                // inset makes the coloured box wider than its text.
                entryView1.SetBinding(VisualElement.BackgroundColorProperty, "EntryBgColor1");
                inputGrid.Children.Add(entryView1, 1, 3);
                var entryText1 = new AutoSizeLabel
                {
                    AutoSizeGroup = "InputText",
                    Style = DisplayText,
                };
                entryText1.SetBinding(AutoSizeLabel.TextColorProperty, "EntryTxtColor1");
                // Bound TwoWay, so the view model sets InputEntryText1 and any change to this
                // label's Text on the view side is written back. The text colour follows
                // EntryTxtColor1, independently of the background.
                entryText1.SetBinding(AutoSizeLabel.TextProperty, "InputEntryText1", BindingMode.TwoWay);
                entryView1.Content = entryText1;

                // Col 1: Label 2
                var inputLabel2 = new AutoSizeLabel
                {
                    AutoSizeGroup = "InputText",
                    Style = DisplayText,
                };
                // Same as the first input, in row 5, using the properties ending in 2.
                inputLabel2.SetBinding(VisualElement.IsVisibleProperty, "EntryIsVisible2");
                inputLabel2.SetBinding(AutoSizeLabel.TextProperty, "InputLabel2");
                inputGrid.Children.Add(inputLabel2, 0, 5);

                // Col 2: Entry 2 with border
                var entryView2 = new ContentView
                {
                    Padding = new Thickness(5, 0, 5, 0),
                };
                entryView2.SetBinding(VisualElement.IsVisibleProperty, "EntryIsVisible2");
                // The background binding of the second field is separate from the first, so the
                // two fields can be highlighted independently.
                entryView2.SetBinding(VisualElement.BackgroundColorProperty, "EntryBgColor2");
                inputGrid.Children.Add(entryView2, 1, 5);
                var entryText2 = new AutoSizeLabel
                {
                    AutoSizeGroup = "InputText",
                    Style = DisplayText,
                };
                entryText2.SetBinding(AutoSizeLabel.TextColorProperty, "EntryTxtColor2");
                // TwoWay, like the first entry, pairing this label with InputEntryText2.
                entryText2.SetBinding(AutoSizeLabel.TextProperty, "InputEntryText2", BindingMode.TwoWay);
                entryView2.Content = entryText2;

                // Zeile 7
                inputGrid.Children.Add(
                    new AutoSizeLabel
                    {
                        AutoSizeGroup = "InputText",
                        Style = DisplayText,
                        Text = "✓ OK, ✗ Cancel",
                    }, 1, 7);

                // Auswahlliste
                var listGrid = new Grid
                {
                    Padding = new Thickness(0),
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                };
                // Shown while DisplayShowListView is true. The list view fills the whole grid
                // because it is added without a row or column.
                listGrid.SetBinding(VisualElement.IsVisibleProperty, "DisplayShowListView");
                // Added last into the shared display cell, so the list lies above every other
                // overlay.
                displayGrid.Children.Add(listGrid, 1, 1);

                var listView = new ListView
                {
                    SeparatorVisibility = SeparatorVisibility.None
                };
                // The rows come from ListViewItems. No item template, selection binding or tap
                // handler is set here, and separators are turned off.
                listView.SetBinding(ListView.ItemsSourceProperty, "ListViewItems");
                listGrid.Children.Add(listView);

                // Pfeiltasten rechts
                var arrowAspectView = new AspectRatioView
                {
                    AspectRatio = new Size(1, 1),
                };
                // The arrow pad goes in column 3 of the control row, directly above the keypad
                // column. Its AspectRatio is 1 by 1.
                controlGrid.Children.Add(arrowAspectView, 3, 0);
                // arrowContainer is a one-cell grid, so circleGrid and arrowGrid, added without
                // positions, lie on top of each other. arrowGrid is added second and is drawn over
                // the ring.
                var arrowContainer = new Grid();
                arrowAspectView.Content = arrowContainer;

                var circleGrid = new Grid
                {
                    RowDefinitions = {
                        new RowDefinition { Height = new GridLength(0.5, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(3, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(0.5, GridUnitType.Star) },
                    },
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) },
                    },
                };
                // The ring sits in the middle cell of 0.5 : 3 : 0.5 in both directions. That is
                // three quarters of the width and height, with a 12.5 % margin on each side.
                arrowContainer.Children.Add(circleGrid);
                // A transparent button with a 3-unit black border is used only to draw the ring.
                circleGrid.Children.Add(
                    new Button {
                        BackgroundColor = Color.Transparent,
                        CornerRadius = 1000,    // Make a circle
                        WidthRequest = 2000,    // Avoid problems with rounding
                        BorderWidth = 3,
                        BorderColor = Color.Black,
                        InputTransparent = true // Forward touch events to underlying view
                    }, 1, 1);

                // Innen: NF3 Button 3x3 Pfeile, Stern
                var arrowGrid = new Grid
                {
                    BackgroundColor = Color.Transparent,
                    Padding = new Thickness(0),
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    RowDefinitions = {
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    },
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    },
                };
                // Three equal rows and columns. The four corner cells stay empty, which leaves a
                // cross of keys.
                arrowContainer.Children.Add(arrowGrid);

                // One arrow image serves all four directions: unrotated it points up, and
                // rotations of 90, 180 and 270 degrees give right, down and left. Each key runs
                // its own view-model command with no parameter.
                var upButton = new NF3Button
                {
                    Image = "pfeil.png"
                };
                upButton.SetBinding(NF3Button.CommandProperty, "UpCommand");
                // Positions are (column, row): up at (1,0), left (0,1), centre (1,1), right (2,1)
                // and down (1,2).
                arrowGrid.Children.Add(upButton, 1, 0);
                var downButton = new NF3Button
                {
                    Image = "pfeil.png",
                    Rotation = 180
                };
                downButton.SetBinding(NF3Button.CommandProperty, "DownCommand");
                arrowGrid.Children.Add(downButton, 1, 2);
                var leftButton = new NF3Button
                {
                    Image = "pfeil.png",
                    Rotation = 270
                };
                leftButton.SetBinding(NF3Button.CommandProperty, "LeftCommand");
                arrowGrid.Children.Add(leftButton, 0, 1);
                var rightButton = new NF3Button
                {
                    Image = "pfeil.png",
                    Rotation = 90
                };
                rightButton.SetBinding(NF3Button.CommandProperty, "RightCommand");
                arrowGrid.Children.Add(rightButton, 2, 1);
                // The centre key shows the star image and runs SelectCommand.
                var selectButton = new NF3Button
                {
                    Image = "stern.png"
                };
                selectButton.SetBinding(NF3Button.CommandProperty, "SelectCommand");
                arrowGrid.Children.Add(selectButton, 1, 1);
            }
            //
            // Zeile 2: Direktschalttasten und Eingabetasten
            //
            {
                // Container für: Direktschalttasten, Eingabetasten
                var keyGrid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    BackgroundColor = SilverBackground,
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, 	// grauer Rand links
                        new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) },		// Spalte mit Tastern
                        new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) }, 	// Lücke
                        new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },		// Spalte mit Tastenfeld
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, 	// grauer Rand rechts
                    },
                };
                // Root row 2, the tallest band at 4.6 stars, holds the switch buttons in column 1
                // and the keypad in column 3.
                rootGrid.Children.Add(keyGrid, 0, 2);

                // Two rows of buttons sit in rows 1 and 3, 10 stars each, with a 1-star gap, a
                // 2-star top margin and a 0.5-star bottom margin. Columns 1, 3, 5, 7 and 9 each
                // take 7.4 of 41 stars, about 18 %. The 1-star columns between them are gaps, and
                // the outermost 0-star columns take no width.
                var switchGrid = new Grid {		// Direktschalttasten
                    Padding = new Thickness(0),
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    BackgroundColor = Color.Transparent,
                    RowDefinitions = {
                        new RowDefinition { Height = new GridLength(2, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(10, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(10, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(0.5, GridUnitType.Star) },
                    },
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = new GridLength(0, GridUnitType.Star) },	// Spalte links
                        new ColumnDefinition { Width = new GridLength(7.4, GridUnitType.Star) },	// Breite des Bedienfeldes
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, 	// dazwischen
                        new ColumnDefinition { Width = new GridLength(7.4, GridUnitType.Star) },	// Breite des Bedienfeldes
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, 	// dazwischen
                        new ColumnDefinition { Width = new GridLength(7.4, GridUnitType.Star) },	// Breite des Bedienfeldes
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },	// dazwischen
                        new ColumnDefinition { Width = new GridLength(7.4, GridUnitType.Star) },	// Breite des Bedienfeldes
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },	// dazwischen
                        new ColumnDefinition { Width = new GridLength(7.4, GridUnitType.Star) },	// Breite des Bedienfeldes
                        new ColumnDefinition { Width = new GridLength(0, GridUnitType.Star) },	// Spalte rechts
                    },
                };
                // The switch grid fills column 1 of the key grid, under the display column.
                keyGrid.Children.Add(switchGrid, 1, 0);

                // Each direct-switch button runs the single DirektSchaltCommand and selects its
                // action with a DisplayController.DirektSchaltKommando value as CommandParameter.
                // "\n" splits a caption over two lines, and AutomationId gives UI tests a fixed
                // name to find the button.
                var summerAusButton = new NF3BedienKnopf2 { AutomationId = "BtnSummerAus",
                                                            Text = "Summer\nAUS",
                                                            CommandParameter = DisplayController.DirektSchaltKommando.SummerAus };
                summerAusButton.SetBinding(NF3BedienKnopf2.CommandProperty, "DirektSchaltCommand");
                // Top row: SummerAus in column 1, AkustikAb in column 7 and BmzRuecksetzen in
                // column 9.
                switchGrid.Children.Add(summerAusButton, 1, 1);
                // These buttons, and the one in column 9 of the lower row, have no text, command
                // or id. They fill the five-by-two arrangement where no action exists.
                switchGrid.Children.Add(new NF3BedienKnopf2(), 3, 1);
                switchGrid.Children.Add(new NF3BedienKnopf2(), 5, 1);
                var akustikAbButton = new NF3BedienKnopf2 { AutomationId = "BtnAkustikAb",
                                                            Text = "Akustik\nAB/AN",
                                                            CommandParameter = DisplayController.DirektSchaltKommando.AkustikAb };
                akustikAbButton.SetBinding(NF3BedienKnopf2.CommandProperty, "DirektSchaltCommand");
                switchGrid.Children.Add(akustikAbButton, 7, 1);
                var bmzResetButton = new NF3BedienKnopf2 { AutomationId = "BtnBmzReset",
                                                           Text = "Rücksetzen",
                                                           CommandParameter = DisplayController.DirektSchaltKommando.BmzRuecksetzen };
                // Same command as the other direct-switch buttons, told apart only by the
                // BmzRuecksetzen parameter.
                bmzResetButton.SetBinding(NF3BedienKnopf2.CommandProperty, "DirektSchaltCommand");
                switchGrid.Children.Add(bmzResetButton, 9, 1);
                var wartungButton = new NF3BedienKnopf2 { AutomationId = "BtnBmzWartung",
                                                          Text = "Wartung",
                                                          CommandParameter = DisplayController.DirektSchaltKommando.Wartung };
                wartungButton.SetBinding(NF3BedienKnopf2.CommandProperty, "DirektSchaltCommand");
                // Lower row: Wartung in column 1, UeAb in column 3, BfstAb in column 5 and the
                // further-messages button in column 7.
                switchGrid.Children.Add(wartungButton, 1, 3);
                var ueAbButton = new NF3BedienKnopf2 { AutomationId = "BtnUeAb",
                                                       Text = "ÜE\nAB/AN",
                                                       CommandParameter = DisplayController.DirektSchaltKommando.UeAb };
                ueAbButton.SetBinding(NF3BedienKnopf2.CommandProperty, "DirektSchaltCommand");
                switchGrid.Children.Add(ueAbButton, 3, 3);
                var bfstAbButton = new NF3BedienKnopf2 { AutomationId = "BtnBfstAb",
                                                         Text = "BFST\nAB/AN",
                                                         CommandParameter = DisplayController.DirektSchaltKommando.BfstAb };
                bfstAbButton.SetBinding(NF3BedienKnopf2.CommandProperty, "DirektSchaltCommand");
                switchGrid.Children.Add(bfstAbButton, 5, 3);
                var meldungenButton = new NF3BedienKnopf2 { AutomationId = "BtnMenuMeldungen",
                                                            Text = "Weitere\nMeldungen" };
                // This button has no CommandParameter and calls NextLevelCommand instead of the
                // direct-switch command.
                meldungenButton.SetBinding(NF3BedienKnopf2.CommandProperty, "NextLevelCommand");
                switchGrid.Children.Add(meldungenButton, 7, 3);
                switchGrid.Children.Add(new NF3BedienKnopf2(), 9, 3);

                // Tastenfeld
                var keypadAspectView = new AspectRatioView
                {
                    AspectRatio = new Size(3, 4),
                };
                // The keypad goes in column 3 with an AspectRatio of 3 by 4, matching its three
                // columns and four rows.
                keyGrid.Children.Add(keypadAspectView, 3, 0);
                // From top to bottom the rows hold 7 8 9, 4 5 6, 1 2 3, and then OK, 0 and Cancel.
                var keypadGrid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    RowDefinitions = {
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    },
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    },
                };
                keypadAspectView.Content = keypadGrid;

                // Zeile 0
                var key7 = new NF3Button { Text = "7", CommandParameter = "7" };
                // Every digit key runs the shared DigitCommand with its digit as a string
                // parameter, so this key delivers "7". A key's text and parameter must be changed
                // together.
                key7.SetBinding(NF3Button.CommandProperty, "DigitCommand");
                keypadGrid.Children.Add(key7, 0, 0);
                var key8 = new NF3Button { Text = "8", CommandParameter = "8" };
                key8.SetBinding(NF3Button.CommandProperty, "DigitCommand");
                keypadGrid.Children.Add(key8, 1, 0);
                var key9 = new NF3Button { Text = "9", CommandParameter = "9" };
                key9.SetBinding(NF3Button.CommandProperty, "DigitCommand");
                keypadGrid.Children.Add(key9, 2, 0);
                // Zeile 1
                var key4 = new NF3Button { Text = "4", CommandParameter = "4" };
                key4.SetBinding(NF3Button.CommandProperty, "DigitCommand");
                keypadGrid.Children.Add(key4, 0, 1);
                var key5 = new NF3Button { Text = "5", CommandParameter = "5" };
                key5.SetBinding(NF3Button.CommandProperty, "DigitCommand");
                keypadGrid.Children.Add(key5, 1, 1);
                var key6 = new NF3Button { Text = "6", CommandParameter = "6" };
                key6.SetBinding(NF3Button.CommandProperty, "DigitCommand");
                keypadGrid.Children.Add(key6, 2, 1);
                // Zeile 2
                var key1 = new NF3Button { Text = "1", CommandParameter = "1" };
                key1.SetBinding(NF3Button.CommandProperty, "DigitCommand");
                keypadGrid.Children.Add(key1, 0, 2);
                var key2 = new NF3Button { Text = "2", CommandParameter = "2" };
                key2.SetBinding(NF3Button.CommandProperty, "DigitCommand");
                keypadGrid.Children.Add(key2, 1, 2);
                var key3 = new NF3Button { Text = "3", CommandParameter = "3" };
                key3.SetBinding(NF3Button.CommandProperty, "DigitCommand");
                keypadGrid.Children.Add(key3, 2, 2);
                // Zeile 3
                var okKey = new NF3Button { Image = "haken.png", ImagePadding = "28%" };
                // OK and Cancel show images instead of text, with 28 % image padding, and run
                // their own commands without a parameter.
                okKey.SetBinding(NF3Button.CommandProperty, "OkCommand");
                keypadGrid.Children.Add(okKey, 0, 3);
                // Zero sits between OK and Cancel in the bottom row, column 1.
                var key0 = new NF3Button { Text = "0", CommandParameter = "0" };
                key0.SetBinding(NF3Button.CommandProperty, "DigitCommand");
                keypadGrid.Children.Add(key0, 1, 3);
                var cancelKey = new NF3Button { Image = "kreuz.png", ImagePadding = "28%" };
                cancelKey.SetBinding(NF3Button.CommandProperty, "CancelCommand");
                keypadGrid.Children.Add(cancelKey, 2, 3);
            }
            //
            // Zeile 3: Alarm- und Sammelanzeigen
            //
            {
                // Root row 3 again uses 1 : 7 : 0.5 : 2 : 1. Only column 1 receives content, so
                // the area under the keypad stays plain gray.
                var indicatorGrid = new Grid
                {
                    Padding = new Thickness(0),
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    BackgroundColor = GrayBackground,
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },		// grauer Rand links
                        new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) },		// Sammelanzeigen
                        new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },		// grauer Rand rechts
                    },
                };
                rootGrid.Children.Add(indicatorGrid, 0, 3);

                // Splits the lamp area 1 : 0.3 : 1 into left lamps, a gap and right lamps.
                var collectiveGrid = new Grid {					// Alarm- und Sammelanzeigen
                    Padding = new Thickness(0),
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    },
                };
                indicatorGrid.Children.Add(collectiveGrid, 1, 0);

                // links Feuer / Störung
                var alarmGrid = new Grid {
                    Padding = new Thickness(0),
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    RowDefinitions = {
                        new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) },	// Abstand oben
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },	// Feuer
                        new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) },	// Abstand
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },	// Störung
                        new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) },	// Abstand unten
                    },
                };
                // Left column: FEUER and STÖRUNG bars in rows 1 and 3, between 0.2-star margins.
                // Each bar gets 1 of 2.6 stars, about 38 % of the height.
                collectiveGrid.Children.Add(alarmGrid, 0, 0);

                var feuerView = new ContentView {
                    Padding = new Thickness(5, 0, 5, 0),
                };
                // The lamp colour is the background of the padded wrapper, bound to
                // SammelFeuerColor. The label itself keeps its black bold BigLabel text.
                feuerView.SetBinding(VisualElement.BackgroundColorProperty, "SammelFeuerColor");
                alarmGrid.Children.Add(feuerView, 0, 1);
                feuerView.Content = new AutoSizeLabel { Text = "FEUER", Style = BigLabel,
                                                        VerticalOptions = LayoutOptions.Fill,
                                                        VerticalTextAlignment = TextAlignment.Center };

                var stoerungView = new ContentView {
                    Padding = new Thickness(5, 0, 5, 0),
                };
                // Same pattern for the fault lamp, coloured by SammelStoerungColor.
                stoerungView.SetBinding(VisualElement.BackgroundColorProperty, "SammelStoerungColor");
                alarmGrid.Children.Add(stoerungView, 0, 3);
                stoerungView.Content = new AutoSizeLabel { Text = "STÖRUNG",
                                                           Style = BigLabel,
                                                           VerticalOptions = LayoutOptions.Fill,
                                                           VerticalTextAlignment = TextAlignment.Center };

                // rechts Abschaltung / Gruppentest / Betrieb
                var stateGrid = new Grid {
                    Padding = new Thickness(0),
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    RowDefinitions = {
                        new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) }
                    },
                };
                // Right column: three bars in rows 1, 3 and 5 out of 3.8 stars, each about 26 % of
                // the height.
                collectiveGrid.Children.Add(stateGrid, 2, 0);

                var abschaltungView = new ContentView {
                    Padding = new Thickness(5, 0, 5, 0),
                };
                // The shutdown lamp takes its colour from SammelAbschaltungColor on the wrapper,
                // like the lamps on the left.
                abschaltungView.SetBinding(VisualElement.BackgroundColorProperty, "SammelAbschaltungColor");
                stateGrid.Children.Add(abschaltungView, 0, 1);
                // Unlike FEUER and STÖRUNG, these three labels set Font to DisplayFont and black
                // text directly instead of using a Style. They are centred vertically rather than
                // filling the bar.
                abschaltungView.Content = new AutoSizeLabel {
                    Text = "Abschaltung", Font = DisplayFont,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.Black
                };

                var testView = new ContentView {
                    Padding = new Thickness(5, 0, 5, 0),
                };
                // The group-test lamp is coloured by SammelTestColor.
                testView.SetBinding(VisualElement.BackgroundColorProperty, "SammelTestColor");
                stateGrid.Children.Add(testView, 0, 3);
                testView.Content = new AutoSizeLabel {
                    Text = "Gruppentest", Font = DisplayFont,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.Black
                };

                var betriebView = new ContentView {
                    Padding = new Thickness(5, 0, 5, 0),
                };
                // The operation lamp is coloured by BetriebColor, in the bottom bar at row 5.
                betriebView.SetBinding(VisualElement.BackgroundColorProperty, "BetriebColor");
                stateGrid.Children.Add(betriebView, 0, 5);
                betriebView.Content = new AutoSizeLabel {
                    Text = "Betrieb", Font = DisplayFont,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.Black
                };
            }
            //
            // Zeile 4: Untere Leerzeile
            //
            {
                // Root row 4 is a silver wrapper around a silver BoxView. It fills the bottom
                // strip and has no controls or bindings.
                rootGrid.Children.Add(
                    new ContentView {
                        Padding = new Thickness(0),
                        BackgroundColor = SilverBackground,	// grauer Rahmen
                        Content = new BoxView {
                            BackgroundColor = Color.Silver,
                        }
                    }
                , 0, 4);
            }
        }
    }
}
