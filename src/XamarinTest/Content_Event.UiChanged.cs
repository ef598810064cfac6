/*
 * Refreshes the event screen from the shared alarm model. UiChanged resets the image view when the
 * selected event changes and shows the route-card preview. It then switches between the overview
 * list and the event list according to the current tab, and sets the caption and event text. For a
 * selected event it finds the matching list entry and decides which action icons appear. Each icon
 * property keeps the image's visibility paired with a help element in m_rightgrid: the element is
 * created when the icon becomes visible and removed when it is hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using ZenteRen;
using ZenteRen.IrasBasicCommon;
using XamarinTest.Controls;

namespace XamarinTest
{
    partial class Content_Event : StackLayout , IAlarmModelView , ICachedMediaFileProgessListener , IActiveWBProjChanged
    {
        /// <summary>
        /// Zeigt an ob der Button vorhanden ist, der ist immer da wenn eine Cam da ist.
        /// </summary>
        bool ShowWebCamIcon
        {
            set
            {
                // The setter only acts on a real change, so setting true twice does not add a
                // second help element, and setting false twice does not try to remove one that is
                // already gone.
                if (m_cambuttonimage.IsVisible != value)
                {
                    m_cambuttonimage.IsVisible = value;
                    if (m_cambuttonimage.IsVisible == true)
                    {
                        // The returned helper is kept so the else branch can take exactly this
                        // element out of m_rightgrid later; the other icon setters follow the same
                        // pattern with their own key and numbers.
                        m_webcambuttonhelp = Help.CreateHelper(m_rightgrid, null, "Content_Event_CamButtonImg", 1, 0);
                    }
                    else
                    {
                        // The null check covers hiding an icon whose helper was never created or
                        // was already removed.
                        if (m_webcambuttonhelp != null)
                        {
                            m_rightgrid.Children.Remove(m_webcambuttonhelp);
                            m_webcambuttonhelp = null;
                        }
                    }
                }
            }
            get
            {
                return m_cambuttonimage.IsVisible;
            }
        }

        bool ShowAddDocsIcon
        {
            set
            {
                if (m_adddocsbuttonimage.IsVisible != value)
                {
                    m_adddocsbuttonimage.IsVisible = value;
                    if (m_adddocsbuttonimage.IsVisible == true)
                    {
                        m_adddochsbuttonhelp = Help.CreateHelper(m_rightgrid, null, "Content_Event_AddDocsImg", 2, 0);
                    }
                    else
                    {
                        if (m_adddochsbuttonhelp != null)
                        {
                            m_rightgrid.Children.Remove(m_adddochsbuttonhelp);
                            m_adddochsbuttonhelp = null;
                        }
                    }
                }
            }
            get
            {
                return m_adddocsbuttonimage.IsVisible;
            }
        }



        bool ShowPrinterIcon
        {
            set
            {
                if (m_printerimage.IsVisible != value)
                {
                    m_printerimage.IsVisible = value;
                    if (m_printerimage.IsVisible == true)
                    {
                        m_printerbuttonhelp = Help.CreateHelper(m_rightgrid, null, "Content_Event_PrinterImg", 3, 0);
                    }
                    else
                    {
                        if (m_printerbuttonhelp != null)
                        {
                            m_rightgrid.Children.Remove(m_printerbuttonhelp);
                            m_printerbuttonhelp = null;
                        }
                    }
                }
            }
            get
            {
                return m_printerimage.IsVisible;
            }
        }

        bool ShowFingerIcon
        {
            set
            {
                if (m_fingerimage.IsVisible != value)
                {
                    m_fingerimage.IsVisible = value;
                    if (m_fingerimage.IsVisible == true)
                    {
                        m_fingerbuttonhelp = Help.CreateHelper(m_rightgrid, null, "Content_Event_FingerImg", 4, 0);
                    }
                    else
                    {
                        if (m_fingerbuttonhelp != null)
                        {
                            m_rightgrid.Children.Remove(m_fingerbuttonhelp);
                            m_fingerbuttonhelp = null;
                        }
                    }
                }
            }
            get
            {
                return m_fingerimage.IsVisible;
            }
        }




        /// <summary>
        /// Routenplan-Bildanzeige
        /// </summary>
        void ShowRouteCardImg()
        {
            // The preview image is read under the model's own lock object, so this read is
            // serialized with any other code that holds the same lock.
            lock (m_irasproject.AlarmModel.CurrentMapPreviewImageLock)
            {
                m_imageview.SetStaticImage(m_irasproject.AlarmModel.CurrentMapPreviewImage);
            }
        }

        /// <summary>
        /// Anzeige aktualisieren
        /// </summary>
        public async void UiChanged()
        {
            if (m_irasproject.AlarmModel.SelectedEvent != null)
            {
                ZenteRen.IrasBasicCommon.Utility.Systemtools.ConsoleWriteLine(m_irasproject.AlarmModel.SelectedEvent.ToString());
            }


            // This is a reference comparison with the event seen on the previous call. On a
            // change, the map key is cleared, any running webcam request is cancelled through its
            // token source, and the view goes back to static-image mode.
            if (m_irasproject.AlarmModel.SelectedEvent != m_lastselectevent)
            {
                m_imageview.MapKey = "";
                m_webcamtokensource?.Cancel();
                IsShowingCameraImage = false;
                m_imageview.SetMode(SkiaImage.Mode_e.StaticImg);
            }


            // Stored only after the comparison, so the next call can detect a change against this
            // call's selection.
            m_lastselectevent = m_irasproject.AlarmModel.SelectedEvent;

            // An empty MapKey means no map is being shown. Because the reset above clears it, a
            // newly selected event always gets the route-card image, while an unchanged selection
            // with a map key keeps its map.
            if (m_imageview.MapKey == "")
            {
                ShowRouteCardImg();
            }

            NavBar.Instance.UiChanged();
            StatusBar.Instance.UiChanged();
            m_imageview.IsBusy = false;

            switch (m_irasproject.AlarmModel.CurrentTab)
            {
                /* zeigt eine Übersicht Gruppe/Md/Summ-Steuergruppe etc.
                 * je nach Ausführung Übersicht oder Detail (ggfs. keine Details
                 * dann Übersicht beibehalten
                 * 
                 * */
                case Constants.LAYER_OVERVIEW:
                    // Toggle chooses which collection feeds the overview: control groups when
                    // true, plain groups when false. The chosen source is also kept in
                    // m_overviewlistsource so the selection step further down can mark the event
                    // in the same list.
                    if (m_irasproject.AlarmModel.OverViewManager.Toggle)
                    {
                        m_listviewOverview.ItemsSource = m_irasproject.AlarmModel.OverViewManager.SteuerGruppen.ShownGruppen;
                        m_page.BindingContext = m_irasproject.AlarmModel.OverViewManager.SteuerGruppen;
                        m_overviewlistsource = m_irasproject.AlarmModel.OverViewManager.SteuerGruppen;
                        m_buttonswitchoverview.BindingContext = m_irasproject.AlarmModel.OverViewManager;
                    }
                    else
                    {
                        m_listviewOverview.ItemsSource = m_irasproject.AlarmModel.OverViewManager.Gruppen.ShownGruppen;
                        m_page.BindingContext = m_irasproject.AlarmModel.OverViewManager.Gruppen;
                        m_overviewlistsource = m_irasproject.AlarmModel.OverViewManager.Gruppen;
                        m_buttonswitchoverview.BindingContext = m_irasproject.AlarmModel.OverViewManager;
                    }

                    m_listviewEvents.IsVisible = false;
                    m_listviewOverview.IsVisible = true;
                    m_naviGrid.IsVisible = true;
                    m_searchgrid.IsVisible = true;
                    // The overview flag is set to true here and cleared in the default branch,
                    // except on the revision tab, which leaves it as it was.
                    m_irasproject.AlarmModel.OverViewManager.OverviewShown = true;
                    break;
                default:
                    // zeigt Eventliste
                    m_listviewEvents.ItemsSource = m_irasproject.AlarmModel.EventList;
                    m_listviewEvents.IsVisible = true;
                    m_listviewOverview.IsVisible = false;
                    m_naviGrid.IsVisible = false;
                    m_searchgrid.IsVisible = false;
                    if (m_irasproject.AlarmModel.CurrentTab != Constants.LAYER_REVISION)
                        m_irasproject.AlarmModel.OverViewManager.OverviewShown = false;
                    break;
            }
            // Called after the list and grid visibilities have been switched, so it sees the
            // layout for the current tab.
            Instance_TabChanged();

            // Beschriftung der Seite/Ebene ändern
            if (m_irasproject.AlarmModel.Tabs.Keys.Contains(m_irasproject.AlarmModel.CurrentTab))
            {
                // Only set when the tab has an entry; for an unknown tab the caption keeps its
                // previous text.
                m_ebene.Text = m_irasproject.AlarmModel.Tabs[m_irasproject.AlarmModel.CurrentTab].Name;
            }

            // Eventtext initialisieren
            m_eventtext.Text = "";

            // zeigt den Eventtext an
            if (m_irasproject.AlarmModel.SelectedEvent != null)
            {
                // The second argument is passed as false here; its effect is defined by
                // SelectItem.
                if (m_irasproject.AlarmModel.CurrentTab == Constants.LAYER_OVERVIEW)
                    m_overviewlistsource.SelectItem(m_irasproject.AlarmModel.SelectedEvent,false);

                // The list entry is matched on BMZ, Gruppe, Melder and Typ together, and the first
                // hit wins. With no match, nothing is selected in the list, but the text and icons
                // below are still updated.
                EventItem ei = m_irasproject.AlarmModel.EventList.Where(x => x.BaseObject.BMZ == m_irasproject.AlarmModel.SelectedEvent.BMZ 
                                                                        && x.BaseObject.Gruppe == m_irasproject.AlarmModel.SelectedEvent.Gruppe
                                                                        && x.BaseObject.Melder == m_irasproject.AlarmModel.SelectedEvent.Melder
                                                                        && x.BaseObject.Typ == m_irasproject.AlarmModel.SelectedEvent.Typ).FirstOrDefault();
                if (ei != null)
                {
                    SelectEventItem(ei);
                }

                m_eventtext.Text = m_irasproject.AlarmModel.SelectedEvent.ToString();



                // The webcam icon follows the model's flag rather than a property of the event
                // itself.
                ShowWebCamIcon = m_irasproject.AlarmModel.IsCameraButtonVisible;
                // A null document list and an empty one both hide the icon.
                if (m_irasproject.AlarmModel.SelectedEvent.AddDocuments != null && m_irasproject.AlarmModel.SelectedEvent.AddDocuments.Count > 0)
                {
                    ShowAddDocsIcon = true;
                }
                else
                {
                    ShowAddDocsIcon = false;
                }



                // The printer icon needs three things: box features to be known, printing to be
                // active, and a route card for this event.
                if (((m_irasproject.Api.BoxFeatures != null)
                    && (m_irasproject.Api.BoxFeatures.PrinterActive == true)
                    && (m_irasproject.AlarmModel.SelectedEvent.RouteCardPresent == true)))
                {
                    ShowPrinterIcon = true;
                }
                else
                {
                    ShowPrinterIcon = false;
                }

                // Starts as false, so the finger icon only appears when one of the cases below
                // applies, and only if operation is possible at all.
                bool showfingericon=false;


                if (m_irasproject.AlarmModel.BedienungMoeglich)
                {
                    if ((m_irasproject.AlarmModel.SelectedEvent.Typ == DeviceType.DEV_GRPMELD) || (m_irasproject.AlarmModel.SelectedEvent.Typ == DeviceType.DEV_GRP))
                    {
                        // For group types, only the whole group qualifies. Example: DEV_GRP with
                        // Melder 0 shows the icon, while DEV_GRP with Melder 3 does not.
                        if (m_irasproject.AlarmModel.SelectedEvent.Melder == 0)
                        {
                            showfingericon = true;
                        }
                    }
                    if ((m_irasproject.AlarmModel.SelectedEvent.Typ == DeviceType.DEV_SENSOR) || (m_irasproject.AlarmModel.SelectedEvent.Typ == DeviceType.DEV_MODUL))
                    {
                        // Sensors and modules qualify only if the box reports single-detector
                        // support and the event has a nonzero device address. The null-conditional
                        // makes missing box features count as no support.
                        if (m_irasproject.AlarmModel.Api.BoxFeatures?.NORASingleDetectorSupport == true && m_irasproject.AlarmModel.SelectedEvent.DeviceAddress != 0)
                            showfingericon = true;
                    }
                }
                // Icons are set while an event is selected; with no selection they are hidden.
                ShowFingerIcon = showfingericon;

            }
            else
            {
                // The chained assignment runs each setter with false, so every visible icon is
                // hidden and its help element is removed from the grid.
                ShowWebCamIcon = ShowAddDocsIcon = ShowPrinterIcon = ShowFingerIcon = false;
            }


            // The revision container is refreshed on every call, whether or not an event is
            // selected, and after all other updates.
            m_revisioncontainer.UiChanged();
        }
    }
}
