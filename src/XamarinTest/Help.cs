/*
 * Provides a tap-for-help mode. Screens place translucent overlay boxes tagged with an id over
 * their controls, and each overlay's visibility is bound to the shared IsHelping flag, which
 * StartHelp switches on. A tap on any overlay goes through one shared TapGestureRecognizer to
 * m_tgr_Tapped, which chooses a help text from the box's StyleId and shows it in a HelpPopup. It
 * then clears IsHelping, so all overlays hide again. The usual order is to build views with
 * CreateHelperGrid or CreateHelper, call StartHelp, then tap an overlay.
 */
using System;

using System.ComponentModel;
using Xamarin.Forms;
using ZenteRen.IrasBasicCommon.Utility;
using XamarinTest;
using Rg.Plugins.Popup.Services;

using ZenteRen;
using ZenteRen.IrasBasicCommon;


namespace XamarinTest
{
    /// <summary>
    /// Implements INotifyPropertyChanged only so that overlay views can bind their visibility to
    /// IsHelping.
    /// </summary>
    class Help : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for the lazily created shared instance; the getter below makes it on first
        /// access and returns the same object afterwards.
        /// </summary>
        static Help m_instance;

        public static Help Instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = new Help();
                }
                return m_instance;
            }
        }

        /// <summary>
        /// True while help mode is active; every overlay bound through GetHelperView is visible
        /// exactly while this is true.
        /// </summary>
        private bool m_isHelping;
        public bool IsHelping
        {
            get
            {
                return m_isHelping;
            }
            // Raises PropertyChanged on every assignment, even when the value is unchanged, so
            // bound overlays re-read the flag each time.
            set
            {
                m_isHelping = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsHelping"));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A single recognizer is shared by all overlays created through this instance; the handler
        /// tells them apart by the sender's StyleId.
        /// </summary>
        TapGestureRecognizer m_tgr;

        public Help()
        {
            m_tgr = new TapGestureRecognizer();
            // Subscribed once here, so each tap on any overlay calls m_tgr_Tapped exactly once.
            m_tgr.Tapped += m_tgr_Tapped;
        }

        /// <summary>
        /// Turns a tap on an overlay into help output: it looks up the text, shows it, and then
        /// leaves help mode.
        /// </summary>
        void m_tgr_Tapped(object sender, EventArgs e)
        {

            // Any exception in the lookup or display is caught and ignored; if it happens before
            // the final assignment, IsHelping stays true and the overlays remain visible.
            try
            {


                // The sender is expected to be one of the BoxViews made by GetHelperView, whose
                // StyleId carries the help id.
                var bx = (sender as BoxView);
                string text = "";
                // Each case either puts a literal string into text, which is later shown and read
                // aloud, or pushes a HelpPopup with prepared content and leaves text empty.
                switch (bx.StyleId)
                {


                    // Literal-text cases such as this one only set text here; the popup and speech
                    // happen after the switch.
                    case "entryserver": { text = "Die Addresse der Box als domain oder IP jedoch ohne http:// oder https:// davor!"; } break;
                    case "entrynutzer": { text = "Ihr Benutzer"; } break;
                    case "entrypassword": { text = "Ihr Passwort"; } break;
                    case "switchusessl": { text = "Gesicherte Verbindung verwendet eine HTTPS Verbindung zwischen App und Server-Box. Dafür muss diese ebenfalls im Setup der Server-Box aktiviert werden (siehe Dokumentation der Server-Box) und das Gerät muss dem von der Server-Box verwendeten Zertifikat vertrauen."; } break;

                    case "switchonfire": { text = "Benachrichtungen nur bei Feuer Meldungen."; } break;
                    case "switchoncomming": { text = "Benachrichtungen nur bei kommenden Meldungen."; } break;
                    case "switchPushOff": { text = "Ermöglicht das deaktivieren der Push-Registrierung."; } break;
                    case "buttonChgSound": { text = "Um zusätzliche Töne, im Format wav oder mp3, hinzuzufügen:\r\n\r\nunter Windows 10 erstellen Sie einen Ordner namens Iras in ihrem Musicordner (%userprofile%\\Music). Alle darin Befindlichen Dateien werden dann ebenfalls zur Auswahl angeboten.\r\n\r\nunter Android kopieren Sie die Dateien in den Ordner IrasBasic\\Sounds auf ihrem Gerät.\r\n\r\nunter iOS kopieren Sie mittel iTunes die Töne in den Ordner Dokumente der App."; } break;
                    case "FeuerDINTon": { text = "Bei Feuern wird immer der DIN Feuer Ton abgespielt."; } break;
                    case "SpracheAusgabeRevisionsEreignis": { text = "Diese Einstellung sorgt dafür, dass eingehende Ereignisse im Reiter Revision vorgelesen werden."; } break;
                    // Both switch ids share one text, because the two settings are explained
                    // together.
                    case "switchcachemedia":
                    case "switchonlywifi": { text = "Alle Projektdaten herunterladen speichert die Laufkarten des Projekts auf dem Gerät, damit diese auch offline verfügbar sind. Da es dadurch zu hohen Datenvolumen bei der Übertragung kommen kann, kann dieser Vorgang mit setzen „nur im WLAN“ auf Verbindungen über WLAN begrenzt werden."; } break;

                    case "switchallwayspoll": { text = "Soll auch, wenn die App im Hintergrund ist, regelmäßig bei der Server-Box nach Änderungen angefragt werden, muss diese Einstellung gesetzt sein. Wenn das Hintergrund-Polling bei allen Projekten deaktiviert ist, wird nach 3 Minuten, in denen die App nicht im Vordergrund ist, der Hintergrund-Dienst beendet. Benachrichtigungen können dann weiterhin über den Push-Dienst der Server-Box erfolgen. Es ist zu beachten, dass permanentes Polling zu mehr Bandbreiten- und Akku-Verbrauch führen. Diese Einstellung sollte daher nur aktiviert werden, wenn keine Verbindung zum Internet für den Empfang von Push-Nachrichten besteht."; } break;
                    case "switchallwayspollopenApp": { text = "Sorgt dafür das auch wenn ein anderes Projekt in der App aktiv ist dieses Projekt weiterhin von der App gepollt wird."; } break;


                    case "switchondisconnect": { text = "Bei Setzen dieses Leistungsmerkmales bringt das Tablet einen Alarm bei Verbindungs-abbruch."; } break;
                    case "buttonsave": { text = "Hier wird das Projekt mit allen Informationen abgespeichert."; } break;
                    case "buttonclearcache": { text = "Hier werden nur die zwischengespeicherten Projektdaten gelöscht."; } break;
                    case "buttondelete": { text = "Hier wird das gesamte Projekt gelöscht."; } break;
                    case "buttonactivate": { text = "Hier wird das Projekt auf der Wartungsbox aktiviert."; } break;
                    case "buttonopeninbrowser": { text = "Hierüber startet man den Browser mit der Webseite der Server-Box. "; } break;
                    case "buttonabort": { text = "Hier wird der Eingabevorgang abgebrochen."; } break;
                    case "helpicon": { text = "Zeigt Ihnen für welche Elemente ein Hilfetext existiert. Zum Anzeigen des Textes einfach eines der markierten Elemente auswählen."; } break;
                    case "settingsicon": { text = "Bietet diverse Einstellungen für die App. Sowie einen Verweis auf die Datenschutzerklärung und die verwendeten Softwarekomponenten mit ihren Lizenzen."; } break;
                    case "selectserverbox": { text = "Zum erstellen eines Projektes das zu einer Server-Box (IRAS basic/IRAS plus) verbindet."; } break;
                    case "selectwartungsbox": { text = "Zum erstellen einer übergeordneten Wartungsbox. Die untergeorgneten Projekte werden automatisch beim Verbinden geladen und hinzugefügt."; } break;


                    case "drawerright": { text = "Klappt die Projektliste aus. Sie enthält eine Übersicht aller bekannten Boxen mit deren Projekten sowie die Möglichkeit weitere hinzuzufügen."; } break;
                    case "drawerleft": { text = "Klappt die Projektliste ein."; } break;
                    case "ProjButtonNew": { text = "Dieser Button öffnet den Dialog um neue Projekte hinzuzufügen."; } break;

                    case "projSettingsIcon": { text = "Hierrüber gelangen Sie in die Einstellungen für diesen Eintrag."; } break;
                    case "projSettingsName": { text = "Hier wird der Projektname angezeigt, dieser wird von der Box beim Verbinden empfangen. Wurde noch nie eine erfolgreiche Verbindung hergestellt wird die unter Server eingegebene Adresse angezeigt."; } break;
                    case "projSettingsFocusOnAlarm": { text = "Dieser Schalter bewirkt das bei eintreffenden Benachrichtigungen automatisch auf dieses Projekt gewechselt wird."; } break;
                    // Ids like this one get a prepared HelpTexts entry shown in a popup whose
                    // second argument is true. Because text stays empty, no speech and no second
                    // popup follow.
                    case "projSettingsImgRed": { PopupNavigation.Instance.PushAsync(new HelpPopup(HelpTexts.Get(HelpText.ProjSettingsImgRed), true)); } break;
                    case "ProjSettingsImgYellow": { PopupNavigation.Instance.PushAsync(new HelpPopup(HelpTexts.Get(HelpText.ProjSettingsImgYellow), true)); } break;
                    case "ProjSettingsImgGreen": { PopupNavigation.Instance.PushAsync(new HelpPopup(HelpTexts.Get(HelpText.ProjSettingsImgGreen), true)); } break;
                    case "ProjSettingsImgBox": { PopupNavigation.Instance.PushAsync(new HelpPopup(HelpTexts.Get(HelpText.ProjSettingsImgBox), true)); } break;



                    // The same prepared-popup route is used here; literal and popup cases are
                    // mixed throughout the switch.
                    case "RevisionRightButtons": { PopupNavigation.Instance.PushAsync(new HelpPopup(HelpTexts.Get(HelpText.RevisionRightButtons), true)); } break;
                    case "RevisionLeftMultiImg": { text = "Öffnet den Dialog für das Setzen des Testmodes für mehrere Gruppen auf einmal."; } break;
                    case "RevisionLeftSearchImg": { text = "Öffnet den Suchdialog."; } break;
                    case "multiselect_entryfrom": { text = "Die Nummer der Gruppe ab der die Bedienung vorgenommen werden soll."; } break;
                    case "multiselect_entryto": { text = "Die Nummer der Gruppe bis zu der die Bedienung vorgenommen werden soll."; } break;
                    case "multiselect_buttonrangeon": { text = "Für den oben angegebenen Bereich den Testbetrieb einschalten."; } break;
                    case "multiselect_buttonrangeoff": { text = "Für den oben angegebenen Bereich den Testbetrieb ausschalten."; } break;
                    case "multiselect_buttonallon": { text = "Für alle Gruppen Testbetrieb einschalten."; } break;
                    case "multiselect_buttonalloff": { text = "Für alle Gruppen Testbetrieb ausschalten."; } break;
                    case "multiselect_status": { text = "Der Status gibt an ob derzeit Befehle übertragen werden. Gruppen die bereits den entsprechenden Zustand besitzen oder aufgrund von Verriegelungen nicht wechseln können werden übersprungen. Wird der entsprechende Zustandswechsel nicht binnen 10 Sekunden bestätigt wird der Vorgang abgebrochen und es erscheint die Meldung Timeout fehler."; } break;


                    case "SearchControlButtonOk": { text = "Sucht den ersten Eintrag in der Gruppen/Melderliste auf den das Suchkriterium zutrifft."; } break;
                    case "SearchControlButtonCancel": { text = "Schließt den Dialog ohne eine Suche durchzuführen."; } break;
                    case "SearchControlInput": { text = "Das Kriterium nach dem gesucht werden soll. Z.b. Melder 1/11 oder Gruppe 5."; } break;

                    case "RevisionOverviewButtonExpand": { PopupNavigation.Instance.PushAsync(new HelpPopup(HelpTexts.Get(HelpText.RevisionOverviewButtonExpand), true)); } break;
                    case "RevisionOverviewImgOperator": { PopupNavigation.Instance.PushAsync(new HelpPopup(HelpTexts.Get(HelpText.RevisionOverviewImgOperator), true)); } break;
                    case "RevisionOverviewImgCheckState": { PopupNavigation.Instance.PushAsync(new HelpPopup(HelpTexts.Get(HelpText.RevisionOverviewImgCheckState), true)); } break;
                    case "RevisionOverviewImgNote": { PopupNavigation.Instance.PushAsync(new HelpPopup(HelpTexts.Get(HelpText.RevisionOverviewImgNote), true)); } break;
                    case "RevisionOverviewLabelTitle": { text = "Der Bezeichner des Melders/der Gruppe"; } break;

                    case "NoteEdit_editornote": { text = "Hier kann eine beliebige Notiz hinterlegt werden."; } break;
                    case "NoteEdit_switchflag": { text = "Schaltet den jeweiligen Merker ein oder aus."; } break;
                    case "NoteEdit_switchtestmode": { text = "Schaltet den Testbetrieb für die Gruppe ein oder aus."; } break;
                    case "NoteEdit_save": { text = "Speichert die getätigten Eingaben und überträgt diese zur Box."; } break;
                    case "NoteEdit_delete": { text = "Setzt die Notiz und Merker zurück und überträgt die Änderung zur Box."; } break;
                    case "NoteEdit_close": { text = "Beendet den Dialog ohne Änderungen zu übernehmen."; } break;


                    case "RevArchiveButtonNew": { text = "Startet eine neue Wartung. Eine eventuell noch laufende Wartung wird beendet."; } break;
                    case "RevisionArchiveList": { PopupNavigation.Instance.PushAsync(new HelpPopup(HelpTexts.Get(HelpText.RevisionArchiveList), true)); } break;
                    case "Content_Event_CamButtonImg": { text = "Wechselt zwischen der Standardansicht und der Webcamansicht."; } break;
                    // Two overlay ids from different screens share one description.
                    case "Content_Event_AddDocsImg":
                    case "NoteEdit_docs": { text = "Öffnet den Dialog zum Herrunterladen zusätzlicher verknüpfter Dokumente."; } break;
                    case "ScrollViewEbenen": { text = "Dient zur Auswahl der aktuell angezeigten Ansicht. Diese ist durch eine farbliche Kennzeichnung hervorgehoben. Momementan nicht verfügbare Elemente werden durch einen ausgegrauten Text dargestellt. Eine Zahl in Klammern hinter dem Ebenennamen gibt an wie viele Ereignisse in dieser momentan anstehen."; } break;
                    case "NavBarScroller": { text = "Zeigt an das in diese Richtung gescrollt werden kann."; } break;
                    case "Logo": { text = "Das Logo welches von der Box für dieses Projekt empfangen wurde. Wenn noch kein Logo empfangen wurde wird das Standardlogo der App verwendet."; } break;
                    case "NavBarFatIcon": { text = "Wechselt zur FAT Ansicht."; } break;
                    case "NavBarFbfIcon": { text = "Wechselt zur FBF Ansicht"; } break;
                    case "NavBarNoraIcon": { text = "Wechselt zur NoRA Bedienteilansicht"; } break;
                    case "StatusBarLabel": { PopupNavigation.Instance.PushAsync(new HelpPopup(HelpTexts.Get(HelpText.StatusBarLabel), true)); } break;
                    case "labelversion": { text = "Zeigt die von Ihnen aktuell verwendete Version der App an."; } break;


                    case "ContentEvent_searchtext": { text = "Das Eingabefeld für den in der Liste zu suchenden Text."; } break;
                    case "ContentEvent_searchimg": { text = "Sorgt dafür das auf den nächsten dem Suchkriterium entsprechenden Eintrag gesprungen wird."; } break;
                    case "Content_Event_FingerImg": { text = "Ermöglicht das Senden von Bedienbefehlen."; } break;
                    // Both switch-overview ids map to the same text.
                    case "ContentEvent_buttonswitchoverview":
                    case "RevisionLeftSwitchOverview":
                        { text = "Wechselt zwischen der Ansicht mit Gruppen/Meldern und Steuergruppen/Ausgängen."; } break;
                    case "ContentEvent_ebene": { text = "Gibt die Ebene an die momentan angezeigt wird."; } break;
                    case "ContentEvent_eventtext": { text = "Der dem gewählten Listeneintrag zugeordnete Text."; } break;
                    case "ContentEvent_content": { text = "Diese Fläche dient zur Anzeige von Grafiken wie der Standardansicht oder Webcams."; } break;
                    case "ContentEventListe": { PopupNavigation.Instance.PushAsync(new HelpPopup(HelpTexts.Get(HelpText.ContentEventListe), true)); } break;

                    case "History_exporticon": { text = "Öffnet den Dialog zum Exportieren der Historie.."; } break;
                    case "History_historylist": { text = "Stellt die Historie der Ereignisse dar."; } break;
                    case "Pollution_status": { text = "Gibt welchen Status der Ausleseprozess gerade hat.\nMöglich sind:\n - Liest aus (Es wurden noch nicht alle Melder empfangen)\n - Ausgelesen (die Liste wurde vollständig empfangen)\n - Fehler (beim letzten Vorgang gab es einen Fehler)"; } break;
                    case "Pollution_refreshicon": { text = "Startet einen neuen Auslesevorgang. Hierbei wird die alte Liste verworfen."; } break;
                    case "Pollution_exporticon": { text = "Ermöglicht das Exportieren der Messwertliste im csv Format."; } break;
                    case "Pollution_detectorlist": { text = "Die Liste der Melder mit ihrem Messwert."; } break;

                    case "docsicon": { text = "Öffnet die Liste der generierten Dokumente. Die Zahl in der oberen rechten Ecke gibt an wieviele Dokumente exisiteren."; } break;

                    case "buttonansteuernerfolgreich": { text = "Bestätigt die erfolgreiche Ansteuerung und führt zu einem entsprechenden Eintrag in den Revisionsdokumenten."; } break;
                    case "SpracheAusgabeRevisionSteuergruppen": { text = "Schaltet die Sprachausgabe bei erfolgter Ansteuerung durch die Zentrale an oder aus."; } break;

                    // Prepared popups are keyed by HelpText values whose names do not always match
                    // the StyleId, for example "lockimage" maps to LockSymbol.
                    case "lockimage": { PopupNavigation.Instance.PushAsync(new HelpPopup(HelpTexts.Get(HelpText.LockSymbol), true)); } break;
                    case "foximage": { PopupNavigation.Instance.PushAsync(new HelpPopup(HelpTexts.Get(HelpText.FoxImg), true)); } break;
                    case "Rev_itemlist": { PopupNavigation.Instance.PushAsync(new HelpPopup(HelpTexts.Get(HelpText.Rev_itemlist), true)); } break;
                    case "ContentEventNavi": { PopupNavigation.Instance.PushAsync(new HelpPopup(HelpTexts.Get(HelpText.Paged_List_Buttons), true)); } break;
                    case "Gendocs_gendocslist": { PopupNavigation.Instance.PushAsync(new HelpPopup(HelpTexts.Get(HelpText.GenDocsList), true)); } break;

                    // An id with no case falls back to showing the raw StyleId, so a new overlay
                    // without an entry still produces a visible popup.
                    default:
                        {

                            text = bx.StyleId;
                        }
                        break;
                }




                // An empty text means a prepared popup was already pushed in the switch, so this
                // step is skipped.
                if (text != "")
                {
                    // Literal help is spoken aloud and also shown as a popup whose second argument
                    // is false.
                    Systemtools.TextToSpeech(text);
                    PopupNavigation.Instance.PushAsync(new HelpPopup(text, false));
                }
                // Help mode ends after a single tap, which hides every overlay bound to IsHelping.
                IsHelping = false;

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Creates one overlay for the given id. It is invisible at first, semi-transparent green
        /// when shown, and wired to the shared tap handler.
        /// </summary>
        public BoxView GetHelperView(string _id)
        {
            BoxView ret = new BoxView();
            ret.BackgroundColor = Color.FromRgba(0, 0.5, 0, 0.5);
            ret.StyleId = _id;
            ret.IsVisible = false; 
            ret.GestureRecognizers.Add(m_tgr);

            // The binding context is always the shared Instance, so overlays follow the
            // singleton's IsHelping flag even if this method is called on another Help object.
            ret.BindingContext = Instance;
            // The binding replaces the hard-coded IsVisible false with the current IsHelping
            // value.
            ret.SetBinding(VisualElement.IsVisibleProperty, "IsHelping", BindingMode.Default, null, null);

            return ret;
        }

        /// <summary>
        /// Shows every bound overlay at once; the next tap on any of them ends help mode again.
        /// </summary>
        public void StartHelp()
        {
            IsHelping = true;
        }

        /// <summary>
        /// Wraps a control in a one-cell grid and adds the help overlay after it with the same
        /// position arguments, so the overlay sits on top of the control. The column width uses the
        /// given unit type, which is Auto by default.
        /// </summary>
        public static Grid CreateHelperGrid(View _control, string _id, GridUnitType _gridunittype = GridUnitType.Auto)
        {
            Grid sv = new Grid();
            sv.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, _gridunittype) });
            sv.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            sv.AddChild(_control, 0, 0, 1, 1);



            // A null or empty id gives a grid that holds only the control, with no overlay.
            if ((_id != null) && (_id != ""))
            {
                // The overlay comes from the shared instance, so it reacts to
                // Help.Instance.StartHelp.
                var help = Help.Instance.GetHelperView(_id);
                sv.AddChild(help, 0, 0, 1, 1);
            }

            return sv;
        }

        /// <summary>
        /// Adds a control and its overlay to an existing grid with identical position and span
        /// arguments, and returns the overlay, or null when no id is given.
        /// </summary>
        public static View CreateHelper(Grid _grid, View _control, string _id, int _left, int _top, int _cols = 1, int _rows = 1)
        {
            View ret = null;
            // A null control is allowed, so this method can add an overlay alone over content
            // already placed in the grid.
            if (_control != null)
            {


                // The arguments are passed to AddChild in top, left, rows, cols order, unlike this
                // method's own left, top, cols, rows parameter order.
                _grid.AddChild(_control, _top, _left, _rows, _cols);
            }

            if ((_id != null) && (_id != ""))
            {
                var help = Help.Instance.GetHelperView(_id);
                // Added after the control with the same arguments, so the overlay lies over it
                // while visible.
                _grid.AddChild(help, _top, _left, _rows, _cols);
                ret = help;
            }
            return ret;
        }
    }
}
