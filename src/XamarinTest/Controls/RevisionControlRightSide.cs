/*
 * Builds the right-hand panel of the revision view: a row of image buttons above a paged list of
 * revision items, with overlays for notes, search and range testing. UpdateRevisionButtons reads
 * the project's Api and rebuilds the button row only when one of five watched values has changed
 * since the last call. It then picks the visible buttons from the revision state. Each tap handler
 * passes its action on to the project's AlarmModel or Api, most of them after a confirmation
 * dialog. The list has no items source until ProjectChanged binds it to the parent's current
 * project. removeControls runs before any overlay opens, so only one overlay is shown at a time.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using ZenteRen.Api;
using ZenteRen;
using System.Linq;
using Plugin.Settings;
using ZenteRen.IrasBasicCommon.Utility;

namespace XamarinTest.Controls
{
	class RevisionControlRightSide : Grid
	{
        /// <summary>
        /// Key for both button dictionaries. updateButtonGrid places buttons in the enumeration
        /// order of m_buttonShowstate, not in the order declared here.
        /// </summary>
        enum RevisionButton_e { Start, Continue, Export, ResetBMZ, Pause, Back, Report, Stop, FoxTagRefresh}

        /// <summary>
        /// Overlay controls. Each is added as a child while open and removed on Close or by
        /// removeControls.
        /// </summary>
        NotificationEditControl m_noteEditControl = null;
        SearchInputControl m_searchInputControl = null;
        RangeTestModeControl m_rangeTestModeControl = null;

        /// <summary>
        /// Holds only the buttons that are currently visible. It is rebuilt from scratch by
        /// updateButtonGrid.
        /// </summary>
        Grid m_buttonGrid = null;
        /// <summary>
        /// Shows the project's ShownItems collection, which grows page by page through
        /// ItemAppearing.
        /// </summary>
        ListView m_listviewRevItems = null;

       RevisionControl m_parent = null;
        /// <summary>
        /// Visibility flag per button, guarded by m_buttonshowstatelock. Every enum value gets an
        /// entry in the constructor, so the indexer writes in UpdateRevisionButtons only overwrite
        /// and never add keys.
        /// </summary>
        Dictionary<RevisionButton_e, bool> m_buttonShowstate = null;
        /// <summary>
        /// The view for each button. Report and FoxTagRefresh hold ImgSpinCointainer instances, and
        /// the handlers cast them back to that type to read and set IsBusy.
        /// </summary>
        Dictionary<RevisionButton_e, View> m_buttons = null;

        object m_buttonshowstatelock = new object();

        /// <summary>
        /// Last revision state seen by UpdateRevButtons. It is compared on each update to decide
        /// whether the button row must be rebuilt.
        /// </summary>
        RevisionState m_lastUpdateState = RevisionState.Undef;
        /// <summary>
        /// Kept across searches, so the next search dialog opens prefilled with the last accepted
        /// text.
        /// </summary>
        string m_searchtext = "";

        /// <summary>
        /// These four snapshots and m_lastUpdateState are the values UpdateRevButtons compares
        /// against the Api on each call.
        /// </summary>
        bool m_lastSperreAktiv = false;
        bool m_lastGruppeImTestMode = false;
        bool m_lastFoxTagSendState = false;
        bool m_lastFoxTag = false;

        public RevisionControlRightSide(RevisionControl _parent)
        {
            m_parent = _parent;
 			BackgroundColor = IrasColors.AppBackground;
			VerticalOptions = LayoutOptions.FillAndExpand;
			HorizontalOptions = LayoutOptions.FillAndExpand;

            // Row 0 is a fixed 55 units for the 50-unit button images, and row 1 takes the rest
            // for the list.
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(55, GridUnitType.Absolute) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(90, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // The flag dictionary is created under the same lock that UpdateRevisionButtons and
            // updateButtonGrid take when they read or write it.
            lock (m_buttonshowstatelock)
            {
                m_buttonShowstate = new Dictionary<RevisionButton_e, bool>()
            {
                {RevisionButton_e.Back , false },
                {RevisionButton_e.Continue , false },
                {RevisionButton_e.Start , false },
                {RevisionButton_e.Pause , false },
                {RevisionButton_e.Stop , false },
                {RevisionButton_e.ResetBMZ , false },
                {RevisionButton_e.Export , false },
                {RevisionButton_e.Report , false },
                {RevisionButton_e.FoxTagRefresh, false }
            };
            }

            m_buttons = new Dictionary<RevisionButton_e, View>();

            m_buttonGrid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = IrasColors.GliederungselementBackground};
            m_buttonGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });   

            Image showExportImage = new Image() { HeightRequest = 50, WidthRequest = 50, Source = App.GetResourceIMG("export.png") };
            // Each tap calls the matching handler with this as sender and null event args. None of
            // the handlers read the args.
            showExportImage.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Xamarin.Forms.Command((bt) => { ButtonExport_Clicked(this, null); }) });

            Image showNextImage = new Image() { HeightRequest = 50, WidthRequest = 50, Source = App.GetResourceIMG("next.png") };
            showNextImage.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Xamarin.Forms.Command((bt) => { ButtonStart_Clicked(this, null); }) });

            Image showPlayImage = new Image() { HeightRequest = 50, WidthRequest = 50, Source = App.GetResourceIMG("play.png") };
            showPlayImage.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Xamarin.Forms.Command((bt) => { ButtonContinue_Clicked(this, null); }) });

            Image showPauseImage = new Image() { HeightRequest = 50, WidthRequest = 50, Source = App.GetResourceIMG("pause.png") };
            showPauseImage.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Xamarin.Forms.Command((bt) => { ButtonPause_Clicked(this, null); }) });

            Image showStopImage = new Image() { HeightRequest = 50, WidthRequest = 50, Source = App.GetResourceIMG("stop.png") };
            showStopImage.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Xamarin.Forms.Command((bt) => {Stoptap_Tapped(this, null); }) });

            Image showBackImage = new Image() { HeightRequest = 50, WidthRequest = 50, Source = App.GetResourceIMG("arrowhead_left.png") };
            showBackImage.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Xamarin.Forms.Command((bt) => { ButtonBack_Clicked(this, null); }) });

            Image showResetImage = new Image() { HeightRequest = 50, WidthRequest = 50, Source = App.GetResourceIMG("reset.png") };
            showResetImage.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Xamarin.Forms.Command((bt) => { ButtonReset_Clicked(this, null); }) });

            // The report and FoxTag buttons use ImgSpinCointainer so their IsBusy flag can stop
            // repeated taps while work is running.
            ImgSpinCointainer showReportImage = new ImgSpinCointainer(100) { HeightRequest = 50, WidthRequest = 50, Source = App.GetResourceIMG("white_list.png") };
            showReportImage.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Xamarin.Forms.Command((bt) => { ButtonReport_Clicked(this, null); }) });

            ImgSpinCointainer showFoxTagImage = new ImgSpinCointainer(100) { HeightRequest = 50, WidthRequest = 50, Source = App.GetResourceIMG("foxtag.png") };
            showFoxTagImage.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Xamarin.Forms.Command((bt) => { Foxtagtap_Tapped(this, null); }) });

            
            // Every button view is registered here, but none is placed in m_buttonGrid until
            // UpdateRevisionButtons finds a change and calls updateButtonGrid.
            m_buttons.Add(RevisionButton_e.Start, showNextImage);
            m_buttons.Add(RevisionButton_e.Continue, showPlayImage);
            m_buttons.Add(RevisionButton_e.ResetBMZ, showResetImage);
            m_buttons.Add(RevisionButton_e.Back, showBackImage);
            m_buttons.Add(RevisionButton_e.Pause, showPauseImage);
            m_buttons.Add(RevisionButton_e.Stop, showStopImage);
            m_buttons.Add(RevisionButton_e.Export, showExportImage);
            m_buttons.Add(RevisionButton_e.Report, showReportImage);
            m_buttons.Add(RevisionButton_e.FoxTagRefresh,showFoxTagImage);

            // A RowHeight of -1 together with HasUnevenRows lets each RevItemListCell size itself.
            m_listviewRevItems = new ListView(GlobalSettings.ListViewCachingStrategy)
            {
                RowHeight = -1,
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(typeof(RevItemListCell)),
                BackgroundColor = IrasColors.GliederungselementBackground 
            };

            // Drives the incremental loading of ShownItems.
            m_listviewRevItems.ItemAppearing += M_listviewRevItems_ItemAppearing;

            Children.Add(m_buttonGrid, 0, 0);

            // The arguments follow the column, row order used in updateButtonGrid, so the list
            // goes into row 1 below the buttons.
            Help.CreateHelper(this, m_listviewRevItems, "Rev_itemlist", 0, 1, 1, 1);
        }

        /// <summary>
        /// Must run whenever the parent switches projects, before the list or the buttons are used
        /// with the new project.
        /// </summary>
        public void ProjectChanged()
        {
            // Setting a state different from the initial Undef makes the next UpdateRevButtons
            // call report a change and rebuild the buttons, unless the Api itself reports None.
            m_lastUpdateState = RevisionState.None;
            // An open overlay and the range-test control belong to the previous project.
            removeControls();
            // Dropping the reference makes the next StartMultiSelect create a fresh range-test
            // control for the new project.
            m_rangeTestModeControl = null;
            m_listviewRevItems.ItemsSource = m_parent.Project.Api.OberservableRevisionItems.ShownItems;
        }

        /// <summary>
        /// Loads the next page when the last shown item scrolls into view. Paging applies only once
        /// at least ItemsPerStep items are shown. For example, with ItemsPerStep 50 and 50 shown,
        /// item 50 appearing calls AddMore, while with only 30 shown nothing is requested.
        /// </summary>
        private void M_listviewRevItems_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (e.Item != null && m_parent.Project.Api.OberservableRevisionItems.ShownItems.Count >= m_parent.Project.Api.OberservableRevisionItems.ItemsPerStep)
            {
                // Items are matched by ID against the last entry of ShownItems, so only the final
                // row triggers AddMore.
                if ((e.Item as RevItemElement).ID == m_parent.Project.Api.OberservableRevisionItems.ShownItems[m_parent.Project.Api.OberservableRevisionItems.ShownItems.Count - 1].ID)
                    m_parent.Project.Api.OberservableRevisionItems.AddMore();
            }
        }

        /// <summary>
        /// Resends untransmitted events to FoxTag after a yes from the user. Taps are ignored while
        /// the spinner is busy. UpdateRevisionButtons sets that busy flag from the Api's
        /// FoxTagSendState.
        /// </summary>
        async void Foxtagtap_Tapped(object sender, EventArgs e)
        {
            if (!(m_buttons[RevisionButton_e.FoxTagRefresh] as ImgSpinCointainer).IsBusy)
            {
                if (await IRASMainPage.Instance.DisplayAlert(Txt.Get(Text.Achtung), "Nicht übertragene Ereignisse erneut zu Foxtag übertragen?", Txt.Get(Text.DialogButtonJa), Txt.Get(Text.DialogButtonAbbrechen)))
                {
                    Dictionary<string, string> dict = new Dictionary<string, string>();
                    // The command takes no parameters, so an empty dictionary is passed.
                    await m_parent.Project.Api.ExecuteFoxTagCommand("SENDE_FOXTAG_REVEVENTS", "FD", dict);
                }
            }
        }

        /// <summary>
        /// Opens the checklist page for the current revision. IsBusy blocks repeat taps, and the
        /// finally block clears it again whether loading succeeds, fails or the dialog is answered
        /// either way.
        /// </summary>
        async void ButtonReport_Clicked(object sender, EventArgs e)
        {
            if (!(m_buttons[RevisionButton_e.Report] as ImgSpinCointainer).IsBusy)
            {
                try
                {
                    (m_buttons[RevisionButton_e.Report] as ImgSpinCointainer).IsBusy = true;
                    // The project is captured once, so every later await in this handler works on
                    // the same project even if the parent switches.
                    IrasProject currentproject = m_parent.Project;
                    // The first fetch passes false. The second fetch below passes true and runs
                    // only after the user agrees to load a prefilled list.
                    string checklist = await currentproject.Api.GetChecklist(currentproject.Api.RevisionPollID.ToString(), currentproject.Api.BoxFeatures.ChecklistSign, false);
                    // The prefill offer is skipped when RevisionPollID is 1, and it is only made
                    // when the fetched checklist parses as empty.
                    if (currentproject.Api.RevisionPollID != 1 && PrueflistenPage.PrueflisteIsEmpty(PrueflistenPage.GetPruefliste(checklist)))
                    {
                        bool loadfromhistory = await IRASMainPage.Instance.DisplayAlert(Txt.Get(Text.Achtung), Txt.Get(Text.PrefilledChecklist), Txt.Get(Text.DialogButtonJa), Txt.Get(Text.DialogButtonNein));
                        if (loadfromhistory)
                        {
                            checklist = await currentproject.Api.GetChecklist(currentproject.Api.RevisionPollID.ToString(), currentproject.Api.BoxFeatures.ChecklistSign, true);
                        }
                    }
                    // The same poll ID used for fetching is handed to the page.
                    await IRASMainPage.Instance.Navigation.PushAsync(new PrueflistenPage(checklist, currentproject.Api, currentproject.Api.RevisionPollID.ToString()));
                }
                catch (Exception ex)
                {
                    // Any failure in fetching or navigating is logged and shown as a generic
                    // checklist-open error.
                    ZenteRen.IrasBasicCommon.Utility.Systemtools.ConsoleWriteLine(ex.ToString());
                    await IRASMainPage.Instance.DisplayAlert(Txt.Get(Text.Achtung), Txt.Get(Text.ChecklistOpenError), Txt.Get(Text.Ok));
                }
                finally
                {
                    (m_buttons[RevisionButton_e.Report] as ImgSpinCointainer).IsBusy = false;
                }
            }
        }

        /// <summary>
        /// When the box supports revision history and the Api is in Events mode, this switches it
        /// to History mode. In every case it then asks the parent container to refresh its content.
        /// </summary>
        void ButtonBack_Clicked(object sender, EventArgs e)
        {
            if (m_parent.Project.Api.BoxFeatures.HasRevisionHistory())
            {
                if (m_parent.Project.Api.Requesttype == RevisionRequestType_e.Events)
                    m_parent.Project.Api.SetRevisionPollMode(RevisionRequestType_e.History);
            }

            m_parent.Container.updateContent();
        }

        /// <summary>
        /// Passes the current RevisionPollID to the project's export.
        /// </summary>
        async void ButtonExport_Clicked(object sender, EventArgs e)
        {
            m_parent.Project.ExportRevisionDoc(m_parent.Project.Api.RevisionPollID);
        }

        /// <summary>
        /// Starts a new revision only after confirmation. The warning text depends on whether the
        /// box supports revision history.
        /// </summary>
        async void ButtonStart_Clicked(object sender, EventArgs e)
        {
            string warning = "";
            if (!m_parent.Project.Api.BoxFeatures.HasRevisionHistory())
            {
                warning = Txt.Get(Text.DialogNeueWartungWarnungApiAlt);
            }
            else
            {
                warning = Txt.Get(Text.DialogNeueWartungWarnung);
            }

            if (await IRASMainPage.Instance.DisplayAlert(Txt.Get(Text.Achtung), warning, Txt.Get(Text.DialogButtonJa), Txt.Get(Text.DialogButtonNein)))
                m_parent.Project.AlarmModel.revisionStart();
        }

        /// <summary>
        /// Resumes the revision without a confirmation dialog.
        /// </summary>
        void ButtonContinue_Clicked(object sender, EventArgs e)
        {
            m_parent.Project.AlarmModel.revisionContinue();
        }

        /// <summary>
        /// After confirmation, sends the reset command for the control panel with fixed parameters.
        /// </summary>
        async void ButtonReset_Clicked(object sender, EventArgs e)
        {
            if (await IRASMainPage.Instance.DisplayAlert(Txt.Get(Text.Achtung), Txt.Get(Text.RevBMZRuecksetzenBedienWarnung), Txt.Get(Text.DialogButtonJa), Txt.Get(Text.DialogButtonNein)))
            {
                // Formatting 1 with "00" gives "01" for the BMZ field. Gruppe and Melder are sent
                // as all zeros.
                int bmz = 1;
                Dictionary<string, string> dict = new Dictionary<string, string>() {
                { "BMZ", string.Format("{0}", bmz.ToString("00")) },
                {"GRUPPE", "00000000" },
                {"MELDER", "00"},
                {"TYPE", "AC"}
            };
                await m_parent.Project.Api.ExecuteCommand("BEF_ZENTRALE_RUECKSETZEN", "03", dict);
            }
        }

        /// <summary>
        /// Pause is allowed when there is no end state, RevisionEndWith is 0, or no item has
        /// RevFeuer set with a Melder above 0. For example, one item with RevFeuer and Melder 3
        /// under RevisionEndWith 1 blocks the pause and shows a message instead.
        /// </summary>
        void ButtonPause_Clicked(object sender, EventArgs e)
        {
            if (m_parent.Project.Api._EndState == null || m_parent.Project.Api._EndState.RevisionEndWith == 0 || m_parent.Project.Api.OverViewManager.Gruppen.RevItemList.Count(x => x.RevFeuer && x.Melder > 0) == 0)
                m_parent.Project.AlarmModel.revisionPause();
            else
                IRASMainPage.Instance.DisplayAlert(Txt.Get(Text.Achtung), Txt.Get(Text.WartungPauseNurOhneTestfeuer), Txt.Get(Text.Ok));
        }

        /// <summary>
        /// Ends the revision only after the user confirms.
        /// </summary>
        async void Stoptap_Tapped(object sender, EventArgs e)
        {
            if (await IRASMainPage.Instance.DisplayAlert(Txt.Get(Text.Achtung), Txt.Get(Text.WartungWirklichAbschliessen), Txt.Get(Text.DialogButtonJa), Txt.Get(Text.DialogButtonNein)))
                m_parent.Project.AlarmModel.revisionStop();
        }

        /// <summary>
        /// Rebuilds the button row with one equal star-width column per visible button. Visible
        /// buttons fill those columns left to right. With four visible buttons, there are four
        /// columns, each taking a quarter of the width.
        /// </summary>
        void updateButtonGrid()
        {
           int visiblecount =  m_buttonShowstate.Count(x => x.Value == true);

            m_buttonGrid.ColumnDefinitions.Clear();
            m_buttonGrid.Children.Clear();
                
            for(int i = 0;i < visiblecount;i++)
            {
                m_buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });   
            }

            int column = 0;

            lock (m_buttonshowstatelock)
            {
                foreach (KeyValuePair<RevisionButton_e, bool> v in m_buttonShowstate)
                {
                    if (v.Value == true)
                        Help.CreateHelper(m_buttonGrid, m_buttons[v.Key], "RevisionRightButtons", column++, 0, 1, 1);
                }
            }
        }

        /// <summary>
        /// The change detector for the button row. When any of the five watched values differs from
        /// its snapshot, it stores all five and returns true. Calling it updates the snapshots, so
        /// a second call with unchanged values returns false.
        /// </summary>
        bool UpdateRevButtons()
        {
            RevisionState currentstate = m_parent.Project.Api.GetRevisionState();
            bool sperreaktiv = m_parent.Project.Api.bo5SekundenAnzeigeSperreAktiv();
            bool gruppeImTestMode = m_parent.Project.Api.boGruppeImTestMode();
            bool foxtagsendstate = m_parent.Project.Api.FoxTagSendState;
            bool foxtagConfi = m_parent.Project.Api.BoxFeatures.FoxTag;

            
            // The Display-lock and test-mode flags count here because they control whether Pause
            // and Stop are offered while running.
            if (currentstate != m_lastUpdateState || gruppeImTestMode != m_lastGruppeImTestMode || sperreaktiv != m_lastSperreAktiv 
                || foxtagsendstate != m_lastFoxTagSendState || foxtagConfi != m_lastFoxTag)
            {
                m_lastFoxTagSendState= foxtagsendstate;
                m_lastUpdateState = currentstate;
                m_lastGruppeImTestMode = gruppeImTestMode;
                m_lastSperreAktiv = sperreaktiv;
                m_lastFoxTag = foxtagConfi;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the visibility flags for the current revision state and lays the row out again, but
        /// only when UpdateRevButtons reports a change. The lock covers both the flag writes and
        /// the layout.
        /// </summary>
        public void UpdateRevisionButtons()
        {
            lock (m_buttonshowstatelock)
            {

                if (UpdateRevButtons())
                {
                    // The state is read again from the Api, so the switch uses its current value
                    // rather than the snapshot.
                    RevisionState currentstate = m_parent.Project.Api.GetRevisionState();

                    // A state without a case here, such as None, leaves every flag as it was, but
                    // the grid is still rebuilt below.
                    switch (currentstate)
                    {
                        // While paused, the user can start a new revision or continue the current
                        // one. Stop and Back depend on history support, Report on checklist
                        // support and FoxTag on that feature.
                        case RevisionState.Paused:
                            {
                                m_buttonShowstate[RevisionButton_e.Start] = true;
                                m_buttonShowstate[RevisionButton_e.Continue] = true;
                                m_buttonShowstate[RevisionButton_e.Export] = true;
                                m_buttonShowstate[RevisionButton_e.ResetBMZ] = false;
                                m_buttonShowstate[RevisionButton_e.Pause] = false;
                                m_buttonShowstate[RevisionButton_e.Stop] = m_parent.Project.Api.BoxFeatures.HasRevisionHistory();
                                m_buttonShowstate[RevisionButton_e.Report] = m_parent.Project.Api.BoxFeatures.Checklist;
                                m_buttonShowstate[RevisionButton_e.Back] = m_parent.Project.Api.BoxFeatures.HasRevisionHistory();
                                m_buttonShowstate[RevisionButton_e.FoxTagRefresh] = m_parent.Project.Api.BoxFeatures.FoxTag;
                                (m_buttons[RevisionButton_e.FoxTagRefresh] as ImgSpinCointainer).IsBusy = m_parent.Project.Api.FoxTagSendState;
                            }
                            break;
                        // While running, Start and Continue are hidden. Reset shows only on boxes
                        // where _boIsWartungsBox is set.
                        case RevisionState.Running:
                            {
                                m_buttonShowstate[RevisionButton_e.Start] = false;
                                m_buttonShowstate[RevisionButton_e.Continue] = false;
                                bool showpausestop = false;

                                // Pause and Stop show only when the display lock is off. In
                                // addition, either no group may be in test mode, or the end-state
                                // rule must not apply (no end state, or RevisionEndWith 0).
                                if (!m_parent.Project.Api.bo5SekundenAnzeigeSperreAktiv())
                                {
                                    if (!m_parent.Project.Api.boGruppeImTestMode() || m_parent.Project.Api._EndState == null || m_parent.Project.Api._EndState.RevisionEndWith == 0)
                                    {
                                        showpausestop = true;
                                    }
                                }

                                m_buttonShowstate[RevisionButton_e.Export] = true;
                                m_buttonShowstate[RevisionButton_e.ResetBMZ] = m_parent.Project.Api._boIsWartungsBox;
                                m_buttonShowstate[RevisionButton_e.Pause] = showpausestop;
                                m_buttonShowstate[RevisionButton_e.Stop] = showpausestop;
                                m_buttonShowstate[RevisionButton_e.Report] = m_parent.Project.Api.BoxFeatures.Checklist;
                                m_buttonShowstate[RevisionButton_e.Back] = m_parent.Project.Api.BoxFeatures.HasRevisionHistory();
                                m_buttonShowstate[RevisionButton_e.FoxTagRefresh] = m_parent.Project.Api.BoxFeatures.FoxTag;
                                (m_buttons[RevisionButton_e.FoxTagRefresh] as ImgSpinCointainer).IsBusy = m_parent.Project.Api.FoxTagSendState;
                            }
                            break;
                        // A finished revision offers only Export, plus Report and Back where the
                        // box supports them. The FoxTag busy flag is left unchanged here.
                        case RevisionState.Finished:
                            {
                                m_buttonShowstate[RevisionButton_e.Start] = false;
                                m_buttonShowstate[RevisionButton_e.Continue] = false;
                                m_buttonShowstate[RevisionButton_e.Pause] = false;
                                m_buttonShowstate[RevisionButton_e.ResetBMZ] = false;
                                m_buttonShowstate[RevisionButton_e.Stop] = false;
                                m_buttonShowstate[RevisionButton_e.Export] = true;
                                m_buttonShowstate[RevisionButton_e.Report] = m_parent.Project.Api.BoxFeatures.Checklist;
                                m_buttonShowstate[RevisionButton_e.Back] = m_parent.Project.Api.BoxFeatures.HasRevisionHistory();
                                m_buttonShowstate[RevisionButton_e.FoxTagRefresh] = false;
                            }
                            break;
                        // With an undefined state, every button is hidden and the row ends up with
                        // no columns.
                        case RevisionState.Undef:
                            {
                                m_buttonShowstate[RevisionButton_e.Start] = false;
                                m_buttonShowstate[RevisionButton_e.Continue] = false;
                                m_buttonShowstate[RevisionButton_e.Pause] = false;
                                m_buttonShowstate[RevisionButton_e.Stop] = false;
                                m_buttonShowstate[RevisionButton_e.ResetBMZ] = false;
                                m_buttonShowstate[RevisionButton_e.Export] = false;
                                m_buttonShowstate[RevisionButton_e.Report] = false;
                                m_buttonShowstate[RevisionButton_e.Back] = false;
                                m_buttonShowstate[RevisionButton_e.FoxTagRefresh] = false;
                            }
                            break;
                    }

                    updateButtonGrid();
                }
            }
        }

        /// <summary>
        /// Detaches any open overlay before another opens or the project changes. The control
        /// objects are kept; only their place in Children is removed.
        /// </summary>
        void removeControls()
        {
            if (m_searchInputControl != null && Children.Contains(m_searchInputControl))
                Children.Remove(m_searchInputControl);

            if (m_noteEditControl != null && Children.Contains(m_noteEditControl))
                Children.Remove(m_noteEditControl);

            if (m_rangeTestModeControl != null && Children.Contains(m_rangeTestModeControl))
                Children.Remove(m_rangeTestModeControl);
        }

        /// <summary>
        /// Opens the note editor for one item. It also tells the editor whether a test fire is
        /// active among the relevant items.
        /// </summary>
        public void OpenNoteDialog(IRevItem _item)
        {
            removeControls();

            IRevItem anytest = null;

            // With no end state, or EinzelTestModeWirktAufAlle at 0, only items in the same BMZ
            // and Gruppe as _item count. Otherwise any item in the list counts.
            if(m_parent.Project.Api._EndState == null || m_parent.Project.Api._EndState.EinzelTestModeWirktAufAlle == 0)
            {
                anytest = m_parent.Project.Api.OverViewManager.Gruppen.RevItemList.Where(x => x.BMZ == _item.BMZ && x.Gruppe == _item.Gruppe && x.RevFeuer && x.Melder > 0 ).FirstOrDefault();
            }
            else
            {
                 anytest = m_parent.Project.Api.OverViewManager.Gruppen.RevItemList.Where(x =>  x.RevFeuer && x.Melder > 0  ).FirstOrDefault();
            }



            // A new editor is created for every open, and each one gets its own Close
            // subscription.
            m_noteEditControl = new NotificationEditControl(_item.BMZ, _item.Gruppe, _item.Melder, _item.Typ, m_parent.Project, _item, anytest != null);
            m_noteEditControl.Close += M_noteEditControl_Close;

            this.AddChild( m_noteEditControl, 0, 0, 2, 1);
        }

        /// <summary>
        /// Removes the editor from the panel. The control object stays referenced until the next
        /// OpenNoteDialog replaces it.
        /// </summary>
        private void M_noteEditControl_Close(object sender, EventArgs e)
        {
            Children.Remove(m_noteEditControl);
        }

        private void M_rangeTestModeControl_Close(object sender, EventArgs e)
        {
            Children.Remove(m_rangeTestModeControl);
        }

        /// <summary>
        /// Opens the search overlay prefilled with the last accepted search text.
        /// </summary>
        public void StartSearch()
        {
            removeControls();

            m_searchInputControl = new SearchInputControl(m_searchtext);
            m_searchInputControl.Close += M_searchInputControl_Close;

            this.AddChild( m_searchInputControl, 0, 0, 2, 1);
        }

        /// <summary>
        /// Only an OK result stores the new text and searches. A cancel leaves the previous text in
        /// place. The overlay is removed in both cases.
        /// </summary>
        private void M_searchInputControl_Close(object sender, EventArgs e)
        {
            if (m_searchInputControl.OKPressed)
            {
                m_searchtext = m_searchInputControl.Result;

                try
                {
                    // Null or empty text skips the search, but it is still stored, so the next
                    // dialog opens empty.
                    if (m_searchtext != null && m_searchtext != "")
                    {
                        // The match is a case-insensitive substring test on SummaryText or, when
                        // present, Details. For example, "melder" matches a summary of "Melder 3
                        // Gruppe 12".
                        List<EventInfo> results = m_parent.LeftSide.OverviewSource.EventInfoList.Where(x => x.SummaryText.ToLower().Contains(m_searchtext.ToLower()) || (x.Details != null && x.Details.ToLower().Contains(m_searchtext.ToLower()))).ToList();

                        // Only the first match is shown. With no match nothing happens, and any
                        // exception during the search is swallowed.
                        if (results.Count > 0)
                        {
                            m_parent.LeftSide.ShowSearch(results[0]);
                        }
                    }
                }
                catch
                {

                }
            }

            Children.Remove(m_searchInputControl);
        }

        /// <summary>
        /// Opens the range-test overlay after closing any other overlay.
        /// </summary>
        public void StartMultiSelect()
        {
            removeControls();

            // The range-test control is created once per project and reused, so its state and the
            // single Close subscription survive reopening.
            if (m_rangeTestModeControl == null)
            {
                // Created once per project and reused, so its state and its single Close
                // subscription survive reopening. ProjectChanged clears it.
                m_rangeTestModeControl = new RangeTestModeControl(m_parent.Project);
                m_rangeTestModeControl.Close += M_rangeTestModeControl_Close;
            }

            this.AddChild(m_rangeTestModeControl, 0, 0, 2, 1);
        }

    }
}
