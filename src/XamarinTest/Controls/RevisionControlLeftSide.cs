/*
 * Builds the left panel of the revision view as a three-row grid: an icon bar for multi-select,
 * search and overview switching, then a grouped list, then a pager row. The list, the page label
 * and the pager all work on m_overviewsource, one of two overviews (SteuerGruppen or Gruppen) held
 * by the parent project's OverViewManager and picked by its Toggle flag. m_overviewsource is only
 * set in updateOveriewContent, so ProjectChanged has to run before the pager taps, the page-label
 * tap or ShowSearch use it. Search and multi-select taps are passed on to the parent's right side.
 */
using System;
using Xamarin.Forms;
using ZenteRen;
using XamarinTest.Lists;
using System.Collections.Generic;

namespace XamarinTest.Controls
{
    /// <summary>
    /// Grid placed inside a RevisionControl that reaches the project API through
    /// m_parent.Project.Api.
    /// </summary>
    class RevisionControlLeftSide : Grid
    {
        ListView m_listviewRevOverview;
        RevisionControl m_parent;
        ImageClassUsed m_mutliselectimg;
        ImageClassUsed m_buttonswitchoverview;
        ImageClassUsed m_buttonsearch;
        Grid m_icongrid;
        Label m_page;
        /// <summary>
        /// Overview currently shown. It supplies the list's items, the page label's binding context
        /// and the target of the pager taps.
        /// </summary>
        OverView m_overviewsource;
        /// <summary>
        /// Set while an overview switch is running, so taps within the next second are ignored.
        /// </summary>
        bool m_switchinprogress;

        public OverView OverviewSource { get => m_overviewsource; }

        /// <summary>
        /// Help view added over the multi-select cell while that image is visible. It is kept so it
        /// can be removed from m_icongrid when the image is hidden.
        /// </summary>
        View m_multiselecthelp;
        public RevisionControlLeftSide(RevisionControl _parent)
        {
            // Used only for the page label: 20 by default, 12 on phones.
            double fontSize = 20;
            if (Device.Idiom == TargetIdiom.Phone)
            {
                fontSize = 12;
            }


            m_parent = _parent;
            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;

            // The first two rows split whatever height the fixed third row leaves in a 10:80
            // ratio. For example, with 540 units left, the icon bar gets 60 and the list gets 480.
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(Sizes.EventListCellHeight, GridUnitType.Absolute) });

            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // The list has grouping on and selection off, so highlighting a found item goes
            // through the overview's SelectItem in ShowSearch rather than through list selection.
            m_listviewRevOverview  = new ListView(GlobalSettings.ListViewCachingStrategy) { BackgroundColor = IrasColors.GliederungselementBackground,
                IsGroupingEnabled = true,
                GroupHeaderTemplate = new DataTemplate(typeof(RevOverViewCellHeaderView)),
                
                ItemTemplate = new DataTemplate(typeof(RevOverViewCellChildView)),
            SelectionMode = ListViewSelectionMode.None,
                HasUnevenRows=true
            };

            

            // Three equal columns: multi-select in column 0, search in column 1, overview switch
            // in column 2.
            m_icongrid = new Grid { BackgroundColor = IrasColors.GliederungselementBackground, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };

            m_icongrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            m_icongrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            m_icongrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            m_icongrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            m_mutliselectimg = new ImageClassUsed() { Source = App.GetResourceIMG("operatormulti.png") };
            m_buttonsearch = new ImageClassUsed() { Source = App.GetResourceIMG("searchrev.png") };




            {
                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += TapRevSearchGestureRecognizer_Tapped;
                m_buttonsearch.GestureRecognizers.Add(tapGestureRecognizer);
            }

            {
                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += TapMultiSelectGestureRecognizer_Tapped;
                m_mutliselectimg.GestureRecognizers.Add(tapGestureRecognizer);
            }

            m_buttonswitchoverview = new ImageClassUsed() { Source = App.GetResourceIMG("OverviewSwitch1.png"), Margin = 3 };
            // Both bindings resolve against OverViewManager once updateOveriewContent sets this
            // image's BindingContext. Before that, they have no source.
            m_buttonswitchoverview.SetBinding(IsVisibleProperty, "SwitchIsVisible");
            m_buttonswitchoverview.SetBinding(Image.SourceProperty, "SwitchImageSource");

            TapGestureRecognizer ebeneclick = new TapGestureRecognizer();
            ebeneclick.Tapped += Ebeneclick_Tapped;
            m_buttonswitchoverview.GestureRecognizers.Add(ebeneclick);




