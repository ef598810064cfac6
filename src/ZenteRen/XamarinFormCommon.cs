/*
 * Builds a Xamarin.Forms settings-style two-column Grid, one row at a time. Static properties give
 * fresh toolbar icons and platform-sized fonts. The add* methods put a caption Label in column 0
 * of the given row and create the matching control. The control goes back to the caller through a
 * ref parameter or the return value, so the page can wire events and read values later. Most
 * controls are not added to the grid directly; they are handed to Help.CreateHelper with the grid,
 * a style/help id and position numbers.
 */
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamarinTest;
using Plugin.Settings;

namespace ZenteRen
{
    class XamarinFormCommon
    {
        /// <summary>
        /// Each read builds a new ImageClassUsed, so every toolbar or row that uses the icon gets
        /// its own view instance instead of sharing one element between parents.
        /// </summary>
        public static ImageClassUsed DiskImg
        {
            get
            {
                return new ImageClassUsed()
                {
                    Source = App.GetResourceIMG("diskette.png")
                };
            }
        }

        public static ImageClassUsed TrashCanImg
        {
            get
            {
                return new ImageClassUsed()
                {
                    Source = App.GetResourceIMG("trash_can.png")
                };
            }
        }

        public static ImageClassUsed XImg
        {
            get
            {
                return new ImageClassUsed()
                {
                    Source = App.GetResourceIMG("close.png")
                };
            }
        }

        public static ImageClassUsed HelpImg
        {
            get
            {
                return new ImageClassUsed()
                {
                    Source = App.GetResourceIMG("help.png")
                };
            }
        }

        public static ImageClassUsed DocsImg
        {
            get
            {
                return new ImageClassUsed()
                {
                    Source = App.GetResourceIMG("papers.png")
                };
            }
        }

        /// <summary>
        /// Picks a font by platform and idiom from the named sizes. For example, if Medium resolved
        /// to 16 on an iPhone, the result would be Helvetica at 16 × 0.33 = 5.28.
        /// </summary>
        public static Font SmallFont
        {
            get
            {
                // The throwaway Label exists only as the element type Device.GetNamedSize needs to
                // resolve sizes; it is never shown.
                var l = new Label();
                // Despite its name, sizeSmall holds the Large named size; the Android and default
                // branches scale from it.
                var sizeSmall = Device.GetNamedSize(NamedSize.Large, l);
                var sizeMedium = Device.GetNamedSize(NamedSize.Medium, l);
                Font fnt;
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        if (Device.Idiom == TargetIdiom.Phone)
                            fnt = Font.OfSize("Helvetica", sizeMedium * 0.33);
                        else
                            fnt = Font.OfSize("Helvetica", sizeMedium * 0.75);
                        break;
                    case Device.Android:
                        if (Device.Idiom == TargetIdiom.Phone)
                            fnt = Font.OfSize("Droid Sans Mono", sizeSmall * 0.33);
                        else
                            fnt = Font.OfSize("Droid Sans Mono", sizeSmall * 0.75);
                        break;
                    // Platforms other than iOS and Android get the unscaled Large size.
                    default:
                        fnt = Font.OfSize("Droid Sans Mono", sizeSmall);
                        break;
                }

                return fnt;
            }
        }

