/*
 * Builds the event screen for Content_Event and connects its taps to handlers elsewhere in the
 * class. CreateEventGrid nests several grids: a left column with a header, a search box, an event
 * list and an overview list sharing one area, and page navigation, and a wider right column with
 * event text, an image view and four action icons. Key controls are stored in member fields so
 * other methods can fill, bind and show them. The grid comes back hidden. Ebeneclick_Tapped
 * switches the overview list between two group sources and keeps the page label and the selected
 * event in step with the chosen source.
 */
using System;
using ZenteRen;
using Xamarin.Forms;
using XamarinTest.Controls;
using XamarinTest.Lists;

namespace XamarinTest
{
    partial class Content_Event : StackLayout, IAlarmModelView, ICachedMediaFileProgessListener, IActiveWBProjChanged
    {
        /// <summary>
        /// Each call creates new controls and reassigns the member fields, so the fields always
        /// refer to the grid built by the latest call.
        /// </summary>
        public Grid CreateEventGrid()
        {
            // Phones get 12 and all other idioms get 20; the value sets the search entry, the
            // header label and the page label's starting size.
            double fontSize = 20;
            if (Device.Idiom == TargetIdiom.Phone)
                fontSize = 12;

            // The two star columns split the width 25:75, so an 800-unit-wide grid gives 200 to
            // the left column and 600 to the right. IsVisible is false here, so whatever receives
            // the grid must make it visible.
            Grid outerGrid = new Grid
            {
                IsVisible = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(75, GridUnitType.Star) }
                }
            };

