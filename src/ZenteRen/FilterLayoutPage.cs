/*
 * Builds an editing form for a filter with three sections: a date and time range, incoming and
 * outgoing switches per event layer, and an object text. Each section's body is shown only while
 * its header switch is on. The constructor lays out the controls and then copies the passed
 * FilterSettings into them through updateViewFromProject. The accept button writes the controls
 * back into that same settings object through updateProjectFromView and then calls CloseForm(true)
 * on the launcher. The cancel button calls CloseForm(false) and writes nothing back.
 */
using ZenteRen.Api;
using static ZenteRen.IrasProject;
using System;
using System.Collections.Generic;
using Xamarin.Forms;


namespace ZenteRen
{
    public class FilterLayoutPage : ContentPage
    {
        #region UI-Elemente
        MyDatePicker m_datepickerfrom;
        MyDatePicker m_datepickerto;
        MyTimePicker m_timepickerfrom;
        MyTimePicker m_timepickerto;
        Grid m_datetimegrid;
        Grid m_ebenengrid;
        Entry m_objectfiltertext;
        Button m_uebernehmen;
        Button m_abbrechen;
        #endregion
        /// <summary>
        /// Receives CloseForm(true) after the filter has been written back, or CloseForm(false) on
        /// cancel, so the caller can tell whether to apply m_currentfilter.
        /// </summary>
        IFilterLauncher m_launcher;
        Switch m_dateused;
        Switch m_layerused;
        Switch m_objectused;
        /// <summary>
        /// One entry per row of the layer grid, in row order: every event layer definition first,
        /// then the common layer last. updateProjectFromView rebuilds Layerfilter from exactly
        /// these entries.
        /// </summary>
        List<LayerSwitches> m_layerswitches = null;

        /// <summary>
        /// Read by updateViewFromProject in the constructor and written only when the accept button
        /// is pressed. It must not be null, and its Layerfilter must not be null either, because
        /// both are dereferenced during construction.
        /// </summary>
        FilterSettings m_currentfilter = null;

        /// <summary>
        /// Uses the tablet layout, which gives smaller padding and smaller header fonts than any
        /// other layout option.
        /// </summary>
        public FilterLayoutPage(IFilterLauncher _launcher, FilterSettings _filter) : this(_launcher,_filter,IrasLayoutOption.Tablet)
        {

        }

        public FilterLayoutPage(IFilterLauncher _launcher, FilterSettings _filter, IrasLayoutOption _layout)
        {
            #region Parameter
            // These defaults survive whenever the runtime platform matches none of the switch
            // cases below. itembordersize keeps 20 for every non-tablet layout.
            Font headerfont = Font.OfSize("Droid Sans Mono", 19);
            int itembordersize = 20;
            #endregion

            m_launcher = _launcher;
            m_currentfilter = _filter;

            // The named sizes are resolved through a throwaway Label, and only the iOS cases use
            // them.
            double smallfont = Device.GetNamedSize(NamedSize.Small, new Label());
            double mediumfont = Device.GetNamedSize(NamedSize.Medium, new Label());

            if (_layout == IrasLayoutOption.Tablet)
            {
                switch(Device.RuntimePlatform)
                {
                    case Device.iOS:
                        headerfont = Font.SystemFontOfSize(smallfont);
                        break;
                    case Device.Android:
                        headerfont = Font.OfSize("Droid Sans Mono", 19);
                        break;
                    case Device.UWP:
                        headerfont = Font.OfSize("Comic Sans MS", NamedSize.Small);
                        break;
                }
                itembordersize = 10;
            }
            else
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        headerfont = Font.SystemFontOfSize(mediumfont);
                        break;
                    case Device.Android:
                        headerfont = Font.OfSize("Droid Sans Mono", NamedSize.Large);
                        break;
                    case Device.UWP:
                        headerfont = Font.OfSize("Comic Sans MS", NamedSize.Medium);
                        break;
                }
            }

