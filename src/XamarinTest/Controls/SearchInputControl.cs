/*
 * Builds a search dialog as a single-cell grid: a header page with a title and an abort action
 * wraps a scrolling stack that holds a label, a text entry and Search/Cancel buttons. Every way
 * out (Search, Cancel and the header's abort) ends in OnClose, which raises Close. Only Search
 * sets OKPressed to true and copies the entry text into Result first. A Close handler can
 * therefore read those two properties to tell a search from a cancel.
 */
using System;
using ZenteRen;
using Xamarin.Forms;

namespace XamarinTest.Controls
{
    /// <summary>
    /// Mittels OKPressed und Result muss das Eingabeergebnis ausgewertet werden.
    /// </summary>
    internal class SearchInputControl : Grid
    {
        /// <summary>
        /// Header page that fills the grid's only cell; it supplies the title bar, the abort action
        /// and the scroll view that the form is placed in.
        /// </summary>
        private XamarinFormsHeaderScrollPage m_headerpage = null;

        private const int SEPERATORSIZE = 1;

        public event EventHandler Close;

        /// <summary>
        /// Set to true only by the Search button, before Close is raised; Cancel and the header
        /// abort leave it as it is.
        /// </summary>
        public bool OKPressed { get; set; } = false;

        /// <summary>
        /// Null until Search is pressed; then it holds the entry text of that moment, e.g. an entry
        /// started with "pump" and edited to "pumps" gives "pumps".
        /// </summary>
        public string Result { get; set; }

        /// <summary>
        /// _text pre-fills the entry; the default empty string starts with an empty field.
        /// </summary>
        public SearchInputControl(string _text = "")
        {
            // One star column and one star row give the header page the whole grid.
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            VerticalOptions = LayoutOptions.FillAndExpand;

            m_headerpage = new XamarinFormsHeaderScrollPage("", "", "", "", "SearchControlButtonCancel");
            m_headerpage.BackgroundColor = ZenteRen.IrasColors.GliederungselementBackground;

            Children.Add(m_headerpage);
            m_headerpage.ShowDelete = false;
            m_headerpage.ShowSave = false;
            // The header's abort closes the control the way Cancel does, without touching
            // OKPressed or Result.
            m_headerpage.EventHandlerAbort += M_headerpage_Abort;
            m_headerpage.Title = Txt.Get(Text.Suche);

            Label Leerzeichen = new Label() { Text = "" };
            Leerzeichen.HorizontalOptions = LayoutOptions.Center;
            Leerzeichen.FontAttributes = FontAttributes.Bold;

            Label lblbezeichnung = new Label() { Text = Txt.Get(Text.Suchtext), TextColor = ZenteRen.IrasColors.GliederungselementTextcolor };
            Entry txtInput = new Entry()
            {
                Text = _text,
                WidthRequest = 300,
                TextColor = ZenteRen.IrasColors.TextBoxText,
                BackgroundColor = ZenteRen.IrasColors.TextBoxBackground
            };

            // Each color channel is 255/255 = 1.0, so the button text is white; the cancel button
            // uses the same values.
            Button ok = new Button()
            {
                Text = Txt.Get(Text.Suchen),
                WidthRequest = 150,
                TextColor = new Color(255d / 255d, 255d / 255d, 255d / 255d),
                BackgroundColor = ZenteRen.IrasColors.ButtonColor,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // OKPressed and Result are set before OnClose, so a Close handler already sees the
            // search result.
            ok.Clicked += (s, e) =>
            {
                OKPressed = true;
                this.Result = txtInput.Text;
                this.OnClose();
            };

            Button cancel = new Button()
            {
                Text = Txt.Get(Text.Abbrechen),
                WidthRequest = 150,
                TextColor = new Color(255d / 255d, 255d / 255d, 255d / 255d),
                BackgroundColor = ZenteRen.IrasColors.ButtonColor,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Cancel only raises Close, so OKPressed keeps its current value and Result is not
            // changed.
            cancel.Clicked += (s, e) =>
            {
                this.OnClose();
            };

            StackLayout buttonlayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal
            };
            buttonlayout.Children.Add(XamarinTest.Help.CreateHelperGrid(ok, "SearchControlButtonOk"));
            buttonlayout.Children.Add(XamarinTest.Help.CreateHelperGrid(cancel, "SearchControlButtonCancel"));

            // Padding leaves 40 units above the form; the stack is centered horizontally and
            // starts at the top.
            StackLayout m_mainlayout = new StackLayout
            {
                Padding = new Thickness(0, 40, 0, 0),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            m_mainlayout.Orientation = StackOrientation.Vertical;

            m_mainlayout.Children.Add(Leerzeichen);
            m_mainlayout.Children.Add(lblbezeichnung);
            m_mainlayout.Children.Add(XamarinTest.Help.CreateHelperGrid(txtInput, "SearchControlInput"));
            m_mainlayout.Children.Add(buttonlayout);

            m_headerpage.VerticalOptions = LayoutOptions.FillAndExpand;
            // The form becomes the content of the header page's scroll view, and UseScrollView
            // switches that scroll view on.
            m_headerpage.ScrollView.Content = m_mainlayout;
            m_headerpage.UseScrollView = true;
        }

        private void M_headerpage_Abort(object sender, EventArgs e)
        {
            OnClose();
        }

        private void OnClose()
        {
            // The null-conditional invoke means closing with no subscriber does nothing and throws
            // nothing.
            this.Close?.Invoke(this, EventArgs.Empty);
        }
    }
}
