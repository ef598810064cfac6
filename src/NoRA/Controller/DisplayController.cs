/*
 * Connects a panel data model, a DisplayMachine and a page view into one text display with status
 * lamps. A 500 ms loop calls UpdateDisplay, which first steps the DisplayMachine and then repaints
 * the summary lamps, the connection text and the lock image. The DisplayMachine answers with Show*
 * events, which the handlers here render as five text lines plus a status line, a logo or an input
 * form. Key presses from the page are logged and handed to the DisplayMachine. Commands reach the
 * panel through BedienungSender, and direct commands that need a question are sent only after the
 * user confirms through EnterInput. Nothing is drawn until SetView supplies a view.
 */
using ZenteRen;
using ZenteRen.Api;
using ZenteRen.IrasBasicCommon.ServerBox;
using NoRA.Model;
using NoRA.View;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NoRA.Controller
{
    public class DisplayController
    {
        /// <summary>
        /// Static so a controller starting its timer cancels the timer loop of any other instance;
        /// only the latest one keeps redrawing. Each controller stops only its own loop, so an old
        /// page leaving the screen after a new one started leaves the new loop running.
        /// </summary>
        private static CancellationTokenSource m_updateimertokensource;
        /// <summary>
        /// Holds the source this instance created, so StopUpdateTimer cancels only its own loop,
        /// even after another controller has replaced the static source.
        /// </summary>
        private CancellationTokenSource m_owntimertokensource;

        public void StopUpdateTimer()
        {
            if (m_owntimertokensource != null)
                m_owntimertokensource.Cancel();
        }

        /// <summary>
        /// Starts (again) the redraw loop, e.g. when the page comes back on screen.
        /// </summary>
        public void StartUpdateTimer()
        {
            if (m_updateimertokensource != null)
                m_updateimertokensource.Cancel();

            // Both fields point to the same new source, so a later StopUpdateTimer on this
            // instance stops exactly the loop started here.
            m_updateimertokensource = m_owntimertokensource = new CancellationTokenSource();

            StartUpdateTimer(m_updateimertokensource.Token);
        }

        /// <summary>
        /// Ends this controller for good: no more redraws and no more data from the box.
        /// </summary>
        public void Close()
        {
            StopUpdateTimer();
            // The redraw loop is stopped first and the model is closed last.
            _model.Close();
        }

        /// <summary>
        /// Not read or written anywhere in the controller's methods.
        /// </summary>
        private bool UpdateMerker { get; set; }

        /// <summary>
        /// Replaced on every GetNoraTextMenu call.
        /// </summary>
        private NoraTextMenu _textMenu;
        /// <summary>
        /// Stays null until SetView, and every drawing handler checks it before touching the page.
        /// </summary>
        private IMainViewModel _view;
        private INotifierBmzModel _model;
        private DisplayMachine _displayMachine;
        private bool _blinkToggle;           // toggelt bei jedem Update
        private INoraIras _noraIrasInterface;
        private BedienungSender _bedienungSender;

        /// <summary>
        /// The Bright/Dark pairs are the on and off shades of each lamp, so a blinking lamp
        /// alternates between the two colours of one pair.
        /// </summary>
        private readonly Color BrightRed = Color.FromRgb(255, 64, 64);
        private readonly Color DarkRed = Color.FromRgb(64, 0, 0);
        private readonly Color BrightYellow = Color.FromRgb(255, 220, 40);
        private readonly Color DarkYellow = Color.FromRgb(48, 48, 0);
        private readonly Color BrightGreen = Color.FromRgb(40, 255, 40);
        private readonly Color DarkGreen = Color.FromRgb(0, 48, 0);

        /// <summary>
        /// Line width in characters, passed to the logo, menu and event status-line printers and to
        /// the event printer.
        /// </summary>
        private const int DisplayColumns = 47;
        /// <summary>
        /// Starts at a value that is compared against the model's lock image name, so the first
        /// update after start differs and sets the image.
        /// </summary>
        private string m_oldlockimg = "undef";

        /// <summary>
        /// Filled once by InitDirektSchaltBefehle, with no entry for Wartung or None.
        /// </summary>
        private Dictionary<DirektSchaltKommando, DirektSchaltInfo> _direktSchaltBefehle;

        public DisplayController(INotifierBmzModel model, BedienungSender cmdSender, INoraIras noraIrasInterface)
        {
            _noraIrasInterface = noraIrasInterface;

            _bedienungSender = cmdSender;

            _model = model;
            // NewData only marks the events as changed, configuration changes refresh which
            // commands can run, and test-status changes rebuild the menu items.
            _model.NewData += _model_NewData;
            _model.BoxConfigurationChanged += _model_BoxConfigurationChanged;
            _model.TestStatusChanged += _model_TestStatusChanged;

            // This is safe before _displayMachine exists, because the async loop yields at its
            // first Task.Delay and calls UpdateDisplay only after that delay, when the constructor
            // has already finished.
            StartUpdateTimer();

            // The machine gets this controller and the model, and its five events are the only
            // path by which the page content changes.
            _displayMachine = new DisplayMachine(this, _model);
            _displayMachine.ShowEvent += _displayMachine_ShowEvent;
            _displayMachine.ShowMenu += _displayMachine_ShowMenu;
            _displayMachine.ShowLogo += _displayMachine_ShowLogo;
            _displayMachine.ShowInput += _displayMachine_ShowInput;
            _displayMachine.ToggleObjectState += _displayMachine_ToggleObjectState;

            InitDirektSchaltBefehle();
        }

        /// <summary>
        /// Runs until its token is cancelled, calling UpdateDisplay about every 500 ms, which also
        /// sets the blink rate of the lamps.
        /// </summary>
        async void StartUpdateTimer(CancellationToken _token)
        {
            while (!_token.IsCancellationRequested)
            {
                // ContinueWith turns a cancelled delay into a normally completed task, so the
                // await does not throw TaskCanceledException out of this async void method.
                await Task.Delay (500, _token)
                         .ContinueWith((tsk) => { }); // just to use await ..

                UpdateDisplay();
            }
        }

    public NoraTextMenu GetNoraTextMenu()
        {
            // Each call builds a fresh menu over the same DisplayMachine and model and replaces
            // the previous one in _textMenu, which LogMainMenu then reads.
            _textMenu = new NoraTextMenu(this, _displayMachine, _model);

            LogMainMenu();

            return _textMenu;
        }

        public void SetView(IMainViewModel view)
        {
            _view = view;
            // Draws at once instead of leaving the new page blank for up to one timer tick.
            UpdateDisplay();
        }

        public void UpdateDisplay()
        {
            _displayMachine.Update();
            // The machine is stepped first, so its Show* events have filled the text area before
            // the lamps are repainted.
            UpdateSammelAnzeigen();
        }

        /// <summary>
        /// Aktualisiert die Anzeige der Statusmeldungsfarbe sowie der Bmz-Verbindung
        /// </summary>
        private void UpdateSammelAnzeigen()
        {
            // Flips on every update, so with the 500 ms loop a blinking lamp stays one tick bright
            // and one tick dark.
            _blinkToggle = !_blinkToggle;

            if (!(_view is null))
            {
                // Fire and fault lamps blink while their condition holds and stay dark otherwise,
                // whereas the disablement and test lamps further down are steady.
                _view.SammelFeuerColor = _blinkToggle && _model.Sammelfeuer ? BrightRed : DarkRed;
                _view.SammelStoerungColor = _blinkToggle && _model.Sammelstoerung ? BrightYellow : DarkYellow;
                _view.SammelAbschaltungColor = _model.SammelAbschaltung? BrightYellow : DarkYellow;
                _view.SammelTestColor = _model.SammelTest? BrightYellow : DarkYellow;
                // The operation lamp is steady bright while the connection stands and blinks while
                // it is lost, so a dropped link shows even when all other lamps are dark.
                _view.BetriebColor = _blinkToggle || _model.IrasConnected ? BrightGreen : DarkGreen;
                _view.ConnectionText = _model.GetConnectionStatus();
                _view.ConnectionColor = _model.ConnectionColor;

                // The image resource is reloaded only when the name changes, not on every tick. A
                // null name differs from "undef", gets the transparent image and is then stored,
                // so later null ticks do nothing.
                if (m_oldlockimg != _model.StatusLockImg)
                {
                    if (_model.StatusLockImg != "" && _model.StatusLockImg != null)
                    {
                        _view.StatusLockImg = XamarinTest.App.GetResourceIMG(_model.StatusLockImg);
                    }
                    else
                    {
                        _view.StatusLockImg = XamarinTest.App.GetResourceIMG("alltransp.png");
                    }
                    m_oldlockimg = _model.StatusLockImg;
                }
            }
        }

        private void _model_NewData(object sender, EventArgs e)
        {
            // Only sets the flag, with no drawing here; the next UpdateDisplay call steps the
            // machine, which then redraws.
            _displayMachine.EventsChanged = true;
        }

        private void _model_BoxConfigurationChanged(object sender, EventArgs e)
        {
            if (_view != null)
            {
                // Lets the page re-evaluate whether its command bindings can currently run after
                // the panel configuration changed.
                _view.UpdateCommandsCanExecute();
            }
        }

        private void _model_TestStatusChanged(object sender, EventArgs e)
        {
            // The model reports from the poll thread; the menu belongs to the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Runs later on the main thread, so it may overlap with nothing in the calling
                // thread's flow and must not rely on ordering with it.
                _displayMachine.UpdateMenuItems();
            });
        }

        private void _displayMachine_ShowLogo()
        {
            if (_view != null)
            {
                // Each Show* handler sets all three visibility flags, so exactly one of logo, text
                // lines and input form is visible afterwards.
                _view.DisplayShowLogo = true;
                _view.DisplayShowTextlines = false;
                _view.DisplayShowInput = false;

                // With no event list and level 0, the status line under the logo shows no event
                // information.
                StatusLinePrinter _statusLinePrinter = new StatusLinePrinter(null, null, 0, false, DisplayColumns);
                _view.DisplayZeile6 = _statusLinePrinter.PrintLine();
            }
        }

        private void _displayMachine_ShowMenu(object sender, ShowMenuEventArgs e)
        {
            if (_view != null)
            {
                _view.DisplayShowTextlines = true;
                _view.DisplayShowLogo = false;
                _view.DisplayShowInput = false;

                MenuDisplayPrinter _menuPrinter = new MenuDisplayPrinter(e.Item, e.Index);
                // For menus the status line is built at level 0 with the flag set to true, while
                // events pass their own level and false.
                StatusLinePrinter _statusLinePrinter = new StatusLinePrinter(e.EreignisListe, e.AnzeigeEbenen, 0, true, DisplayColumns);

                TextLineDisplay _ausgabe = _menuPrinter.PrintDisplay();
                _view.DisplayZeile1 = _ausgabe.GetLine(1);
                _view.DisplayZeile2 = _ausgabe.GetLine(2);
                _view.DisplayZeile3 = _ausgabe.GetLine(3);
                _view.DisplayZeile4 = _ausgabe.GetLine(4);
                _view.DisplayZeile5 = _ausgabe.GetLine(5);
                _view.DisplayZeile6 = _statusLinePrinter.PrintLine();
            }
        }

        private void _displayMachine_ShowEvent(object sender, ShowEventEventArgs e)
        {
            if (_view != null)
            {
                _view.DisplayShowTextlines = true;
                _view.DisplayShowLogo = false;
                _view.DisplayShowInput = false;

                EventDisplayPrinter _eventPrinter = new EventDisplayPrinter(e.Ereignis, e.EreignisIndex, e.AnzahlEreignisse, e.AnzahlGruppen, DisplayColumns);
                // The status line is tied to the level of the event being shown, which e.Ereignis
                // must supply, so that property may not be null here.
                StatusLinePrinter _statusLinePrinter = new StatusLinePrinter(e.EreignisListe, e.AnzeigeEbenen, e.Ereignis.Ebene, false, DisplayColumns);

                TextLineDisplay _ausgabe = _eventPrinter.PrintDisplay();
                _view.DisplayZeile1 = _ausgabe.GetLine(1);
                _view.DisplayZeile2 = _ausgabe.GetLine(2);
                _view.DisplayZeile3 = _ausgabe.GetLine(3);
                _view.DisplayZeile4 = _ausgabe.GetLine(4);
                _view.DisplayZeile5 = _ausgabe.GetLine(5);
                _view.DisplayZeile6 = _statusLinePrinter.PrintLine();
            }
        }

        private void _displayMachine_ShowInput(object sender, ShowInputEventArgs e)
        {
            if (_view != null)
            {
                _view.DisplayShowInput = true;
                _view.DisplayShowTextlines = false;
                _view.DisplayShowLogo = false;

                _view.InputTitle = e.Title;
                _view.InputLabel1 = e.Label1;
                _view.InputLabel2 = e.Label2;
                _view.InputEntryText1 = e.EntryText1;
                _view.InputEntryText2 = e.EntryText2;
                // An entry field is shown only when its label is non-empty, so passing "" as a
                // label hides that field.
                _view.EntryIsVisible1 = !String.IsNullOrEmpty(e.Label1);
                _view.EntryIsVisible2 = !String.IsNullOrEmpty(e.Label2);
                // Field 2 is highlighted only when FocusedEntry is 2, and any other value,
                // including 0, highlights field 1 like case 1.
                switch (e.FocusedEntry)
                {
                    case 1:
                        _view.EntryBgColor1 = Color.Black;
                        _view.EntryTxtColor1 = Color.White;
                        _view.EntryBgColor2 = Color.Transparent;
                        _view.EntryTxtColor2 = Color.Black;
                        break;

                    case 2:
                        _view.EntryBgColor2 = Color.Black;
                        _view.EntryTxtColor2 = Color.White;
                        _view.EntryBgColor1 = Color.Transparent;
                        _view.EntryTxtColor1 = Color.Black;
                        break;

                    default:
                        _view.EntryBgColor1 = Color.Black;
                        _view.EntryTxtColor1 = Color.White;
                        _view.EntryBgColor2 = Color.Transparent;
                        _view.EntryTxtColor2 = Color.Black;
                        break;
                }
            }
        }

        /// <summary>
        /// Acts only on switched-off group-detector events, where the user is asked whether to
        /// switch the group back on. Any other event code or device type leaves this handler
        /// without effect.
        /// </summary>
        private void _displayMachine_ToggleObjectState(object sender, ToggleObjectStateEventArgs args)
        {
            // Absch/Abmeld erzwingen
          if (args.Ereignis.Code == Codes.absch &&
                args.Ereignis.Typ == DeviceType.DEV_GRPMELD)
            {
                string _frage = "Gruppe " + args.Ereignis.Gruppe + " einschalten?";

                // The object copies panel, group, detector and type from the event, and From and
                // To are the same object, so the command covers exactly that one group.
                EreignisObject zustObject = new EreignisObject()
                {
                    bmz = args.Ereignis.Zentrale,
                    gruppe = args.Ereignis.Gruppe,
                    melder = args.Ereignis.Melder,
                    typ = args.Ereignis.Typ
                };
                Bedienung bef = new Bedienung();
                bef.Befehl = Bedienung.Command.BEF_EINSCHALTEN;
                bef.Bereich = new ZustandsBereich();
                bef.Bereich.From = zustObject;
                bef.Bereich.To = zustObject;

                // The command is built before the question appears, so confirming sends this
                // prepared object, and the question text is logged just before sending.
                _displayMachine.EnterInput(_frage, "", "", async (long g, int m) =>
                {
                    Log.Write(LogCategory.UI, _frage);
                    await SendBedienung(bef);
                });
            }
        }

        //
        // Direktschaltfunktionen:
        //

        private class DirektSchaltInfo
        {
            /// <summary>
            /// The command template sent or, for switchable objects, the object whose on/off state
            /// decides the command.
            /// </summary>
            public Bedienung Bedienung { get; set; }
            /// <summary>
            /// When true, the command is sent only after the user confirms a question.
            /// </summary>
            public bool Rueckfrage { get; set; }
        }

        public enum DirektSchaltKommando
        {
            SummerAus,
            AkustikAb,
            BmzRuecksetzen,
            UeAb,
            BfstAb,
            /// <summary>
            /// Not in the command table; DirektSchaltBefehl closes NoRA for it instead of sending
            /// anything.
            /// </summary>
            Wartung,                // im Grund genommen kein Befehl. Eingabe schließt NORA und öffnet "System-Wartung".
            /// <summary>
            /// Used in place of any parameter that is not a DirektSchaltKommando, and it never
            /// sends anything.
            /// </summary>
            None
        }

        /// <summary>
        /// Direct commands without a question use a plain Bedienung without a range. The three
        /// switchable objects use an EinAusBedienung with an on command, an off command, a template
        /// event for the object and IstAbgeschaltet as its state test.
        /// </summary>
        private void InitDirektSchaltBefehle()
        {
            // übergeordnete "Direktschaltbefehle"
            _direktSchaltBefehle = new Dictionary<DirektSchaltKommando, DirektSchaltInfo>();
            DirektSchaltInfo info;

            // Summer Aus = BEF_ZENTRALENSUMMER_AUS
            info = new DirektSchaltInfo()
            {
                Bedienung = new Bedienung()
                {
                    Befehl = Bedienung.Command.BEF_ZENTRALENSUMMER_AUS
                },
                Rueckfrage = false
            };
            // Dictionary.Add throws on a duplicate key, so each command may appear only once in
            // this method.
            _direktSchaltBefehle.Add(DirektSchaltKommando.SummerAus, info);

            // Akustik Ab/Aus = BEF_ABSCHALTEN       BEF_EINSCHALTEN          EreignisCode=absch,abges EreignisObjektTyp=DEV_AKUSTIK
            info = new DirektSchaltInfo()
            {
                Bedienung = new EinAusBedienung(Bedienung.Command.BEF_EINSCHALTEN,
                                                Bedienung.Command.BEF_ABSCHALTEN,
                                                new Ereignis(Codes.absch, new EreignisObject(0, 0L, 0, DeviceType.DEV_AKUSTIK)),
                                                IstAbgeschaltet),
                Rueckfrage = true
            };
            _direktSchaltBefehle.Add(DirektSchaltKommando.AkustikAb, info);

            // Bmz rücksetzen = BEF_ZENTRALE_RUECKSETZEN
            info = new DirektSchaltInfo()
            {
                Bedienung = new Bedienung()
                {
                    Befehl = Bedienung.Command.BEF_ZENTRALE_RUECKSETZEN
                },
                Rueckfrage = false
            };
            _direktSchaltBefehle.Add(DirektSchaltKommando.BmzRuecksetzen, info);

            // Übertragung Ab/Ein= BEF_ABSCHALTEN       BEF_EINSCHALTEN          EreignisCode=absch,abges EreignisObjektTyp=DEV_UEBERTr
            info = new DirektSchaltInfo()
            {
                Bedienung = new EinAusBedienung(Bedienung.Command.BEF_EINSCHALTEN,
                                                Bedienung.Command.BEF_ABSCHALTEN,
                                                new Ereignis(Codes.absch, new EreignisObject(0, 0L, 0, DeviceType.DEV_UEBERTr)),
                                                IstAbgeschaltet),
                Rueckfrage = true
            };
            _direktSchaltBefehle.Add(DirektSchaltKommando.UeAb, info);

            // BFS Ab/Ein = BEF_FBF_BFS_EIN       BEF_FBF_BFS_AB            EreignisCode=absch,abges EreignisObjektTyp=DEV_FBF
            info = new DirektSchaltInfo()
            {
                Bedienung = new EinAusBedienung(Bedienung.Command.BEF_FBF_BFS_EIN,
                                                Bedienung.Command.BEF_FBF_BFS_AB,
                                                new Ereignis(Codes.absch, new EreignisObject(0, 0L, 0, DeviceType.DEV_FBF)),
                                                IstAbgeschaltet),
                Rueckfrage = true
            };
            _direktSchaltBefehle.Add(DirektSchaltKommando.BfstAb, info);
        }

        /// <summary>
        /// The object counts as off when any event with the same code and device type is present;
        /// the panel reports such events with its own panel and group numbers.
        /// </summary>
        private bool IstAbgeschaltet(Ereignis ev)
        {
            // Example: for the acoustics template with panel 0 and group 0, a present event with
            // code absch and type DEV_AKUSTIK from any panel counts as off. The test runs on a
            // copy of the model's event list.
            return _model.CloneEreignisse().Exists(e => e.Code == ev.Code && e.Typ == ev.Objekt.typ);
        }

        // Callback für Buttons
        public void ButtonDown()
        {
            Log.Write(LogCategory.UI, "Controller.ButtonDown");

            _displayMachine.ButtonDown();
        }

        public void ButtonUp()
        {
            Log.Write(LogCategory.UI, "Controller.ButtonUp");
            _displayMachine.ButtonUp();
        }

        public void ButtonLeft()
        {
            Log.Write(LogCategory.UI, "Controller.ButtonLeft");
            _displayMachine.ButtonLeft();
        }

        public void ButtonRight()
        {
            Log.Write(LogCategory.UI, "Controller.ButtonRight");
            _displayMachine.ButtonRight();
        }

        public void ButtonSelect()
        {
            Log.Write(LogCategory.UI, "Controller.ButtonSelect");
            _displayMachine.ButtonSelect();
        }

        public void ButtonNextLevel()
        {
            Log.Write(LogCategory.UI, "Controller.ButtonNextLevel");
            _displayMachine.ButtonNext();
        }

        public void ButtonOk()
        {
            Log.Write(LogCategory.UI, "Controller.ButtonOk");
            _displayMachine.ButtonOk();
        }

        public void ButtonCancel()
        {
            Log.Write(LogCategory.UI, "Controller.ButtonCancel");
            _displayMachine.ButtonCancel();
        }

        public void ButtonDigit(object digit)
        {
            _displayMachine.ButtonDigit(digit);
        }

        // Direktschaltbefehle
        internal void DirektSchaltBefehl(object param)
        {
            // Null or any parameter of another type ends up as None, and nothing is sent.
            DirektSchaltKommando _direktBefehlParam = DirektSchaltKommando.None;
            if (param is DirektSchaltKommando)
            {
                _direktBefehlParam = (DirektSchaltKommando)param;
            }

            if (_direktBefehlParam == DirektSchaltKommando.Wartung)
            {
                _noraIrasInterface.CloseNora();
            }
            else
            {
                if ((_direktBefehlParam != DirektSchaltKommando.None ) &&
                    (_direktSchaltBefehle.TryGetValue(_direktBefehlParam, out var info)))
                {
                    // Called without await, so this method returns before the question appears or
                    // the command is sent, and the bool result of sending is not used.
                    BefehlSendenAsync(info);
                }
            }
        }

        private async void BefehlSendenAsync(DirektSchaltInfo info)
        {
            if (info.Rueckfrage)
            {
                // Only the EinAusBedienung entries have Rueckfrage set; the plain entries have no
                // Bereich here and must keep Rueckfrage false to avoid reaching this line.
                string _geraeteTyp = DeviceTypeToString.Get(info.Bedienung.Bereich.From.typ);
                string _onOffString = "";

                // The command is read once, when the question is asked. Confirming sends this same
                // command even if the object's state has changed in between.
                Bedienung.Command befehl = info.Bedienung.Befehl;
                if (befehl == Bedienung.Command.BEF_ABSCHALTEN ||
                    befehl == Bedienung.Command.BEF_FBF_BFS_AB)
                {
                    // Example: a Befehl of BEF_ABSCHALTEN yields the question "<device type> Ab?",
                    // and a command that is neither on nor off leaves the suffix empty, giving
                    // "<device type> ?".
                    _onOffString = "Ab";
                }
                else if (befehl == Bedienung.Command.BEF_EINSCHALTEN ||
                         befehl == Bedienung.Command.BEF_FBF_BFS_EIN)
                {
                    _onOffString = "Ein";
                }

                string _frage = _geraeteTyp + " " + _onOffString + "?";

                _displayMachine.EnterInput(_frage, "", "", async (long g, int m) =>
                {
                    Log.Write(LogCategory.UI, _frage);
                    // A new Bedienung is built from the command and From alone, so To equals From
                    // and the range covers that single object.
                    await SendBedienung(befehl, info.Bedienung.Bereich.From);
                });
            }
            else
            {
                // Sent at once without a question, with the unchanged template object from the
                // table.
                await SendBedienung(info.Bedienung);
            }
        }

        #region Befehle an die BMZ

        /// <summary>
        /// sendet einen Einschalten- bzw. Ausschalten-Befehl (An/Aus/Ein/Auf/Zu)
        /// </summary>
        public virtual async Task<bool> SendBedienung(Bedienung.Command befehl, EreignisObject objekt, EreignisObject _objectto = null)
        {
            // If no end object is given, the range starts and ends at objekt, covering a single
            // object.
            EreignisObject _objectTo = _objectto == null ? objekt : _objectto;

            var bef = new Bedienung();
            bef.Befehl = befehl;
            bef.Bereich = new ZustandsBereich();
            bef.Bereich.From = objekt;
            bef.Bereich.To = _objectTo;

            return await SendBedienung(bef);
        }

        public virtual async Task<bool> SendBedienung(Bedienung bedienung)
        {
            // Every command path of the controller ends here, and the bool result comes straight
            // from BedienungSender.Send.
            return await _bedienungSender.Send(bedienung);
        }
        #endregion Befehle an die BMZ

        /// <summary>
        /// Opens the project list (only the stand-alone app shows the key).
        /// </summary>
        public void ProjektSettingsBefehl()
        {
            // Only sets the static App flag that opens the side menu, and the controller's own
            // state does not change.
            App.MenuIsPresented = true;
        }

        #region User-Guide?!

        private void LogMainMenu()
        {
            Log.Write(LogCategory.Menu, "NORA Text-Menu!");
            // Writes the whole menu tree to the Menu log category, starting at depth 0.
            LogMenuItem(_textMenu.MainMenu, 0);
        }

        private void LogMenuItem(TextMenuItem menu, int depth)
        {
            // Four spaces per level, so an item at depth 2 is logged with 8 leading spaces.
            string _indent = new string(' ', depth * 4);
            Log.Write(LogCategory.Menu, _indent + menu.Name);
            // Recursion logs each item before its subitems, so the log reads as a depth-first
            // outline of the menu.
            for (int i = 0; i < menu.Subitems.Count; i++)
            {
                LogMenuItem(menu.Subitems[i], depth + 1);
            }
        }
        #endregion User-Guide?!
    }
}