            StackLayout maincontainer = new StackLayout() { Orientation = StackOrientation.Vertical, BackgroundColor = new Color(246.0 / 255.0, 246.0 / 255.0, 246.0 / 255.0), Padding = new Thickness(0, 20, 0, 0) };

            StackLayout upperpart = new StackLayout() { Orientation = StackOrientation.Vertical, Padding = itembordersize };
            ScrollView upperpartscroll = new ScrollView() { Content = upperpart, VerticalOptions = LayoutOptions.FillAndExpand };

            Color headertextcolor = new Color(0, 0, 0);

            #region FilterDatum
            StackLayout filterdatetimeparent = new StackLayout() { Orientation = StackOrientation.Vertical, Padding = itembordersize, BackgroundColor = new Color(255.0 / 255.0, 255.0 / 255.0, 255.0 / 255.0) };
            // Column 0 stretches and column 1 fits its content. The switch is added at column 0
            // and the caption at column 1, because Children.Add takes the column before the row.
            // The same header pattern is repeated for the layer and object sections.
            Grid filterdatetimeheaderparent = new Grid() { RowSpacing = 3, ColumnSpacing = itembordersize };

            filterdatetimeheaderparent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            filterdatetimeheaderparent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

            filterdatetimeheaderparent.Children.Add(new Label { Text = "Datum", FontFamily = headerfont.FontFamily, FontSize = headerfont.FontSize, TextColor = headertextcolor }, 1, 0);
            m_dateused = new Switch();
            // The visibility handlers are subscribed before updateViewFromProject runs at the end
            // of the constructor. A filter with Dateused set therefore fires Toggled and reveals
            // the grid. If the handlers were attached later, the switch would show on while the
            // section stayed hidden.
            m_dateused.Toggled += dateheadswitch_Toggled;
            filterdatetimeheaderparent.Children.Add(m_dateused, 0, 0);
            filterdatetimeparent.Children.Add(filterdatetimeheaderparent);
            upperpart.Children.Add(filterdatetimeparent);

            m_datetimegrid = new Grid() { RowSpacing = 3, ColumnSpacing = itembordersize };
            m_datetimegrid.Children.Add(new Label { Text = "Von", FontFamily = headerfont.FontFamily, FontSize = headerfont.FontSize, TextColor = headertextcolor }, 0, 0);
            m_datetimegrid.Children.Add(new Label { Text = "Bis", FontFamily = headerfont.FontFamily, FontSize = headerfont.FontSize, TextColor = headertextcolor }, 1, 0);

            // These start values are placeholders only, because updateViewFromProject overwrites
            // all four pickers from the filter before the page is shown.
            m_datepickerfrom = new MyDatePicker() { Date = new DateTime(2013, 1, 1) };
            m_datetimegrid.Children.Add(m_datepickerfrom, 0, 1);

            m_timepickerfrom = new MyTimePicker() { Time = new TimeSpan(0, 0, 0) };
            m_datetimegrid.Children.Add(m_timepickerfrom, 0, 2);

            m_datepickerto = new MyDatePicker() { Date = DateTime.Now };
            m_datetimegrid.Children.Add(m_datepickerto, 1, 1);

            m_timepickerto = new MyTimePicker() { Time = new TimeSpan(23, 59, 59) };
            m_datetimegrid.Children.Add(m_timepickerto, 1, 2);

            filterdatetimeparent.Children.Add(m_datetimegrid);
            // The body starts hidden and the switch starts off, so both agree. Assigning false to
            // an already false switch raises no Toggled event.
            m_datetimegrid.IsVisible = false;
            m_dateused.IsToggled = false;

            #endregion
            #region Ebenen
            StackLayout filterlayersheaderparent = new StackLayout() { Orientation = StackOrientation.Vertical, Padding = itembordersize, BackgroundColor = new Color(255.0 / 255.0, 255.0 / 255.0, 255.0 / 255.0) };

            Grid filterheaderebenenparent = new Grid() { RowSpacing = 3, ColumnSpacing = itembordersize };

