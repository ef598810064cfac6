/*
 * A Grid that frames a page in three rows: a 20-unit gap, a 60-unit header with a wrapping title
 * label and up to five tap icons (help, docs, save, delete, close), and a content row where a
 * StackLayout and a ScrollView share one cell. Taps on the docs, save, delete and close icons
 * raise the matching public events, while the help icon starts the shared Help instance. The Show*
 * properties hide an icon and collapse its header column to zero width, so the column indexes
 * fixed by MenuGridCols_e never shift. ShowMsg pushes a message popup through Rg.Plugins.Popup and
 * remembers it, so HideMsg can pop that popup and no other.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using XamarinTest;

namespace ZenteRen
{
    class XamarinFormsHeaderScrollPage : Grid
    {
        /// <summary>
        /// Indexes into m_menugrid.ColumnDefinitions; the constructor adds the columns in this same
        /// order, so each value names its column, and Space is the star-sized headline column.
        /// </summary>
        private enum MenuGridCols_e
        {
            Space = 0,
            Help = 1,
            Docs = 2,
            Save = 3,
            Delete = 4,
            Cancel = 5
        }

        Label m_headline;

        ScrollView m_scrollview;

        Button m_buttonabort;

        ImageClassUsed m_ImageSave;

        ImageClassUsed m_ImageDelete;

        ImageClassUsed m_ImageAbort;

        ImageClassUsed m_ImageHelp;

        ImageClassUsed m_ImageDocs;

        Grid m_menugrid;

        /// <summary>
        /// Holds the popup most recently pushed by ShowMsg; HideMsg compares the top of the popup
        /// stack against it.
        /// </summary>
        MsgPopup m_msgpopup;

        StackLayout m_stacklayout;

        public event EventHandler EventHandlerSave;

        public event EventHandler EventHandlerDelete;

        public event EventHandler EventHandlerAbort;

        public event EventHandler EventHandlerDocs;

        public string Title
        {
            get { return m_headline.Text; }
            set { m_headline.Text = value; }
        }


        public ScrollView ScrollView
        {
            get { return m_scrollview; }
        }



        public bool ShowSave
        {
            get { return m_ImageSave.IsVisible; }
            set
            {
                m_ImageSave.IsVisible = value;
                // The number converts to an absolute GridLength, so true restores the 60-unit
                // width from the constructor and false gives 0, which collapses the slot without
                // removing the column.
                m_menugrid.ColumnDefinitions[(int)MenuGridCols_e.Save].Width = m_ImageSave.IsVisible ? 60 : 0;
            }
        }

        public bool ShowDelete
        {
            get { return m_ImageDelete.IsVisible; }
            set
            {
                m_ImageDelete.IsVisible = value;
                m_menugrid.ColumnDefinitions[(int)MenuGridCols_e.Delete].Width = m_ImageDelete.IsVisible ? 60 : 0;
            }
        }


        public bool ShowAbort
        {
            get { return m_ImageAbort.IsVisible; }
            set 
            { 
                m_ImageAbort.IsVisible = value;
                // The close icon sits in the Cancel column, so ShowAbort resizes that column.
                m_menugrid.ColumnDefinitions[(int)MenuGridCols_e.Cancel].Width = m_ImageAbort.IsVisible ? 60 : 0;
            }
        }

        public bool ShowDocs
        {
            get { return m_ImageDocs.IsVisible; }
            set
            {
                m_ImageDocs.IsVisible = value;
                m_menugrid.ColumnDefinitions[(int)MenuGridCols_e.Docs].Width = m_ImageDocs.IsVisible ? 60 : 0;
            }
        }

        public async Task ShowMsg(string _msg, string _buttontext, Action _abortaction)
        {
            // The new popup replaces the tracked one before it is pushed, so after two calls
            // HideMsg can only pop the second message.
            m_msgpopup = new MsgPopup(_msg, _buttontext, _abortaction);
            await PopupNavigation.Instance.PushAsync(m_msgpopup);
        }

        public async Task HideMsg()
        {
            // Only the message this page pushed is popped, and only while it is on top; any
            // failure while popping is swallowed, so calling this when nothing is shown does
            // nothing.
            if (PopupNavigation.Instance.PopupStack.Count > 0 && PopupNavigation.Instance.PopupStack.Last() == m_msgpopup)
            {
                try
                {
                    await PopupNavigation.Instance.PopAsync();
                } catch { };
            }
        }


        public StackLayout StackLayout
        {
            get { return m_stacklayout; } 
        }

        
        private bool m_useScrollView = false;
        public bool UseScrollView
        {
            get { return m_useScrollView; }
            // True hides the StackLayout so that only the ScrollView shows in the shared content
            // cell; false makes the StackLayout visible but leaves the ScrollView's visibility as
            // it is.
            set { 
                m_useScrollView = value;
                m_stacklayout.IsVisible = !value; 
            }
        }

        /// <summary>
        /// The help icon is placed only when its id is non-empty, while the docs, save, delete and
        /// close icons are always placed, each with its own id.
        /// </summary>
        public XamarinFormsHeaderScrollPage(string _helpiconid = "", string _adddocsid = "", string _saveiconid = "", string _deleteiconid = "", string _closeiconid = "")
        {
            this.ColumnSpacing = 3;
            this.RowSpacing = 0;
            this.Padding = new Thickness(10, 0, 10, 10);
            this.BackgroundColor = IrasColors.AppBackground;

            // Row 0 is a fixed 20-unit gap, row 1 is the 60-unit header, and row 2 takes all
            // remaining height for content.
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Absolute) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });


            m_stacklayout = new StackLayout();
            m_scrollview = new ScrollView { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.StartAndExpand };

            if (Device.Idiom == TargetIdiom.Phone)
            {
                // On phones the abort button gets the small font and a zero margin; on other
                // idioms it uses the default size. Either way it starts hidden.
                m_buttonabort = new MyButton() { Text = Txt.Get(Text.DialogButtonAbbrechen),  IsVisible = false, BackgroundColor = IrasColors.ButtonColor,  FontSize=XamarinFormCommon.SmallFont.FontSize, Margin = new Thickness(0) };
            }
            else
            {
                m_buttonabort = new MyButton() { Text = Txt.Get(Text.DialogButtonAbbrechen), IsVisible = false, BackgroundColor = IrasColors.ButtonColor };
            }
            // A click on the button and a tap on the close icon both go through OnAbort, so
            // subscribers see a single abort event.
            m_buttonabort.Clicked += M_buttonabort_Clicked;

            // Gives the scroll view a 1 by 1 unit initial content.
            m_scrollview.Content = new BoxView() {HeightRequest=1, WidthRequest=1};

            // Both containers go to column 0, row 2 and overlap there; UseScrollView decides
            // whether the StackLayout is shown.
            this.Children.Add(m_stacklayout, 0, 2);
            this.Children.Add(m_scrollview, 0, 2);


            m_menugrid = new Grid() { ColumnSpacing = 0, RowSpacing = 0 };
            // The headline takes whatever width is left after the five 60-unit icon columns, which
            // the Show* setters can shrink to 0.
            m_menugrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });  // Headline
            m_menugrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) });    // Help
            m_menugrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) });    // Docs
            m_menugrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) });    // Save
            m_menugrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) });    // Delete
            m_menugrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) });    // Close

            var spezTextcolor = IrasColors.GliederungselementTextcolor;

            m_headline = new Label()
            {
                FontFamily = XamarinFormCommon.LargeFont.FontFamily,
                FontSize = XamarinFormCommon.LargeFont.FontSize,
                TextColor = spezTextcolor
            };
            m_headline.StyleId = "nameandapi";      // This is required for uitest identification
            m_headline.HorizontalOptions = LayoutOptions.Start;
            m_headline.VerticalOptions = LayoutOptions.Center;
            m_headline.LineBreakMode = LineBreakMode.WordWrap;
            // With a Start alignment and word wrap, a long title breaks inside the star column
            // instead of pushing the icons aside.
            m_menugrid.Children.Add(m_headline, 0, 0);


            m_ImageSave = XamarinFormCommon.DiskImg;
            m_ImageDelete = XamarinFormCommon.TrashCanImg;
            m_ImageAbort = XamarinFormCommon.XImg;
            m_ImageHelp = XamarinFormCommon.HelpImg;
            m_ImageDocs = XamarinFormCommon.DocsImg;

            // Each icon reacts to a single tap by calling its On* method, which raises the
            // matching event, or in the case of help starts the help.
            m_ImageSave.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => OnSave()), NumberOfTapsRequired = 1 });
            m_ImageDelete.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => OnDelete()), NumberOfTapsRequired = 1 });
            m_ImageAbort.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => OnAbort()), NumberOfTapsRequired = 1 });
            m_ImageHelp.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => OnHelp()), NumberOfTapsRequired = 1});
            m_ImageDocs.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => OnDocs()), NumberOfTapsRequired = 1 });

            // A null or empty help id skips the help icon, so column 1 stays empty but keeps its
            // 60-unit width.
            if (_helpiconid != null && _helpiconid != "")
            {
                Help.CreateHelper(m_menugrid, m_ImageHelp, _helpiconid, (int)MenuGridCols_e.Help, 0, 1, 1);
            }
            Help.CreateHelper(m_menugrid, m_ImageDocs, _adddocsid,(int)MenuGridCols_e.Docs, 0, 1, 1);
            Help.CreateHelper(m_menugrid, m_ImageSave, _saveiconid, (int)MenuGridCols_e.Save, 0, 1, 1);
            Help.CreateHelper(m_menugrid, m_ImageDelete, _deleteiconid, (int)MenuGridCols_e.Delete, 0, 1, 1);
            Help.CreateHelper(m_menugrid, m_ImageAbort, _closeiconid, (int)MenuGridCols_e.Cancel, 0, 1, 1);
            // The finished header grid goes into column 0, row 1 of this grid.
            this.Children.Add(m_menugrid, 0, 1);
            

            // These setters touch m_stacklayout and m_menugrid, so they must run after both exist.
            // Docs starts hidden with its column at 0; the other columns stay at 60.
            UseScrollView = true;
            ShowDocs = false;
        }

        /// <summary>
        /// Sizes a label's font to fit its current bounds when its visibility, text, width or
        /// height changes. It only recalculates while the label is visible and has text and a
        /// positive size.
        /// </summary>
        void M_msglabel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsVisible" || e.PropertyName == "Text" || e.PropertyName == "Width" || e.PropertyName == "Height")
            {
                var label = sender as Label;
                if (label.IsVisible)
                {
                    Thickness padding = new Thickness(0);

                    var text = label.Text;
                    double newfontsize = Double.NaN;

                    if (text != null && text.Length > 0 && label != null && label.Width > 0 && label.Height > 0)
                    {
                        // This is the line-height factor: 1.3 on UWP and 1.2 on any other
                        // platform.
                        double zeilenabstand = 1.2;          // Zeilenabstand
                        switch (Device.RuntimePlatform)
                        {
                            case Device.iOS:
                            case Device.Android:
                                zeilenabstand = 1.2;           // Zeilenabstand
                                break;
                            case Device.UWP:
                                zeilenabstand = 1.3;           // Zeilenabstand
                                break;
                        }

                        // Splitting on both '\n' and '\r' with empty entries removed treats "\r\n"
                        // as one break and drops blank lines from the line count.
                        var split = text.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                        int charsPerLine = split.Max(s => s.Length);
                        var longestLine = split.Where(s => s.Length == charsPerLine).FirstOrDefault();
                        int uppercase = longestLine.Count(c => char.IsUpper(c) || char.IsDigit(c));
                        int lowercase = longestLine.Count(c => char.IsLower(c));
                        int punctuation = longestLine.Count(c => char.IsPunctuation(c));
                        // Weighted average glyph width per counted character; spaces and symbols
                        // do not count. For example, "Ab1." has 2 upper/digit, 1 lower and 1
                        // punctuation, giving (1.6+0.4+0.2)/4 = 0.55.
                        double average_width_factor = (uppercase * 0.8 + lowercase * 0.4 + punctuation * 0.2) / (uppercase + lowercase + punctuation);
                        double i_nol = 0;
                        // Because i_nol is 0, nol is always the number of non-empty lines.
                        int nol = (int)((i_nol > 0) ? i_nol : split.Length);
                        // The padding is zero, so the label's full width and height are used.
                        double height = label.Height - padding.VerticalThickness;
                        double width = label.Width - padding.HorizontalThickness;
                        // For a 100x40 label holding two lines (the longer has 10 characters,
                        // factor 0.55) on Android: height gives 40/(2*1.2)-0.5 ≈ 16.17, width
                        // gives 100/5.5-2.2 ≈ 15.98, and the smaller value minus 1 sets the font
                        // size to about 14.98.
                        double fontSizeH = height / (nol * zeilenabstand) - 0.5;
                        double fontSizeW = width / (charsPerLine * average_width_factor) - 2.2;
                        newfontsize = Math.Min(fontSizeH, fontSizeW);
                        newfontsize = newfontsize - 1;

                        label.FontSize = newfontsize;
                    }
                }
            }
        }

        void M_buttonabort_Clicked(object sender, EventArgs e)
        {
            OnAbort();
        }

        void OnSave()
        {
            // Each On* method raises its event only if something is subscribed; otherwise the tap
            // does nothing.
            EventHandlerSave?.Invoke(this, EventArgs.Empty);
        }

        void OnDelete()
        {
            EventHandlerDelete?.Invoke(this, EventArgs.Empty);
        }

        void OnAbort()
        {
            EventHandlerAbort?.Invoke(this, EventArgs.Empty);
        }

        void OnHelp()
        {
            // Help raises no event and is handled inside this class through the shared Help
            // instance.
            Help.Instance.StartHelp();
        }

        void OnDocs()
        {
            EventHandlerDocs?.Invoke(this, EventArgs.Empty);
        }
    }
}
