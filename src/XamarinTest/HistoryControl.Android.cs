/*
 * Shows a project's alarm history as a scrollable list, with an export icon above it and a
 * first/previous/page/next/last bar below it. setProject connects the list to the history's
 * ShownElements, binds the page label to that history object and stores both the project and the
 * history. The navigation taps forward to that history, and the export tap asks the user for a
 * format before downloading a file built from the project's export options. Each row is a
 * HistoryListCell whose bindings read the display properties of a HistoryElement, which is built
 * from one ServerBoxHistoryEvent. setProject must run before any navigation or export tap, because
 * until then m_history and m_project are null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using ZenteRen;
using ZenteRen.Api;
using ZenteRen.Utility;


namespace XamarinTest
{
    /// <summary>
    /// The outer layout has three rows (a 55-unit header, a star body that takes all remaining
    /// height, and a 55-unit footer) and two columns (a star column and a 55-unit column).
    /// </summary>
    class HistoryControl : Grid
    {

        /// <summary>
        /// Its ItemsSource stays unset until setProject assigns the history's shown subset.
        /// </summary>
        ListView m_listviewHistory;
        /// <summary>
        /// Stays null until setProject runs. The export handler reads the API, export options and
        /// history settings from it.
        /// </summary>
        IrasProject m_project;

        Grid m_naviGrid;
        Label m_page;
        /// <summary>
        /// Set in setProject. It is the target of all four navigation taps and the binding context
        /// of m_page.
        /// </summary>
        History     m_history;

        /// <summary>
        /// Constructor (of a Grid!)
        /// create listview+navigation, fill listview
        /// </summary>
        public HistoryControl()
        {
            // Tablets and desktops use 20 and phones use 12. This is only the starting size,
            // because m_page also binds FontSize further down.
            double navigationpagesFontSize = 20;
            if (Xamarin.Forms.Device.Idiom == TargetIdiom.Phone)
            {
                navigationpagesFontSize = 12;
            }


           //Initialize base control = grid
            this.ColumnSpacing = 0;
            this.BackgroundColor = Color.Transparent;
            this.VerticalOptions = LayoutOptions.FillAndExpand;
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.RowSpacing = -5;

            this.RowDefinitions.Add(new RowDefinition { Height = new GridLength(55, GridUnitType.Absolute) });

            // This is the only star row, so its weight of 90 has nothing to share with and the
            // body simply fills whatever the two 55-unit rows leave.
            this.RowDefinitions.Add(new RowDefinition { Height = new GridLength(90, GridUnitType.Star) });

            this.RowDefinitions.Add(new RowDefinition { Height = new GridLength(55, GridUnitType.Absolute) });


            this.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            this.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55, GridUnitType.Absolute) });



            //create exportbutton
            Image mexport = new Image()
            {
                Source = App.GetResourceIMG("export.png"),
                HeightRequest = 50,
                WidthRequest = 50,
                VerticalOptions = LayoutOptions.End
            };
            TapGestureRecognizer tapGestureExport = new TapGestureRecognizer();
            tapGestureExport.Tapped += HistoryExport_Clicked;
            mexport.GestureRecognizers.Add(tapGestureExport);


            //create listview für history
            m_listviewHistory = new ListView(GlobalSettings.ListViewCachingStrategy);
            // HasUnevenRows is needed so that each cell's bound row height (35 or 55 from
            // HistoryElement.Height) actually takes effect instead of one fixed height.
            m_listviewHistory.ItemTemplate = new DataTemplate(typeof(HistoryListCell));
            m_listviewHistory.HasUnevenRows = true;
            m_listviewHistory.BackgroundColor = Color.Transparent;
            m_listviewHistory.Margin = new Thickness(5);





            //Add to base grid
            this.AddChild(new BoxView() { BackgroundColor = IrasColors.GliederungselementBackground }, 0, 0, 1, 2);

            Help.CreateHelper(this, mexport, "History_exporticon", 1, 0, 1, 1);
            Help.CreateHelper(this, m_listviewHistory, "History_historylist", 0, 1, 2, 1);

            

            // The five star columns weigh 1,1,2,1,1 out of 6, so the page label in the middle gets
            // a third of the width. On a 600-unit-wide bar that is 100,100,200,100,100.
            m_naviGrid = new Grid
            {
                
                BackgroundColor = IrasColors.GliederungselementBackground,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            m_naviGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            m_naviGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            m_naviGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            m_naviGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            m_naviGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            m_naviGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            ImageClassUsed prev = new ImageClassUsed { Source = App.GetResourceIMG("previous.png") };
            ImageClassUsed next = new ImageClassUsed { Source = App.GetResourceIMG("next.png") };
            ImageClassUsed first = new ImageClassUsed { Source = App.GetResourceIMG("first.png") };
            ImageClassUsed last = new ImageClassUsed { Source = App.GetResourceIMG("last.png") };

            TapGestureRecognizer tapPrevGestureRecognizer = new TapGestureRecognizer();
            TapGestureRecognizer tapNextGestureRecognizer = new TapGestureRecognizer();
            TapGestureRecognizer tapFirstGestureRecognizer = new TapGestureRecognizer();
            TapGestureRecognizer tapLastGestureRecognizer = new TapGestureRecognizer();

            tapPrevGestureRecognizer.Tapped += TapPrevGestureRecognizer_Tapped;
            tapNextGestureRecognizer.Tapped += TapNextGestureRecognizer_Tapped;
            tapFirstGestureRecognizer.Tapped += TapFirstGestureRecognizer_Tapped;
            tapLastGestureRecognizer.Tapped += TapLastGestureRecognizer_Tapped;

            prev.GestureRecognizers.Add(tapPrevGestureRecognizer);
            next.GestureRecognizers.Add(tapNextGestureRecognizer);
            first.GestureRecognizers.Add(tapFirstGestureRecognizer);
            last.GestureRecognizers.Add(tapLastGestureRecognizer);


            // The icons go into columns 0, 1, 3 and 4, which leaves column 2 for the page label.
            m_naviGrid.Children.Add(first, 0, 0);
            m_naviGrid.Children.Add(prev, 1, 0);
            m_naviGrid.Children.Add(next, 3, 0);
            m_naviGrid.Children.Add(last, 4, 0);





            m_page = new Label
            {
                BackgroundColor = IrasColors.GliederungselementBackground,
                TextColor = IrasColors.GliederungselementTextcolor ,
                FontSize = navigationpagesFontSize,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };

            // These paths resolve against BindingContext, which stays empty until setProject sets
            // it to the history. After that, PageTextFontSize replaces the idiom-based size set
            // above.
            m_page.SetBinding(Label.TextProperty, "PageText");
            m_page.SetBinding(Label.FontSizeProperty, "PageTextFontSize");


            TapGestureRecognizer tapGestureRecognizer2 = new TapGestureRecognizer();
            tapGestureRecognizer2.Tapped += Mpageclick_Tapped;
            m_page.GestureRecognizers.Add(tapGestureRecognizer2);

            m_naviGrid.Children.Add(m_page, 2, 0);


            this.AddChild(new BoxView() { BackgroundColor = IrasColors.GliederungselementBackground }, 2, 0, 1, 2);

            Help.CreateHelper(this, m_naviGrid, "ContentEventNavi", 0, 2, 1, 1);
         
        }



        private void Mpageclick_Tapped(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Like the other three handlers, it only delegates to the history object, so a tap before
        /// setProject has nothing to call.
        /// </summary>
        private void TapLastGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            m_history.ShowLast();
        }

        private void TapFirstGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            m_history.ShowFirst();
        }

        private void TapNextGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            m_history.ShowNext();
        }

        private void TapPrevGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            m_history.ShowPrev();
        }

        /// <summary>
        /// The list gets only the history's ShownElements subset, not the whole history. The same
        /// History object becomes the label's binding context and the navigation target, so paging
        /// and the page text stay on one source.
        /// </summary>
        internal void setProject(IrasProject _proj)
        {
            m_project = _proj;
            
            m_listviewHistory.ItemsSource = _proj.AlarmModel.History.ShownElements ;
            m_page.BindingContext = _proj.AlarmModel.History;
            m_history = _proj.AlarmModel.History;
        }



        private async void HistoryExport_Clicked(object sender, EventArgs e)
        {



            // The option labels are used positionally. Later, the label's index selects the entry
            // in ExportoptionsHistory, so both lists must keep the same order and count.
            List<string> exporttypes = Download.getExportOptionItems(m_project.Api.ExportoptionsHistory );

            // The destruction button is null, so the sheet has only the cancel button and the
            // option labels. The returned string is the text of whatever was tapped.
            var action = await IRASMainPage.Instance.DisplayActionSheet(Txt.Get(Text.ExportiereHistDoc), Txt.Get(Text.Abbrechen), null, exporttypes.ToArray());

            // Cancel or dismissal returns a value that is not one of the option labels, so the
            // method ends without exporting.
            if (exporttypes.Contains(action))
            {

                // IndexOf returns the first match, so if two options had the same label, both
                // would pick the first one.
                int selectedExportOptionIndex = exporttypes.IndexOf(action);

                string historyurl = m_project.Api.GetHistoryExportURL(m_project.Api.ExportoptionsHistory[selectedExportOptionIndex].type, m_project.HistorySettings.GetExportFilter());
                // The timestamp goes down to the second, so two exports in the same second get the
                // same name. The extension comes from the selected option.
                string filename = Txt.Get(Text.ExportHistoryFilePrefix) + DateTime.Now.ToString("yyyy_MM_dd_HHmmss") + "." + m_project.Api.ExportoptionsHistory[selectedExportOptionIndex].extension;



                // The URL, filename and MIME type all come from the same selected option index.
                Download.downloadExport(historyurl, filename, m_project.Api.ExportoptionsHistory[selectedExportOptionIndex].mime, m_project );
            }
        }

    }

    /// <summary>
    /// Each history row has six star columns weighing 1,2,6,8,6,16 (39 in total): an empty spacer,
    /// the come/go icon, the event code name, the date, the object and the text. On a 390-unit row,
    /// the text column gets 160 units.
    /// </summary>
    class HistoryListCell : ViewCell
    {
        public static int m_createcount = 0;

        /// <summary>
        /// Constructor of a HistoryListCell
        /// </summary>
        public HistoryListCell()
        {
            try
            {
                // The size is 18, or 12 on phones, and all four labels use the same value.
                double fontSize = 18;


                if (Xamarin.Forms.Device.Idiom == TargetIdiom.Phone)
                {
                    fontSize = 12;
                }



                Label status = new Label
                {
                    FontSize = fontSize,
                    Margin = new Thickness(3),
                    VerticalTextAlignment = TextAlignment.Start,
                    TextColor = IrasColors.ListItemTextColor
                };
                status.SetBinding(Label.TextProperty, "Text");

                Label type = new Label
                {
                    FontSize = fontSize,
                    Margin = new Thickness(3),
                    VerticalTextAlignment = TextAlignment.Start,
                    TextColor = IrasColors.ListItemTextColor
                };
                type.SetBinding(Label.TextProperty, "EventCodeName");


                Label date = new Label
                {
                    FontSize = fontSize,
                    Margin = new Thickness(3),
                    VerticalTextAlignment = TextAlignment.Start,
                    TextColor = IrasColors.ListItemTextColor
                };
                date.SetBinding(Label.TextProperty, "Date");


                Label obj = new Label
                {
                    FontSize = fontSize,
                    Margin = new Thickness(3),
                    VerticalTextAlignment = TextAlignment.Start,
                    TextColor = IrasColors.ListItemTextColor
                };
                obj.SetBinding(Label.TextProperty, "Object");



                Grid mgrid = new Grid
                {
                    Margin = new Thickness(1),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,

                };


                mgrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                mgrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                mgrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
                mgrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
                mgrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
                mgrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(16, GridUnitType.Star) });


                // The single row height is bound to HistoryElement.Height, so rows with long text
                // or a long object grow from 35 to 55.
                RowDefinition rowDefinition = new RowDefinition();
                rowDefinition.SetBinding(RowDefinition.HeightProperty, "Height");
                mgrid.RowDefinitions.Add(rowDefinition);


                // The star/35/star rows keep the 35-unit icon vertically centred, whichever row
                // height the element picks.
                Grid igrid = new Grid
                {
                    Margin = new Thickness(0),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    ColumnSpacing = 0,
                    RowSpacing = 0
                };


                igrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                igrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35, GridUnitType.Absolute) });
                igrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });


                igrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });





                ImageClassUsed img = new ImageClassUsed()
                {
                    Margin = new Thickness(0, 3),
                    HeightRequest = 35
                };


                img.SetBinding(Image.SourceProperty, "ImgSource");
                // An explicit Binding is used here. HistoryElement returns the same list
                // background colour for every element.
                mgrid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BackgroundColor"));

                igrid.Children.Add(img, 0, 1);


                mgrid.Children.Add(igrid, 1, 0);


                mgrid.Children.Add(type, 2, 0);
                mgrid.Children.Add(date, 3, 0);
                mgrid.Children.Add(obj, 4, 0);
                mgrid.Children.Add(status, 5, 0);



                // The row is only complete once mgrid is assigned to View. Any exception raised
                // while building it is rethrown to the caller.
                View = mgrid;
            }
            catch (Exception)
            {

                throw;
            }



        

        }
    }

    /// <summary>
    /// This class contains the element (entry) of the history
    /// </summary>
    public class HistoryElement : I_ID
    {

        /// <summary>
        /// True when the event's isOutGoing field is exactly "0". Any other value, including null,
        /// gives false and the "go" icon.
        /// </summary>
        public bool Comming { get; set; }

        public string Typ { get; set; }

        public string EventCodeName { get; set; }

        public string Object { get; set; }

        public string Date { get; set; }

        public string Text { get; set; }



        /// <summary>
        /// Copied from the event id. This is the I_ID key that LargeListLoader compares when it
        /// orders and merges entries.
        /// </summary>
        public int ID { get; set; }

        public ServerBoxHistoryEvent BaseObject { get; set; }



        /// <summary>
        /// Converts one server event into the strings the row labels bind to. It keeps the original
        /// event in BaseObject.
        /// </summary>
        public HistoryElement(ServerBoxHistoryEvent _base)
        {
            BaseObject = _base;

            Comming = _base.isOutGoing == "0";
            EventCodeName = _base.eventCodeName;
            Date = _base.dateTime;
            // Line breaks become spaces so the text stays on one line, and the length test in
            // Height counts those spaces as characters.
            Text = _base.text.Replace("\n", " ");
            ID = _base.id;

            // A non-empty systemText takes priority. Otherwise the object is built from the group
            // and detector numbers, with bmzNr and "-" in front only when bmzNr is non-zero. For
            // example, gruppe 12 and melder 3 give "12/3", and with bmzNr 2 they give "2-12/3".
            if (_base.systemText != null && _base.systemText != string.Empty)
            {
                Object = _base.systemText ?? "";
            }
            else
            {
                if (_base.bmzNr == 0)
                {
                    Object = _base.gruppe.ToString() + "/" + _base.melder.ToString();
                }
                else
                {
                    Object = _base.bmzNr.ToString() + "-" + _base.gruppe.ToString() + "/" + _base.melder.ToString();
                }
            }
        }

        #region for binding
        public Color BackgroundColor
        {
            get
            {
                return IrasColors.ListItemBackground;
            }
        }
        public ImageSource ImgSource
        {
            get
            {
                // Resolves the icon resource again on every read. Incoming events (Comming true)
                // get come.png and all others get go.png.
                return Comming ? App.GetResourceIMG("come.png") : App.GetResourceIMG("go.png");
            }

        }
        public double Height
        {
            get
            {
               
                // The row is 55 units tall when the text is over 30 characters or the object over
                // 17, and 35 otherwise. For example, object "2-12/3" (6 characters) with a
                // 40-character text gives 55.
                return (Text.Length > 30 || Object.Length > 17) ?  55 : 35;
            }
        }



        #endregion
    }
}