            // The multi-select image's visibility is set later by the ShowMultiSelect setter
            // through updateContent.
            m_icongrid.Children.Add(m_mutliselectimg, 0, 0);


            Help.CreateHelper(m_icongrid, m_buttonsearch, "RevisionLeftSearchImg", 1, 0, 1, 1);
            Help.CreateHelper(m_icongrid, m_buttonswitchoverview, "RevisionLeftSwitchOverview", 2, 0, 1, 1);





            // Added without a position, so the icon bar lands in row 0, column 0.
            Children.Add(m_icongrid);
            Children.Add(m_listviewRevOverview, 0, 1);




            // Five equal columns: first, previous, page label in the middle, next, last.
            Grid pagegrid = new Grid { BackgroundColor = IrasColors.GliederungselementBackground, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };

            pagegrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });


            pagegrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            pagegrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            pagegrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            pagegrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            pagegrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });


            var prevImg = new ImageClassUsed() { Source = App.GetResourceIMG("previous.png") };
            var nextImg = new ImageClassUsed() { Source = App.GetResourceIMG("next.png") };
            var firstImg = new ImageClassUsed() { Source = App.GetResourceIMG("first.png") };
            var lastImg = new ImageClassUsed() { Source = App.GetResourceIMG("last.png") };

            {
                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += TapPrevGestureRecognizer_Tapped;
                prevImg.GestureRecognizers.Add(tapGestureRecognizer);

                TapGestureRecognizer tapGestureRecognizer2 = new TapGestureRecognizer();
                tapGestureRecognizer2.Tapped += TapNextGestureRecognizer_Tapped;
                nextImg.GestureRecognizers.Add(tapGestureRecognizer2);

                TapGestureRecognizer tapGestureRecognizer3 = new TapGestureRecognizer();
                tapGestureRecognizer3.Tapped += TapFirstGestureRecognizer_Tapped;
                firstImg.GestureRecognizers.Add(tapGestureRecognizer3);

                TapGestureRecognizer tapGestureRecognizer4 = new TapGestureRecognizer();
                tapGestureRecognizer4.Tapped += TapLastGestureRecognizer_Tapped;
                lastImg.GestureRecognizers.Add(tapGestureRecognizer4);
            }

            pagegrid.Children.Add(firstImg, 0, 0);
            pagegrid.Children.Add(prevImg, 1, 0);
            pagegrid.Children.Add(nextImg, 3, 0);
            pagegrid.Children.Add(lastImg, 4, 0);

            m_page = new Label { BackgroundColor = IrasColors.GliederungselementBackground, TextColor = IrasColors.GliederungselementTextcolor, FontSize = fontSize, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center };
            // PageText resolves against m_overviewsource, which becomes the label's BindingContext
            // in updateOveriewContent.
            m_page.SetBinding(Label.TextProperty, "PageText");

            pagegrid.Children.Add(m_page, 2, 0);
            m_page.BindingContextChanged += M_page_BindingContextChanged;


            {
                TapGestureRecognizer tapGestureRecognizer3 = new TapGestureRecognizer();
                tapGestureRecognizer3.Tapped += Mpageclick_Tapped;
                m_page.GestureRecognizers.Add(tapGestureRecognizer3);
            }


            Children.Add(pagegrid, 0, 2);
        }

        /// <summary>
        /// Flips the manager's Toggle flag and rebuilds the shown content right away. Because the
        /// method is async void, the one-second delay that follows keeps the guard flag set without
        /// blocking the UI thread.
        /// </summary>
        private async void Ebeneclick_Tapped(object sender, EventArgs e)
        {
            if (!m_switchinprogress)
            {
                m_switchinprogress = true;
                // If the manager raises PropertyChanged for "Toggle",
                // OverViewManager_PropertyChanged also runs updateOveriewContent and updateContent
                // after ProjectChanged has subscribed it.
                m_parent.Project.Api.OverViewManager.Toggle = !m_parent.Project.Api.OverViewManager.Toggle;
                updateOveriewContent();


                await System.Threading.Tasks.Task.Delay(1000);
                m_switchinprogress = false;
            }
        }

        /// <summary>
        /// Picks SteuerGruppen when Toggle is true and Gruppen otherwise. It then shows that
        /// overview's ShownGruppen in the list and rebinds the page label, the switch button and
        /// the multi-select image.
        /// </summary>
        private void updateOveriewContent()
        {
            if (m_parent.Project.Api.OverViewManager.Toggle)
            {
                m_overviewsource = m_parent.Project.Api.OverViewManager.SteuerGruppen;
            }
            else
            {
                m_overviewsource = m_parent.Project.Api.OverViewManager.Gruppen;

            }

            m_listviewRevOverview.ItemsSource = m_overviewsource.ShownGruppen;


            // The page label follows the newly chosen overview, so PageText reflects its paging
            // state.
            m_page.BindingContext = m_overviewsource;
            m_buttonswitchoverview.BindingContext = m_parent.Project.Api.OverViewManager;
            m_mutliselectimg.BindingContext = m_parent.Project.Api.OverViewManager;
        }

        /// <summary>
        /// Only writes the number of currently shown groups to the console.
        /// </summary>
        private void Mpageclick_Tapped(object sender, EventArgs e)
        {
            Console.Write(m_overviewsource.ShownGruppen.Count);
        }

        private void M_page_BindingContextChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The four pager handlers delegate to the current overview. Which groups end up in
        /// ShownGruppen is decided there, not here.
        /// </summary>
        private void TapLastGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            m_overviewsource.ShowLast();
        }

        private void TapFirstGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            m_overviewsource.ShowFirst();
        }

        private void TapNextGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            m_overviewsource.ShowNext();
        }

        private void TapPrevGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            m_overviewsource.ShowPrev();
        }

        /// <summary>
        /// Order matters. updateOveriewContent sets the source and binding contexts first. The
        /// handler is then subscribed on the current project's manager, and updateContent computes
        /// multi-select visibility from the new project's settings.
        /// </summary>
        public void ProjectChanged()
        {
            updateOveriewContent();
            m_parent.Project.Api.OverViewManager.PropertyChanged += OverViewManager_PropertyChanged;
            updateContent();

        }

        /// <summary>
        /// Only a change of "Toggle" rebuilds the panel. Other property names are ignored.
        /// </summary>
        private void OverViewManager_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Toggle")
            {
                updateOveriewContent();
                updateContent();
            }
        }

        /// <summary>
        /// Keeps the multi-select image and its help view in step. Showing it creates a help view
        /// in cell 0,0 of the icon bar, and hiding it removes that help view if one exists.
        /// </summary>
        private bool ShowMultiSelect
        {
            set
            {
                m_mutliselectimg.IsVisible = value;
                if (m_mutliselectimg.IsVisible)
                {
                    m_multiselecthelp = Help.CreateHelper(m_icongrid, null, "RevisionLeftMultiImg", 0, 0, 1, 1);
                }
                else
                {
                    if (m_multiselecthelp != null)
                    {
                        m_icongrid.Children.Remove(m_multiselecthelp);
                        m_multiselecthelp = null;
                    }
                }

            }
            get
            {
                return m_mutliselectimg.IsVisible;
            }
        }
        /// <summary>
        /// Multi-select is shown only when _boIsWartungsBox is true, Toggle is false, and the
        /// license info either has no "Bed" entry or has "Bed" with "w" equal to "1" while
        /// BoxFeatures.SupportTestmode is true. For example, a "Bed" entry whose "w" is "0" hides
        /// it regardless of the other flags.
        /// </summary>
        public void updateContent()
        {
            ShowMultiSelect = m_parent.Project.Api._boIsWartungsBox && !m_parent.Project.Api.OverViewManager.Toggle && ((m_parent.Project.Api._Lizenzeinfo.ContainsKey("Bed") && m_parent.Project.Api._Lizenzeinfo["Bed"]["w"] == "1" && m_parent.Project.Api.BoxFeatures.SupportTestmode) || !m_parent.Project.Api._Lizenzeinfo.ContainsKey("Bed"));


        }

        private void TapRevSearchGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Search itself runs on the parent's right side. A result comes back through
            // ShowSearch.
            m_parent.RightSide.StartSearch();
        }

        private void TapMultiSelectGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            m_parent.RightSide.StartMultiSelect();
        }


        /// <summary>
        /// Asks the current overview to select the given event, passing true. The returned
        /// container's Child and Group are used to scroll the list so that the item is centred,
        /// without animation.
        /// </summary>
        public void ShowSearch(EventInfo _elementToShow)
        {

            var scrollcontainer= m_overviewsource.SelectItem(_elementToShow, true);
            // Any exception from ScrollTo is caught and ignored, so a failed scroll leaves the
            // selection made by SelectItem in place and the method returns normally.
            try
            {
                m_listviewRevOverview.ScrollTo(scrollcontainer.Child, scrollcontainer.Group, ScrollToPosition.Center,false);
            }
            catch
            {

            }
        }
    }
}