        /// <summary>
        /// Same layout as SmallFont with larger factors: phones get half the base size and other
        /// idioms get the full base size. iOS scales from Medium and Android from Large.
        /// </summary>
        public static Font NormalFont
        {
            get
            {
                var l = new Label();
                var sizeSmall = Device.GetNamedSize(NamedSize.Large, l);
                var sizeMedium = Device.GetNamedSize(NamedSize.Medium, l);
                Font fnt;
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        if (Device.Idiom == TargetIdiom.Phone)
                            fnt = Font.OfSize("Droid Sans Mono", sizeMedium * 0.5);
                        else
                            fnt = Font.OfSize("Droid Sans Mono", sizeMedium);
                        break;
                    case Device.Android:
                        if (Device.Idiom == TargetIdiom.Phone)
                            fnt = Font.OfSize("Droid Sans Mono", sizeSmall * 0.5);
                        else
                            fnt = Font.OfSize("Droid Sans Mono", sizeSmall);
                        break;
                    default:
                        fnt = Font.OfSize("Droid Sans Mono", sizeSmall);
                        break;
                }

                return fnt;
            }
        }

        /// <summary>
        /// iOS uses the Large size for every idiom. Android phones get 0.75 of it and other Android
        /// idioms get 1.5 of it, the same factor as the default branch. For a Large size of 20,
        /// that gives 15 and 30.
        /// </summary>
        public static Font LargeFont
        {
            get
            {
                var l = new Label();
                var sizeSmall = Device.GetNamedSize(NamedSize.Large, l);
                var sizeMedium = Device.GetNamedSize(NamedSize.Medium, l);
                Font fnt;

                switch (Device.RuntimePlatform)
                {
                case Device.iOS:
                    fnt = Font.OfSize("Helvetica", sizeSmall);
                    break;
                case Device.Android:
                    if (Device.Idiom == TargetIdiom.Phone)
                        fnt = Font.OfSize("Droid Sans Mono", sizeSmall * 0.75);
                    else
                        fnt = Font.OfSize("Droid Sans Mono", sizeSmall * 1.5);
                    break;
                default:
                    fnt = Font.OfSize("Droid Sans Mono", sizeSmall * 1.5);
                    break;
                }

                return fnt;
            }
        }

        /// <summary>
        /// Adds a caption Label at column 0 of _row and creates a Switch whose StyleId is
        /// _switchsysleid. The switch is passed to Help.CreateHelper together with the grid, that
        /// id and column 1 of the same row. Callers read its state later through the ref.
        /// </summary>
        public static void addSwitch(Grid _grid, string _text, Font _font, Color _textcolor, ref Switch _switch, string _switchsysleid, int _row)
        {
            _grid.Children.Add(new Label()
            {
                Text = _text,
                FontFamily = _font.FontFamily,
                FontSize = _font.FontSize,
                TextColor = _textcolor,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            }, 0, _row);

            _switch = new Switch()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                StyleId = _switchsysleid
            };

            Help.CreateHelper(_grid, _switch, _switchsysleid, 1, _row, 1, 1);
        }

        /// <summary>
        /// Creates a read-only value row: the caption in column 0 and an empty Label with the same
        /// font and color, returned through _label, so the caller can fill in the text later.
        /// _helpid defaults to an empty string and is passed unchanged to Help.CreateHelper.
        /// </summary>
        public static void addLine(Grid _grid, string _text, Font _font, Color _textcolor, ref Label _label, int _row, string _helpid = "")
        {
            _grid.Children.Add(new Label()
            {
                Text = _text,
                FontFamily = _font.FontFamily,
                FontSize = _font.FontSize,
                TextColor = _textcolor
            }, 0, _row);

            _label = new Label()
            {
                Text = "",
                FontFamily = _font.FontFamily,
                FontSize = _font.FontSize,
                TextColor = _textcolor
            };

            Help.CreateHelper(_grid, _label, _helpid, 1, _row, 1, 1);
        }

        /// <summary>
        /// Writes one Label across both columns of _row, for headings or notes that need no value
        /// control.
        /// </summary>
        public static void addSpanLine(Grid _grid, string _text, Font _font, Color _textcolor, int _row)
        {
            var label = new Label()
            {
                Text = _text,
                FontFamily = _font.FontFamily,
                FontSize = _font.FontSize,
                TextColor = _textcolor
            };
            _grid.Children.Add(label, 0, _row);
            // The span must be set after the label is in the grid. Without it, long text would be
            // squeezed into column 0.
            Grid.SetColumnSpan(label, 2);
        }

        /// <summary>
        /// Builds a caption in column 0 and, in column 1, a nested one-row Grid holding an empty
        /// value Label (returned via _label) and a Button (returned via _button). The caller can
        /// then show a current value beside an action.
        /// </summary>
        public static void addButton(Grid _grid, string _text, Font _font, Color _textcolor, ref Label _label, ref Button _button, string _buttontext, int _row, string _styleid = null)
        {
            _grid.Children.Add(new Label()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Text = _text,
                FontFamily = _font.FontFamily,
                FontSize = _font.FontSize,
                TextColor = _textcolor
            }, 0, _row);

            var g = new Grid();

            _label = new Label()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Text = "",
                FontFamily = _font.FontFamily,
                FontSize = _font.FontSize,
                TextColor = _textcolor
            };

            g.Children.Add(_label, 0, 0);

            _button = new Button()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand, 
                VerticalOptions = LayoutOptions.CenterAndExpand, 
                BackgroundColor = IrasColors.ButtonColor, 
                TextColor = IrasColors.ButtonTextColor, 
                Text = _buttontext
            };

            // With a style id, the button goes through Help.CreateHelper, which gets the same
            // column 1, row 0 numbers that the else branch uses with Children.Add. Without one, it
            // is added plainly.
            if(_styleid != null)
            {
                Help.CreateHelper(g, _button, _styleid, 1, 0, 1, 1);
            }
            else
            {
                g.Children.Add(_button, 1, 0);
            }

            // The nested grid is added last, so both inner children are in place before it joins
            // the outer grid.
            _grid.Children.Add(g, 1, _row);
        }

        /// <summary>
        /// Creates a labeled text entry using the IrasColors text-box colors. _ispassword masks the
        /// input. The same _entrystyleid becomes both the Entry's StyleId and the id passed to
        /// Help.CreateHelper.
        /// </summary>
        public static void addEntry(Grid _grid, string _text, Font _font, Color _textcolor, ref Entry _entry, string _entrystyleid, bool _ispassword, int _row)
        {
            var label = new Label()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Text = _text,
                FontFamily = _font.FontFamily,
                FontSize = _font.FontSize,
                TextColor = _textcolor
            };
            _grid.Children.Add(label, 0, _row);
            _entry = new Entry
            {
                TextColor = IrasColors.TextBoxText,
                BackgroundColor = IrasColors.TextBoxBackground,
                IsPassword = _ispassword,
                StyleId = _entrystyleid
            };

            Help.CreateHelper(_grid, _entry, _entrystyleid, 1, _row, 1, 1);
        }

        /// <summary>
        /// This overload differs from the label version by the string _editorstyleid before the
        /// font. It creates a MyEditor with a fixed 350 width request for multi-line text and
        /// returns it via _editor.
        /// </summary>
        public static void addLine(Grid _grid, string _text, string _editorstyleid, Font _font, Color _textcolor, ref MyEditor _editor, int _row)
        {
            _grid.Children.Add(new Label()
            {
                Text = _text,
                FontFamily = _font.FontFamily,
                FontSize = _font.FontSize,
                TextColor = _textcolor
            }, 0, _row);

            _editor = new MyEditor()
            {
                WidthRequest = 350,
                BackgroundColor = IrasColors.TextBoxBackground,
                TextColor = IrasColors.TextBoxText,
                StyleId = _editorstyleid
            };

            Help.CreateHelper(_grid, _editor, _editorstyleid, 1, _row, 1, 1);
        }

        /// <summary>
        /// Unlike the other add* methods, this one has no caption label. It passes the button to
        /// Help.CreateHelper with column 0 and a span value of 2, matching the full-row width used
        /// elsewhere, and returns the button so the caller can attach Clicked.
        /// </summary>
        public static Button addButton(Grid _grid, string _text, string _styleid, Font _font, int _row)
        {
            var button = new Button()
            {
                BackgroundColor = IrasColors.ButtonColor,
                Text = _text,
                Font = _font,
                TextColor = IrasColors.ButtonTextColor,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                StyleId = _styleid
            };

            Help.CreateHelper(_grid, button, _styleid, 0, _row, 2, 1);

            return button;
        }

        /// <summary>
        /// Shorthand for a separator that spans both columns.
        /// </summary>
        public static void createSeperator(Grid _grid, int _row)
        {
            createSeperator(_grid, _row, true);
        }

        /// <summary>
        /// Draws a 2-unit-high colored BoxView in column 0 of _row. When _withspan is false, it
        /// stays one column wide.
        /// </summary>
        public static void createSeperator(Grid _grid, int _row, bool _withspan)
        {
            var seperator = new BoxView()
            {
                Color = IrasColors.Seperator,
                HeightRequest = 2
            };
            _grid.Children.Add(seperator, 0, _row);
            if (_withspan)
            {
                Grid.SetColumnSpan(seperator, 2);
            }
        }
    }
}