            // Rows 0, 1 and 3 have the fixed event-cell height for the header, the search box and
            // the navigation bar. Row 2 is the only star row, so it takes all the remaining height
            // whatever its weight of 85.
            Grid leftGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(Sizes.EventListCellHeight, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(Sizes.EventListCellHeight, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(85, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(Sizes.EventListCellHeight, GridUnitType.Absolute) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            // This grouped overview list is placed in the same cell as m_listviewEvents (row 2).
            // Its items are not set here; Ebeneclick_Tapped assigns them.
            m_listviewOverview = new ListView(GlobalSettings.ListViewCachingStrategy)
            {
                BackgroundColor = IrasColors.GliederungselementBackground,
                IsGroupingEnabled = true,
                GroupHeaderTemplate = new DataTemplate(typeof(OverViewCellHeaderView)),
                ItemTemplate = new DataTemplate(typeof(OverViewCellChildView)),
                SelectionMode = ListViewSelectionMode.None,
                SeparatorColor = Color.Transparent,
                HasUnevenRows = true,
            };

            // RowHeight matches the fixed rows of the left grid, so list cells and the header,
            // search and navigation bars all have the same height.
            m_listviewEvents = new ListView(GlobalSettings.ListViewCachingStrategy)
            {
                BackgroundColor = Color.White,
                ItemTemplate = new DataTemplate(typeof(EventListCell)),
                SeparatorColor = Color.Transparent,
                RowHeight = Sizes.EventListCellHeight,
                SelectionMode = ListViewSelectionMode.None
            };

            m_listviewEvents.ItemSelected += Lv_ItemSelected;
            m_listviewEvents.ItemTapped += Lv_ItemTapped;

            // At 4:1, the search entry takes four fifths of the width and the search icon one
            // fifth.
            m_searchgrid = new Grid
            {
                BackgroundColor = IrasColors.GliederungselementBackground,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            m_searchtext = new Entry
            {
                Margin = new Thickness(6,1,1,1),
                FontSize = fontSize,
                TextColor = IrasColors.TextBoxText,
                BackgroundColor = IrasColors.TextBoxBackground,
            };
            // Tapping the magnifier image, not pressing a key in the entry, is what this code
            // wires to OnTapSearchImgTapped.
            var searchimage = new ImageClassUsed { Source = App.GetResourceIMG("search.png") };
            var tapSearchGestureRecognizer = new TapGestureRecognizer();
            tapSearchGestureRecognizer.Tapped += OnTapSearchImgTapped;
            searchimage.GestureRecognizers.Add(tapSearchGestureRecognizer);

            // The header label starts empty, and nothing in this method fills it.
            m_ebene = new Label
            {
                BackgroundColor = IrasColors.GliederungselementBackground,
                TextColor = IrasColors.GliederungselementTextcolor,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = fontSize,
                Text = "",
            };


            Help.CreateHelper(m_searchgrid, m_searchtext, "ContentEvent_searchtext", 0, 0, 1, 1);
            Help.CreateHelper(m_searchgrid, searchimage, "ContentEvent_searchimg", 1, 0, 1, 1);


            // Uses the same 4:1 split as the search row: the header label on the left and the
            // overview switch icon on the right.
            Grid ebenegrid = new Grid
            {
                BackgroundColor = IrasColors.GliederungselementBackground,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            // Both the visibility and the image are bound to the inherited binding context, so the
            // initial OverviewSwitch1 source is only shown until SwitchImageSource supplies a
            // value.
            m_buttonswitchoverview = new ImageClassUsed { Source = App.GetResourceIMG("OverviewSwitch1.png"), Margin = 3 };
            m_buttonswitchoverview.SetBinding(IsVisibleProperty, "SwitchIsVisible");
            m_buttonswitchoverview.SetBinding(Image.SourceProperty, "SwitchImageSource");
            Help.CreateHelper(ebenegrid, m_buttonswitchoverview, "ContentEvent_buttonswitchoverview", 1, 0, 1, 1);
            var tapEbeneGestureRecognizer = new TapGestureRecognizer();
            // A tap on the switch icon flips between the two overview sources in
            // Ebeneclick_Tapped.
            tapEbeneGestureRecognizer.Tapped += Ebeneclick_Tapped;
            m_buttonswitchoverview.GestureRecognizers.Add(tapEbeneGestureRecognizer);

            Help.CreateHelper(ebenegrid, m_ebene, "ContentEvent_ebene", 0, 0, 1, 1);

            // Later children draw on top in a Grid. The background BoxView is therefore added
            // before m_searchgrid in the same cell (row 1) so that it stays behind the search
            // controls.
            leftGrid.Children.Add(ebenegrid, 0, 0);
            leftGrid.Children.Add(new BoxView() { BackgroundColor = IrasColors.GliederungselementBackground }, 0, 1);
            leftGrid.Children.Add(m_searchgrid, 0, 1);
            leftGrid.Children.Add(m_listviewEvents, 0, 2);
            Help.CreateHelper(leftGrid, m_listviewOverview, "ContentEventListe", 0, 2, 1, 1);

            // The five columns are weighted 1:1:2:1:1 for first, previous, page label, next and
            // last. At 300 units wide they get 50, 50, 100, 50 and 50.
            m_naviGrid = new Grid
            {
                BackgroundColor = IrasColors.GliederungselementBackground,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            // Each arrow image gets its own tap recognizer, and the four handlers move through the
            // pages of the list.
            var imageprev = new ImageClassUsed { Source = App.GetResourceIMG("previous.png") };
            var imagenext = new ImageClassUsed { Source = App.GetResourceIMG("next.png") };
            var imagefirst = new ImageClassUsed { Source = App.GetResourceIMG("first.png") };
            var imagelast = new ImageClassUsed { Source = App.GetResourceIMG("last.png") };

            var tapPrevGestureRecognizer = new TapGestureRecognizer();
            var tapNextGestureRecognizer = new TapGestureRecognizer();
            var tapFirstGestureRecognizer = new TapGestureRecognizer();
            var tapLastGestureRecognizer = new TapGestureRecognizer();

            tapPrevGestureRecognizer.Tapped += TapPrevGestureRecognizer_Tapped;
            tapNextGestureRecognizer.Tapped += TapNextGestureRecognizer_Tapped;
            tapFirstGestureRecognizer.Tapped += TapFirstGestureRecognizer_Tapped;
            tapLastGestureRecognizer.Tapped += TapLastGestureRecognizer_Tapped;

            imageprev.GestureRecognizers.Add(tapPrevGestureRecognizer);
            imagenext.GestureRecognizers.Add(tapNextGestureRecognizer);
            imagefirst.GestureRecognizers.Add(tapFirstGestureRecognizer);
            imagelast.GestureRecognizers.Add(tapLastGestureRecognizer);


            m_naviGrid.Children.Add(imagefirst, 0, 0);
            m_naviGrid.Children.Add(imageprev, 1, 0);
            m_naviGrid.Children.Add(imagenext, 3, 0);
            m_naviGrid.Children.Add(imagelast, 4, 0);

            // The fixed FontSize is a starting value, because the FontSize binding below replaces
            // it once the binding context provides PageTextFontSize.
            m_page = new Label
            {
                BackgroundColor = IrasColors.GliederungselementBackground,
                TextColor = IrasColors.GliederungselementTextcolor,
                FontSize = fontSize,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
            };

            // The binding context is set in Ebeneclick_Tapped to whichever group source is active,
            // so the label shows that source's page text.
            m_page.SetBinding(Label.TextProperty, "PageText");
            m_page.SetBinding(Label.FontSizeProperty, "PageTextFontSize");

            var tapPagenGestureRecognizer = new TapGestureRecognizer();

            // Tapping the page text itself, not only the arrows, is handled by Mpageclick_Tapped.
            tapPagenGestureRecognizer.Tapped += Mpageclick_Tapped;
            m_page.GestureRecognizers.Add(tapPagenGestureRecognizer);


            m_naviGrid.Children.Add(m_page, 2, 0);

            // A background box is added first in row 3, so the navigation bar drawn over it has a
            // filled background.
            leftGrid.Children.Add(new BoxView() { BackgroundColor = IrasColors.GliederungselementBackground }, 0, 3);
            Help.CreateHelper(leftGrid, m_naviGrid, "ContentEventNavi", 0, 3, 1, 1);

            // Row 0 has the fixed header height. The remaining height is split 5:60 between rows 1
            // and 2, so 650 units leave 50 and 600. The column weights 8:1:1:1:1 give the text
            // area two thirds of the width and leave one narrow column for each of the camera,
            // documents, printer and finger icons.
            m_rightgrid = new Grid()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(Sizes.EventListCellHeight, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(5, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(60, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            // The label has no fixed height and sits inside a ScrollView, so long event text
            // scrolls instead of pushing the other rows.
            m_eventtext = new Label
            {
                BackgroundColor = IrasColors.GliederungselementBackground,
                Margin = new Thickness(5, 5, 5, 5),
                TextColor = IrasColors.GliederungselementTextcolor,
                FontSize = XamarinFormCommon.NormalFont.FontSize
            };

            // This background box is added before the scroll view and the icons so that it draws
            // beneath them.
            m_rightgrid.AddChild(new BoxView { BackgroundColor = IrasColors.GliederungselementBackground }, 0, 0, 2, 5);

            ScrollView sv = new ScrollView();
            sv.Content = m_eventtext;
            Help.CreateHelper(m_rightgrid, sv, "ContentEvent_eventtext", 0, 0, 1, 2);

            // The minimum size requests keep the image area at least 500 by 300 when the layout is
            // tight. Changes to its properties are reported to M_webcamwebview_PropertyChanged.
            m_imageview = new SkiaImage
            {
                IsVisible = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                MinimumHeightRequest = 300,
                MinimumWidthRequest = 500,
            };
            m_imageview.PropertyChanged += M_webcamwebview_PropertyChanged;

            var tapgestureRecognizer3 = new TapGestureRecognizer();
            // Tapping the image runs TapRouteCardGestureRecognizer_Tapped.
            tapgestureRecognizer3.Tapped += TapRouteCardGestureRecognizer_Tapped;
            m_imageview.GestureRecognizers.Add(tapgestureRecognizer3);

            m_rightgrid.AddChild(m_imageview, 2, 0, 1, 5);

            Help.CreateHelper(m_rightgrid, null, "ContentEvent_content", 0, 2, 5, 1);

            //Kamera
            m_cambuttonimage = new ImageClassUsed
            {
                BackgroundColor = IrasColors.GliederungselementBackground,
                Source = App.GetResourceIMG("cam.png"),
                IsVisible = false
            };
            var tapgestureRecognizer2 = new TapGestureRecognizer();
            tapgestureRecognizer2.Tapped += TapCamGestureRecognizer_Tapped;
            m_cambuttonimage.GestureRecognizers.Add(tapgestureRecognizer2);
            m_rightgrid.Children.Add(m_cambuttonimage, 1, 0);

            //docment
            m_adddocsbuttonimage = new ImageClassUsed
            {
                BackgroundColor = IrasColors.GliederungselementBackground,
                Source = App.GetResourceIMG("papers.png"),
                IsVisible = false
            };
            var tapgestureRecognizer = new TapGestureRecognizer();
            tapgestureRecognizer.Tapped += TapDocsGestureRecognizer_Tapped;

            m_adddocsbuttonimage.GestureRecognizers.Add(tapgestureRecognizer);
            m_rightgrid.Children.Add(m_adddocsbuttonimage, 2,0);

            //printer
            m_printerimage = new ImageClassUsed
            {
                BackgroundColor = IrasColors.GliederungselementBackground,
                Source = App.GetResourceIMG("printer.png"),
                IsVisible= false
            };

            var tapgestureRecognizer4 = new TapGestureRecognizer();
            tapgestureRecognizer4.Tapped += TapPrintGestureRecognizer_Tapped;
            m_printerimage.GestureRecognizers.Add(tapgestureRecognizer4);
            m_rightgrid.Children.Add(m_printerimage, 3, 0);

            m_fingerimage = new ImageClassUsed
            {
                BackgroundColor = IrasColors.GliederungselementBackground,
                Source = App.GetResourceIMG("finger.png"),
                IsVisible = false
            };

            var tapgestureRecognizer5 = new TapGestureRecognizer();
            tapgestureRecognizer5.Tapped += TapFingerGestureRecognizer_Tapped;
            m_fingerimage.GestureRecognizers.Add(tapgestureRecognizer5);
            m_rightgrid.Children.Add(m_fingerimage, 4, 0);


            // The two grids go into separate columns of the outer grid, so the order in which they
            // are added does not affect what overlaps.
            outerGrid.Children.Add(m_rightgrid, 1, 0);
            outerGrid.Children.Add(leftGrid, 0, 0);

            return (outerGrid);
        }

        /// <summary>
        /// The handler flips OverViewManager.Toggle before reading it. If Toggle was false, it
        /// becomes true and the SteuerGruppen source is shown; otherwise the Gruppen source is
        /// shown.
        /// </summary>
        private void Ebeneclick_Tapped(object sender, EventArgs e)
        {
            m_irasproject.AlarmModel.OverViewManager.Toggle = !m_irasproject.AlarmModel.OverViewManager.Toggle;
            if (m_irasproject.AlarmModel.OverViewManager.Toggle)
            {
                // The list items, the page label's binding context and m_overviewlistsource are
                // all switched together, so the list, the page text and later handlers work on the
                // same source.
                m_listviewOverview.ItemsSource = m_irasproject.AlarmModel.OverViewManager.SteuerGruppen.ShownGruppen;
                m_page.BindingContext = m_irasproject.AlarmModel.OverViewManager.SteuerGruppen;
                // Storing the active source in a field lets later handlers use the source chosen
                // here without reading Toggle again.
                m_overviewlistsource = m_irasproject.AlarmModel.OverViewManager.SteuerGruppen;
            }
            else
            {
                m_listviewOverview.ItemsSource = m_irasproject.AlarmModel.OverViewManager.Gruppen.ShownGruppen;
                m_page.BindingContext = m_irasproject.AlarmModel.OverViewManager.Gruppen;
                m_overviewlistsource = m_irasproject.AlarmModel.OverViewManager.Gruppen;
            }

            // Each source keeps its own selected item. After a switch, the event view moves to the
            // newly shown source's selection. When that source has nothing selected, the current
            // event is left as it is and no null reaches SelectEvent.
            if (m_overviewlistsource.SelectedItem != null)
            {
                m_irasproject.AlarmModel.SelectEvent(m_overviewlistsource.SelectedItem.BaseItem);
            }
        }
    }

}
