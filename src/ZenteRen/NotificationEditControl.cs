/*
 * Edits the revision note of one element, picked by bmz, zone, det and typ, inside a header page
 * that offers docs, save, delete and close actions. The constructor sizes a grid from the device
 * type, the box features and the revision state, fills its rows in order, then starts LoadData.
 * LoadData shows the note cached on m_revitem at once, replaces it with the note fetched from the
 * Api, and only then wires save and delete. Save copies the view into m_note with updateFromView,
 * sends it, mirrors the result onto m_revitem, may switch test mode, and raises Close. Delete and
 * the erfolgreich button also read m_note, so both rely on LoadData having set it first.
 */
using ZenteRen.Api;
using ZenteRen.Db;
using RestSharp;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Xamarin.Forms;

namespace ZenteRen
{
    /// <summary>
    /// A Grid holding one star row and column that the header page fills entirely; all editing
    /// widgets live in m_notificationgrid inside the header page's scroll view.
    /// </summary>
    class NotificationEditControl : Grid
    {
        /// <summary>
        /// Raised on abort, after a confirmed delete and after every save, so the host can remove
        /// the control.
        /// </summary>
        public event EventHandler Close;

        /// <summary>
        /// Set by XamarinFormCommon.addLine through ref when the editor row is built; it is
        /// assigned only after the early return for typ 65535.
        /// </summary>
        MyEditor m_notiz;
        /// <summary>
        /// The two flag switches are assigned by addSwitch only for non DEV_AE items and stay null
        /// otherwise, which is why updateFromView checks them for null.
        /// </summary>
        Switch m_konnteNichtGeprueftWerden;
        Switch m_laufkarteAktualisieren;
        /// <summary>
        /// Created only when the test mode switch row is built, so every test mode step checks it
        /// for null first.
        /// </summary>
        Switch m_testmode;
        Label m_controlResult;

        Grid m_notificationgrid;

        /// <summary>
        /// Null until LoadData runs, then replaced by the Api result; save and delete write the
        /// view's values into this object before sending it.
        /// </summary>
        Note m_note;
        IrasProject m_project;
        /// <summary>
        /// Optional; when it is an IOverViewCell the control also shows a route card image and the
        /// overview details in the title.
        /// </summary>
        IRevItem m_revitem;

        /// <summary>
        /// m_ansteuern exists only for DEV_AE on boxes with SupportAnsteuern; m_erfolgreich exists
        /// for every DEV_AE item.
        /// </summary>
        Button m_ansteuern, m_erfolgreich;

        XamarinFormsHeaderScrollPage m_headerpage;

        /// <summary>
        /// Filled by LoadRouteCard; the docs action and the image tap do nothing while it is still
        /// null.
        /// </summary>
        EventInfoDetail m_evdetail;

        XamarinTest.ImageClassUsed m_image;

        const int SEPERATORSIZE=1;

        /// <summary>
        /// These identify the element for GetNoteAsync; saving instead uses the ids stored in
        /// m_note.
        /// </summary>
        int m_bmz, m_det, m_typ;
        long m_zone;