            filterheaderebenenparent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            filterheaderebenenparent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

            filterheaderebenenparent.Children.Add(new Label { Text = "Ebenen", FontFamily = headerfont.FontFamily, FontSize = headerfont.FontSize, TextColor = headertextcolor }, 1, 0);
            m_layerused = new Switch();
            m_layerused.Toggled += ebenenheadswitch_Toggled;
            filterheaderebenenparent.Children.Add(m_layerused, 0, 0);
            filterlayersheaderparent.Children.Add(filterheaderebenenparent);

            upperpart.Children.Add(filterlayersheaderparent);

            m_ebenengrid = new Grid() { RowSpacing = 3, ColumnSpacing = itembordersize };

            // Column 0 holds the layer name sized to its text, and columns 1 and 2 share the
            // remaining width equally for the incoming and outgoing switches. Row 0 carries only
            // the two column captions.
            m_ebenengrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            m_ebenengrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            m_ebenengrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });


            m_ebenengrid.Children.Add(new Label { Text = "Kommend", FontFamily = headerfont.FontFamily, FontSize = headerfont.FontSize, TextColor = headertextcolor }, 1, 0);
            m_ebenengrid.Children.Add(new Label { Text = "Gehend", FontFamily = headerfont.FontFamily, FontSize = headerfont.FontSize, TextColor = headertextcolor }, 2, 0);


            // Each returned definition becomes one grid row starting at row 1. For example, with
            // three definitions the rows are 1, 2 and 3, the extra common row lands at row 4, and
            // m_layerswitches holds four entries. With no definitions, the common row sits
            // directly at row 1.
            List<EventLayer> layerdefinitions = Iras.Instance.ModelProject.Api.GetEventLayerDefinitions();
            m_layerswitches = new List<LayerSwitches>();

            int currentlayerrowindex = 1;

            foreach (EventLayer itEventLayer in layerdefinitions)
            {
                m_ebenengrid.Children.Add(new Label { Text = itEventLayer.Name, FontFamily = headerfont.FontFamily, FontSize = headerfont.FontSize, TextColor = headertextcolor }, 0, currentlayerrowindex);

                // The new switches start off, and updateViewFromProject turns on only those whose
                // layer id appears in the filter.
                LayerSwitches itLayerSwitches = new LayerSwitches() { Layerid = itEventLayer.LayerId, Comming = new Switch(), Going = new Switch() };
                m_layerswitches.Add(itLayerSwitches);
                m_ebenengrid.Children.Add(itLayerSwitches.Comming, 1, currentlayerrowindex);
                m_ebenengrid.Children.Add(itLayerSwitches.Going, 2, currentlayerrowindex);

                currentlayerrowindex++;
            }

            //Manuell hinzuzufügende 
            m_ebenengrid.Children.Add(new Label { Text = "Sonstige", FontFamily = headerfont.FontFamily, FontSize = headerfont.FontSize, TextColor = headertextcolor }, 0, currentlayerrowindex);
            // This row is added after the loop and does not come from the definitions.
            // currentlayerrowindex already points one past the last definition row, so it needs no
            // further increment.
            LayerSwitches ownitLayerSwitches = new LayerSwitches() { Layerid = Constants.LAYER_COMMON, Comming = new Switch(), Going = new Switch() };
            m_layerswitches.Add(ownitLayerSwitches);
            m_ebenengrid.Children.Add(ownitLayerSwitches.Comming, 1, currentlayerrowindex);


            m_ebenengrid.Children.Add(ownitLayerSwitches.Going, 2, currentlayerrowindex);
            filterlayersheaderparent.Children.Add(m_ebenengrid);


            m_ebenengrid.IsVisible = false;
            m_layerused.IsToggled = false;


            #endregion
            #region Objekt
            StackLayout filterobjectparent = new StackLayout() { Orientation = StackOrientation.Vertical, Padding = itembordersize, BackgroundColor = new Color(255.0 / 255.0, 255.0 / 255.0, 255.0 / 255.0) };
            Grid filterobjectheader = new Grid() { RowSpacing = 3, ColumnSpacing = itembordersize };

            filterobjectheader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            filterobjectheader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

            filterobjectheader.Children.Add(new Label { Text = "Objekt", FontFamily = headerfont.FontFamily, FontSize = headerfont.FontSize, TextColor = headertextcolor }, 1, 0);
            m_objectused = new Switch();
            m_objectused.Toggled += objectheadswitch_Toggled;
            filterobjectheader.Children.Add(m_objectused, 0, 0);
            filterobjectparent.Children.Add(filterobjectheader);

            m_objectfiltertext = new Entry();
            filterobjectparent.Children.Add(m_objectfiltertext);
            m_objectfiltertext.IsVisible = false;
            m_objectused.IsToggled = false;
            #endregion

            upperpart.Children.Add(filterobjectparent);

            StackLayout scrolllayout = new StackLayout() { Orientation = StackOrientation.Vertical };
            scrolllayout.Children.Add(upperpartscroll);

            maincontainer.Children.Add(scrolllayout);

            #region Footer
            Grid footer = new Grid() { RowSpacing = 3, ColumnSpacing = 50, Padding = itembordersize, MinimumHeightRequest = 50, BackgroundColor = new Color(246.0 / 255.0, 246.0 / 255.0, 246.0 / 255.0) };

            // EndAndExpand pushes the footer to the bottom of the main container below the
            // scrolling sections.
            footer.VerticalOptions = LayoutOptions.EndAndExpand;

            int tempbtwidth = 1000;

            // Integer arithmetic gives (1000 - 80) / 2 = 460 as the requested width for each of
            // the two buttons.
            m_uebernehmen = new Button() { Text = "Übernehmen", Font = headerfont, TextColor = new Color(1, 1, 1), BackgroundColor = new Color(19.0 / 255.0, 75.0 / 255.0, 143.0 / 255.0), HorizontalOptions = LayoutOptions.Start, WidthRequest = (tempbtwidth - 80) / 2 };
            footer.Children.Add(m_uebernehmen, 0, 0);
            m_uebernehmen.Clicked += m_uebernehmen_Clicked;

            m_abbrechen = new Button() { Text = "Abbrechen", Font = headerfont, TextColor = new Color(1, 1, 1), BackgroundColor = new Color(19.0 / 255.0, 75.0 / 255.0, 143.0 / 255.0), HorizontalOptions = LayoutOptions.Start, WidthRequest = (tempbtwidth - 80) / 2 };
            m_abbrechen.Clicked += m_abbrechen_Clicked;
            footer.Children.Add(m_abbrechen, 1, 0);

            maincontainer.Children.Add(footer);

            #endregion

            updateViewFromProject();

            Content = maincontainer;
        }

        /// <summary>
        /// Splits each stored DateTime into a date-only value for the date picker and an hours,
        /// minutes and seconds TimeSpan for the time picker. Milliseconds are not carried over.
        /// Setting the three header switches here fires their Toggled handlers whenever the value
        /// changes, which updates section visibility.
        /// </summary>
        void updateViewFromProject()
        {
            m_dateused.IsToggled = m_currentfilter.Dateused;
            m_layerused.IsToggled = m_currentfilter.Layerused;
            m_objectused.IsToggled = m_currentfilter.Objectused;

            m_datepickerfrom.Date = new DateTime(m_currentfilter.From.Year, m_currentfilter.From.Month, m_currentfilter.From.Day);
            m_datepickerto.Date = new DateTime(m_currentfilter.To.Year, m_currentfilter.To.Month, m_currentfilter.To.Day);
            m_timepickerfrom.Time = new TimeSpan(m_currentfilter.From.Hour, m_currentfilter.From.Minute, m_currentfilter.From.Second);
            m_timepickerto.Time = new TimeSpan(m_currentfilter.To.Hour, m_currentfilter.To.Minute, m_currentfilter.To.Second);


            // For each stored layer filter, every row with the same id is updated. A nonzero
            // InComing or OutGoing turns the matching switch on. If an id appears twice, the later
            // entry wins. Stored ids with no row are ignored, and rows with no stored entry stay
            // off.
            foreach (LevelFilter itlevelfilter in m_currentfilter.Layerfilter)
            {
                foreach( LayerSwitches its in m_layerswitches )
                {
                    if( its.Layerid == itlevelfilter.Id)
                    {
                        its.Comming.IsToggled = (itlevelfilter.InComing != 0) ? true : false;
                        its.Going.IsToggled   = (itlevelfilter.OutGoing != 0) ? true : false;
                    }
                }
            }

            m_objectfiltertext.Text = m_currentfilter.FilterText;
        }

        /// <summary>
        /// All fields are written back whatever the header switches say, so dates, layer choices
        /// and text entered in a hidden section are still kept. The Used flags alone record whether
        /// each section applies.
        /// </summary>
        void updateProjectFromView()
        {
            m_currentfilter.Dateused = m_dateused.IsToggled;
            m_currentfilter.Layerused = m_layerused.IsToggled;
            m_currentfilter.Objectused = m_objectused.IsToggled;

            // Recombines the picker date with the picker time. Milliseconds become zero, so a
            // round trip through this page truncates the stored times to whole seconds.
            m_currentfilter.From = new DateTime(m_datepickerfrom.Date.Year, m_datepickerfrom.Date.Month, m_datepickerfrom.Date.Day, m_timepickerfrom.Time.Hours, m_timepickerfrom.Time.Minutes, m_timepickerfrom.Time.Seconds);
            m_currentfilter.To = new DateTime(m_datepickerto.Date.Year, m_datepickerto.Date.Month, m_datepickerto.Date.Day, m_timepickerto.Time.Hours, m_timepickerto.Time.Minutes, m_timepickerto.Time.Seconds);

            // The list is replaced rather than merged. It ends up with exactly one entry per grid
            // row, with switches mapped to 1 or 0. Any earlier entries whose ids have no row are
            // dropped.
            m_currentfilter.Layerfilter = new List<LevelFilter>();
            foreach( LayerSwitches its in m_layerswitches )
            {
                m_currentfilter.Layerfilter.Add(new LevelFilter() { Id = its.Layerid, InComing = (its.Comming.IsToggled == true) ? 1 : 0, OutGoing = (its.Going.IsToggled == true) ? 1 : 0 });
            }

            m_currentfilter.FilterText = m_objectfiltertext.Text;
        }

        /// <summary>
        /// The filter is written before the launcher is told to close, so the caller sees the
        /// updated settings when it handles CloseForm(true).
        /// </summary>
        private void m_uebernehmen_Clicked(object sender, EventArgs e)
        {
            updateProjectFromView();
            m_launcher.CloseForm(true);
        }

        private void m_abbrechen_Clicked(object sender, EventArgs e)
        {
            //Hier signalisieren das Formular zu verlassen!
            m_launcher.CloseForm(false);
        }

        /// <summary>
        /// The cast holds because this handler is attached only to m_objectused. The other two
        /// toggle handlers rely on the same pairing with their own header switches.
        /// </summary>
        private void objectheadswitch_Toggled(object sender, ToggledEventArgs e)
        {
            Switch btn = (Switch)sender;
            m_objectfiltertext.IsVisible = btn.IsToggled;
        }

        void ebenenheadswitch_Toggled(object sender, ToggledEventArgs e)
        {
            Switch btn = (Switch)sender;
            m_ebenengrid.IsVisible = btn.IsToggled;
        }

        private void dateheadswitch_Toggled(object sender, ToggledEventArgs e)
        {
            Switch btn = (Switch)sender;
            m_datetimegrid.IsVisible = btn.IsToggled;
        }
    }
}