        public NotificationEditControl(int _bmz, long _zone, int _det, int _typ, IrasProject _proj, IRevItem _revitem=null, bool _elemtnInFeuer =false)
        {
            m_bmz = _bmz;
            m_zone = _zone;
            m_det = _det;
            m_typ = _typ;
            m_project = _proj;
            m_revitem = _revitem;

            this.RowSpacing = 0;
            this.ColumnSpacing = 0;

            // Subscribing here lets the erfolgreich button follow ControlActivated changes after
            // the view is built.
            if(m_revitem is INotifyPropertyChanged)
            {
                (m_revitem as INotifyPropertyChanged).PropertyChanged += Revitem_PropertyChanged;
            }

            this.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.0, GridUnitType.Star) });
            this.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1.0, GridUnitType.Star) });

            this.VerticalOptions = LayoutOptions.FillAndExpand;

            Color textcolor = (Color)UniColor.RGB(0, 0, 0);



            // ShowDocs starts false and is switched on by LoadRouteCard only when the event detail
            // lists additional documents.
            m_headerpage = new XamarinFormsHeaderScrollPage("", "NoteEdit_docs", "NoteEdit_save", "NoteEdit_delete", "NoteEdit_close");
            this.Children.Add(m_headerpage);
            m_headerpage.EventHandlerAbort += M_headerpage_Abort;
            m_headerpage.BackgroundColor = IrasColors.GliederungselementBackground;
            m_headerpage.ShowDocs = false;
            m_headerpage.EventHandlerDocs += M_headerpage_EventHandlerDocs;
            // For typ 65535 the page shows only a red notice with save and delete hidden, and
            // returns before the grid is built or LoadData runs, so m_notiz and m_note stay null.
            if (_typ == 65535)
            {
                m_headerpage.ScrollView.Content = new Label()
                {
                    Text = "Dieses Element wurde lokal von der App generiert. Um Notizen zu verwalten legen Sie bitte das Element auf ihrer Box an.",
                    TextColor = Color.Red,
                    FontSize = XamarinFormCommon.NormalFont.FontSize
                };
                m_headerpage.ShowDelete = false;
                m_headerpage.ShowSave = false;
                return;
            }


            // Two equal star columns let the route card image span both columns at full width.
            m_notificationgrid = new Grid()
            {
                RowSpacing = 3,
                ColumnSpacing = 3
            };

            m_notificationgrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.0, GridUnitType.Star) });
            m_notificationgrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.0, GridUnitType.Star) });
            // Row 0 is the 1 unit separator and row 1 the 100 unit high note editor; every layout
            // needs both.
            m_notificationgrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1.0, GridUnitType.Absolute) });
            m_notificationgrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(100.0, GridUnitType.Absolute) });

            // Rows 2 to 5 are separator, two flag switches and separator. The three extra rows for
            // a zone (det 0) on a maintenance box, or in secure state, hold the test mode line or
            // its warning. Only one of them is filled, which the Auto height makes collapse.
            if (_typ != (int)DeviceType.DEV_AE)
            {
                m_notificationgrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1.0, GridUnitType.Absolute) });
                m_notificationgrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1.0, GridUnitType.Auto) });
                m_notificationgrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1.0, GridUnitType.Auto) });
                m_notificationgrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1.0, GridUnitType.Absolute) });

                if ((_det == 0 && m_project.Api._boIsWartungsBox) || m_project.Api.SecureState)
                {
                    m_notificationgrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1.0, GridUnitType.Auto) });
                    m_notificationgrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1.0, GridUnitType.Absolute) });
                    m_notificationgrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1.0, GridUnitType.Auto) });
                }
            }
            else
            {
                // For DEV_AE the rows are a separator and the optional ansteuern button, then a
                // separator and the erfolgreich button, in absolute and auto pairs.
                if (m_project.Api.BoxFeatures.SupportAnsteuern)
                {
                    m_notificationgrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1.0, GridUnitType.Absolute) });
                    m_notificationgrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1.0, GridUnitType.Auto) });
                }

                m_notificationgrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1.0, GridUnitType.Absolute) });
                m_notificationgrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1.0, GridUnitType.Auto) });
            }

            // The last separator and image rows go last, because the image is added after all
            // other rows.
            if (m_revitem is IOverViewCell)
            {
                m_notificationgrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1.0, GridUnitType.Absolute) });
                m_notificationgrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1.0, GridUnitType.Auto) });
            }

            m_headerpage.VerticalOptions = LayoutOptions.FillAndExpand;
            m_headerpage.ScrollView.Content = m_notificationgrid;
            m_headerpage.UseScrollView = true;

            // c is the next free row and each create or add call uses one via c++, so the calls
            // below must match the definitions above; for DEV_AE with SupportAnsteuern, rows 2 to
            // 5 receive separator, ansteuern button, separator and erfolgreich button, matching
            // absolute, auto, absolute and auto.
            int c = 0;


            XamarinFormCommon.createSeperator(this.m_notificationgrid, c++);
            XamarinFormCommon.addLine(this.m_notificationgrid, Txt.Get(Text.DialogRevisionNotiz), "NoteEdit_editornote", XamarinFormCommon.NormalFont, textcolor, ref this.m_notiz, c++);

            XamarinFormCommon.createSeperator(this.m_notificationgrid, c++);
            if (_typ != (int)DeviceType.DEV_AE)
            {
                XamarinFormCommon.addSwitch(this.m_notificationgrid, Txt.Get(Text.DialogRevisionKonnteNichtGeprueftWerden), XamarinFormCommon.NormalFont, textcolor, ref this.m_konnteNichtGeprueftWerden, "NoteEdit_switchflag", c++);
                XamarinFormCommon.addSwitch(this.m_notificationgrid, Txt.Get(Text.DialogRevisionLaufkarteAktualisieren), XamarinFormCommon.NormalFont, textcolor, ref this.m_laufkarteAktualisieren, "NoteEdit_switchflag", c++);
                XamarinFormCommon.createSeperator(this.m_notificationgrid, c++);


                // The test mode switch appears only for a zone above 0 with det 0 while the
                // revision is Running on a Wartungsbox outside secure state; otherwise at most one
                // red notice takes its row.
                if (_zone > 0 && _det == 0 && m_project.Api.GetRevisionState() == RevisionState.Running && m_project.Api._boIsWartungsBox && !m_project.Api.SecureState)
                {
                    // When test mode is already active, an element in fire whose end state has a
                    // nonzero TestModeEndWith gets a warning instead of a switch;
                    // EinzelTestModeWirktAufAlle picks which warning text.
                    if (m_revitem != null && m_revitem.boTestModeAktiv)
                    {
                        //Cleared sa if a detector 0 is dected to be in fire, can't be cleared via indicator
                        if (!_elemtnInFeuer || m_project.Api._EndState == null || m_project.Api._EndState.TestModeEndWith == 0)
                        {
                            XamarinFormCommon.addSwitch(this.m_notificationgrid, Txt.Get(Text.GruppeTestmode), XamarinFormCommon.NormalFont, textcolor, ref this.m_testmode, "NoteEdit_switchtestmode", c++);
                        }
                        else if (m_project.Api._EndState.EinzelTestModeWirktAufAlle == 0)
                        {
                            XamarinFormCommon.addSpanLine(this.m_notificationgrid, Txt.Get(Text.elementsInTestFire), XamarinFormCommon.NormalFont, Color.Red, c++);
                        }
                        else
                        {
                            XamarinFormCommon.addSpanLine(this.m_notificationgrid, Txt.Get(Text.elementsInTestFirePanel), XamarinFormCommon.NormalFont, Color.Red, c++);
                        }
                    }
                    else
                    {
                        XamarinFormCommon.addSwitch(this.m_notificationgrid, Txt.Get(Text.GruppeTestmode), XamarinFormCommon.NormalFont, textcolor, ref this.m_testmode, "NoteEdit_switchtestmode", c++);
                    }
                }
                else if (m_project.Api.SecureState)
                {
                    XamarinFormCommon.addSpanLine(this.m_notificationgrid, Txt.Get(Text.isSecureStateOn), XamarinFormCommon.NormalFont, Color.Red, c++);
                }
                else if (_zone > 0 && _det == 0 && m_project.Api.GetRevisionState() != RevisionState.Running && m_project.Api._boIsWartungsBox)
                {
                    XamarinFormCommon.addSpanLine(this.m_notificationgrid, Txt.Get(Text.noMaintanenceActive), XamarinFormCommon.NormalFont, Color.Red, c++);
                }
            }
            else
            {
                if (m_project.Api.BoxFeatures.SupportAnsteuern)
                {
                    // Its IsEnabled is set later in updateViewFromNote from
                    // AlarmModel.BedienungMoeglich.
                    m_ansteuern = XamarinFormCommon.addButton(this.m_notificationgrid, "Steuergruppe ansteuern", "buttonansteuern", XamarinFormCommon.NormalFont, c++);
                    XamarinFormCommon.createSeperator(this.m_notificationgrid, c++);
                }

                // Its enabled state follows the same ControlActivated and CUCheckState rule in
                // updateViewFromNote and Revitem_PropertyChanged.
                m_erfolgreich = XamarinFormCommon.addButton(this.m_notificationgrid, "Erfolgreich angesteuert", "buttonansteuernerfolgreich", XamarinFormCommon.NormalFont, c++);
                m_erfolgreich.Clicked += M_erfolgreich_Clicked;
            }

            if (m_revitem is IOverViewCell)
            {
                XamarinFormCommon.createSeperator(this.m_notificationgrid, c++);



                // The image spans both grid columns; tapping it opens the document of m_evdetail
                // through AlarmModel.
                m_image = new XamarinTest.ImageClassUsed() { HeightRequest = 500 };
                TapGestureRecognizer tgr = new TapGestureRecognizer();
                tgr.Tapped += Tgrimg_Tapped;
                m_image.GestureRecognizers.Add(tgr);
                this.m_notificationgrid.AddChild(m_image, c++, 0, 1, 2);
            }

            // LoadData is async void, so the constructor returns before any note data has arrived.
            LoadData();


        }

        /// <summary>
        /// Enabled when CUCheckState is off, or when it is on and ControlActivated is true; with
        /// CUCheckState true and ControlActivated false the button is disabled.
        /// </summary>
        private void Revitem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(m_revitem.ControlActivated) && m_erfolgreich != null && m_project != null)
            {
                m_erfolgreich.IsEnabled = (m_revitem.ControlActivated && m_project.Api.BoxFeatures.CUCheckState) || !m_project.Api.BoxFeatures.CUCheckState;
            }
        }

        /// <summary>
        /// Opens the additional documents of the loaded event detail; the action is only visible
        /// after LoadRouteCard has found documents.
        /// </summary>
        private async void M_headerpage_EventHandlerDocs(object sender, EventArgs e)
        {

            if (m_project != null)
            {
                if (m_evdetail != null)
                {
                    await m_project.OpenAddDoc(m_evdetail);
                }

            }

        }

        private async void Tgrimg_Tapped(object sender, EventArgs e)
        {
            if (m_project != null && m_project.Api != null && m_evdetail != null)
            {
                await m_project.AlarmModel.OpenDocument(m_evdetail);
            }
        }

        /// <summary>
        /// Runs fire and forget from LoadData. A url of "N/A" skips everything, so no picture,
        /// detail or docs action appears; otherwise it loads the detail, its picture through
        /// Database.GetFileAsync and, if uncached, the overview details.
        /// </summary>
        private async void LoadRouteCard(EventInfo _ev, IrasProject _project)
        {
            string url = await _project.Api.GetPicUrlForEventAsync(_ev);
            if (!url.Equals("N/A"))
            {
                m_evdetail = await _project.Api.GetEventInfoDetailAsync(_ev);
                var pic = await Database.GetFileAsync(_project, m_evdetail.MediaKey, true, url);
                if (pic!= null && pic.Data != null && pic.Data.Length > 0)
                {
                    // FromStream takes a factory, so each read of the source gets a fresh
                    // MemoryStream over the same bytes.
                    m_image.Source = ImageSource.FromStream(() => new MemoryStream(pic.Data));
                }
                if (!m_evdetail.DBCachedDetails)
                {
                    await _project.AlarmModel.GetOverViewDetailsTask(m_evdetail);
                }

                // The docs action appears only after the detail is loaded and lists at least one
                // additional document.
                if (m_evdetail.AddDocuments != null && m_evdetail.AddDocuments.Count > 0)
                {
                    m_headerpage.ShowDocs = true;
                }
            }

        }

        /// <summary>
        /// Asks for confirmation naming the element from m_note, and only on yes calls SetTestState
        /// with the item's MediaKey; the control stays open either way.
        /// </summary>
        private async void M_erfolgreich_Clicked(object sender, EventArgs e)
        {
            if (await XamarinTest.IRASMainPage.Instance.DisplayAlert("Bestätigen", "Soll " + Eventutils.GetName(m_note.bmz, m_note.gruppe, m_note.melder, "", m_note.DeviceType) + " wirklich als erfolgreich geprüft eingetragen werden?", Txt.Get(Text.DialogButtonJa), Txt.Get(Text.DialogButtonAbbrechen)))
            {
                await m_project.Api.SetTestState(m_revitem.MediaKey);
            }
        }

        private async void ChangeControlResultButton_Clicked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Two phases: a cached note on m_revitem is shown at once, then the Api note replaces
        /// m_note and the view. Save and delete are wired only after both phases finish without an
        /// exception, and each call adds the handlers again.
        /// </summary>
        public async void LoadData()
        {
            try
            {
                if (m_revitem != null && m_revitem.NoteIsCached)
                {
                    m_note = new Note
                    {
                        bmz = m_revitem.BMZ,
                        gruppe = m_revitem.Gruppe,
                        melder = m_revitem.Melder,
                        text = m_revitem.Note,
                        Flags = m_revitem.SettedFlags,
                        id = m_revitem.NoteID,
                        DeviceType = m_revitem.Typ
                    };
                    updateViewFromNote();
                }

                if (m_project != null && m_project.Api != null)
                {
                    m_note = await m_project.Api.GetNoteAsync(m_bmz, m_zone, m_det, m_typ, m_project.Api.RevisionPollID);
                    // LoadRouteCard is not awaited, so the view updates below before the picture
                    // and details arrive.
                    if (m_revitem is IOverViewCell)
                    {
                        LoadRouteCard((m_revitem as IOverViewCell).BaseItem, m_project);
                    }
                    updateViewFromNote();
                }

                m_headerpage.EventHandlerSave += M_headerpage_Save;
                m_headerpage.EventHandlerDelete += M_headerpage_Delete;

            }
            catch (Exception e)
            {
                // Rethrowing from an async void method raises the exception on the synchronization
                // context, not in the constructor that started LoadData.
                IrasBasicCommon.Utility.Systemtools.ConsoleWriteLine("LoadData exception" + e.Message + " -> " + e.StackTrace);
                throw;
            }
        }


        /// <summary>
        /// A note counts as used when its text differs from "" or its flags contain 1 or 2; text ""
        /// with flags {3} is unused, so delete then does nothing.
        /// </summary>
        bool isUsedNote(Note _note)
        {
            var flags = new List<int>(_note.Flags);
            if (_note.text != "" || flags.Contains(1) || flags.Contains(2))
                return true;
            return false;
        }

        /// <summary>
        /// Fills editor, title and switches from m_note; the title is two spaces, the element name,
        /// a space and the overview details when m_revitem is an IOverViewCell.
        /// </summary>
        void updateViewFromNote()
        {
            try
            {
                m_notiz.Text = m_note.text;

                string details = "";
                if (m_revitem is IOverViewCell)
                {
                    details = (m_revitem as IOverViewCell).BaseItem.Details;
                }

                m_headerpage.Title = "  " + Eventutils.GetName(m_note.bmz, m_note.gruppe, m_note.melder, "", m_note.DeviceType) + " " + details;

                if (m_note.DeviceType != (int)DeviceType.DEV_AE)
                {
                    // Flag 1 drives m_konnteNichtGeprueftWerden and flag 2 drives
                    // m_laufkarteAktualisieren; other flag values are not shown.
                    var flags = new List<int>(m_note.Flags);
                    m_konnteNichtGeprueftWerden.IsToggled = flags.Contains(1);
                    m_laufkarteAktualisieren.IsToggled = flags.Contains(2);

                    if (m_revitem != null && m_revitem.Melder == 0 && m_project.Api._boIsWartungsBox)
                    {
                        if (m_testmode != null)
                            m_testmode.IsToggled = m_revitem.boTestModeAktiv;
                    }

                    if (m_testmode != null)
                    {
                        // Enabled when the license has a "Bed" entry whose "w" is "1" and the box
                        // supports test mode, or when there is no "Bed" entry at all; "Bed" with
                        // "w" of "0" disables it.
                        m_testmode.IsEnabled = (m_project.Api._Lizenzeinfo.ContainsKey("Bed") && m_project.Api._Lizenzeinfo["Bed"]["w"] == "1" && m_project.Api.BoxFeatures.SupportTestmode) || !m_project.Api._Lizenzeinfo.ContainsKey("Bed");
                    }
                }
                else
                {
                    // Same rule as Revitem_PropertyChanged: the button is disabled only when
                    // CUCheckState is on and ControlActivated is false.
                    if ((m_revitem.ControlActivated && m_project.Api.BoxFeatures.CUCheckState) || !m_project.Api.BoxFeatures.CUCheckState)
                    {
                        m_erfolgreich.IsEnabled = true;
                    }
                    else
                    {
                        m_erfolgreich.IsEnabled = false;
                    }


                    if (m_ansteuern != null)
                        m_ansteuern.IsEnabled = m_project.AlarmModel.BedienungMoeglich;
                }


            }
            catch (Exception e)
            {
                IrasBasicCommon.Utility.Systemtools.ConsoleWriteLine(e.Message);
                throw;
            }
        }

        /// <summary>
        /// Rebuilds Flags from the switches alone, so flags other than 1 and 2 are dropped: {2,7}
        /// with only m_laufkarteAktualisieren on saves as {2}, and DEV_AE items always save empty
        /// flags.
        /// </summary>
        void updateFromView()
        {
            // A null editor text is stored as "".
            m_note.text = m_notiz.Text ?? "";
            var list = new List<int>();
            if (m_konnteNichtGeprueftWerden !=  null && m_konnteNichtGeprueftWerden.IsToggled)
                list.Add(1);
            if (m_laufkarteAktualisieren != null && m_laufkarteAktualisieren.IsToggled)
                list.Add(2);
            m_note.Flags = list.ToArray();
        }

        private void M_headerpage_Abort(object sender, EventArgs e)
        {
            OnClose(this, EventArgs.Empty);
        }


        /// <summary>
        /// Works only on a used note and after confirmation: it clears text and flags, sends them
        /// with the existing id, and closes; cancel or an unused note leaves the control open.
        /// </summary>
        private async void M_headerpage_Delete(object sender, EventArgs e)
        {
            if (m_note != null && isUsedNote(m_note))
            {
                if (await XamarinTest.IRASMainPage.Instance.DisplayAlert(Txt.Get(Text.Achtung), Txt.Get(Text.DialogRevisionNotizLoeschenWarnung), Txt.Get(Text.DialogButtonJa), Txt.Get(Text.DialogButtonAbbrechen)))
                {
                    m_note.text = "";
                    m_note.Flags = new int[] { }; ;
                    Note note;
                    note = await m_project.Api.SetNoteAsync(m_note.bmz, (uint)m_note.gruppe, m_note.melder, m_note.DeviceType, m_note.text, m_note.Flags, m_note.id, m_project.Api.RevisionPollID);
                    if(m_revitem != null)
                    {
                        // m_revitem copies the returned note only when its id is nonzero.
                        if(note.id != 0)
                        {
                            m_revitem.SettedFlags = note.Flags;
                            m_revitem.Note = note.text;
                            m_revitem.NoteID = note.id;
                        }

                    }
                    OnClose(this, EventArgs.Empty);
                }
            }

        }

        /// <summary>
        /// Forwards the given sender and arguments to Close subscribers, if any.
        /// </summary>
        private void OnClose(object Sender, EventArgs e)
        {
            Close?.Invoke(Sender, e);
        }

        /// <summary>
        /// Saves without confirmation; updateFromView runs first so the sent note carries the
        /// edited text and flags.
        /// </summary>
        private async void M_headerpage_Save(object sender, EventArgs e)
        {
            updateFromView();
            Note note;

            note = await m_project.Api.SetNoteAsync(m_note.bmz, (uint)m_note.gruppe, m_note.melder, m_note.DeviceType, m_note.text, m_note.Flags, m_note.id, m_project.Api.RevisionPollID);
            if (m_revitem != null)
            {
                if (note.id != 0)
                {
                    m_revitem.SettedFlags = note.Flags;
                    m_revitem.Note = note.text;
                    m_revitem.NoteID = note.id;
                }
            }

            // A test mode command is sent only for detector 0 on a Wartungsbox when the switch
            // differs from the item's current boTestModeAktiv, so an unchanged switch sends
            // nothing.
            if (m_revitem != null &&
                m_revitem.Melder == 0 && m_project.Api._boIsWartungsBox && m_testmode != null && m_testmode.IsToggled != m_revitem.boTestModeAktiv)
            {
                if (!m_testmode.IsToggled)
                {
                    var param = new Dictionary<string, string>();
                    // Values are zero padded: BMZ 3 becomes "03", Gruppe 12 becomes "00000012" and
                    // Melder 0 becomes "00".
                    param.Add("BMZ", String.Format("{0}", m_revitem.BMZ.ToString("00")));
                    param.Add("GRUPPE", String.Format("{0}", m_revitem.Gruppe.ToString("00000000")));
                    param.Add("MELDER", String.Format("{0}", m_revitem.Melder.ToString("00")));
                    param.Add("TYPE", "C7");
                    await m_project.Api.ExecuteCommand("BEF_TESTBETRIEB_AUS", "0D", param);
                }
                else
                {
                    // The item is marked as awaiting confirmation and
                    // TimerWarteAufTestBestaetigung is started before BEF_TESTBETRIEB_EIN is sent.
                    m_revitem.boInTestModeGeschaltetErwarteBestaetigung = true;
                    var param = new Dictionary<string, string>();
                    param.Add("BMZ", String.Format("{0}", m_revitem.BMZ.ToString("00")));
                    param.Add("GRUPPE", String.Format("{0}", m_revitem.Gruppe.ToString("00000000")));
                    param.Add("MELDER", String.Format("{0}", m_revitem.Melder.ToString("00")));
                    param.Add("TYPE", "C7");
                    m_project.Api.TimerWarteAufTestBestaetigung();
                    await m_project.Api.ExecuteCommand("BEF_TESTBETRIEB_EIN", "0C", param);
                }

            }

            // Close is raised after every save, whatever the Api returned and whether or not a
            // command was sent.
            OnClose(this, EventArgs.Empty);
        }
    }
}
