/*
 * Drives a small text display through a state machine with logo, layer (event list), menu, check
 * and input states, turning hardware button calls and periodic Update calls into events on _stm.
 * Handlers registered in BuildMachine do the work and report what to draw only by raising
 * ShowLogo, ShowEvent, ShowMenu and ShowInput, or ToggleObjectState for a selected event. Handlers
 * often fire further events from inside a transition, so a menu timeout runs CheckEvents, which
 * fires EventExists or NoEvents to move on to a layer or the logo. The current layer, event index,
 * menu item, menu index, input data and the last menu activity time are shared fields that the
 * handlers read and update.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Collections.Generic;
using NoRA.Controller;
using NoRA.Helper;
using Range = NoRA.Helper.Range;
using NoRA.Model;

namespace NoRA.Controller
{
    /// <summary>
    /// EreignisIndex is zero-based within the current layer's events, while EreignisListe holds the
    /// events of every layer, not only the shown one.
    /// </summary>
    public class ShowEventEventArgs : EventArgs
    {
        public NoraEreignis Ereignis { get; set; }
        public int EreignisIndex { get; set; }
        public int AnzahlGruppen { get; set; }
        public int AnzahlEreignisse { get; set; }
        public List<NoraEreignis> EreignisListe { get; set; }
        public List<NoraAnzeigeEbene> AnzeigeEbenen { get; set; }
    }

    /// <summary>
    /// Index is the zero-based position of the highlighted entry among Item's subitems.
    /// </summary>
    public class ShowMenuEventArgs : EventArgs
    {
        public TextMenuItem Item { get; set; }
        public int Index { get; set; }
        public List<NoraEreignis> EreignisListe { get; set; }
        public List<NoraAnzeigeEbene> AnzeigeEbenen { get; set; }
    }

    /// <summary>
    /// FocusedEntry is 1 or 2 and tells which of the two entry fields receives digits.
    /// </summary>
    public class ShowInputEventArgs : EventArgs
    {
        public string Title { get; set; }
        public string Label1 { get; set; }
        public string Label2 { get; set; }
        public int FocusedEntry { get; set; }
        public string EntryText1 { get; set; }
        public string EntryText2 { get; set; }
    }

    public class ToggleObjectStateEventArgs : EventArgs
    {
        public NoraEreignis Ereignis { get; set; }
    }

    public class DisplayMachine
    {
        /// <summary>
        /// Check is only a passing state: its handler CheckEvents immediately fires EventExists or
        /// NoEvents to leave it for Ebene or Logo.
        /// </summary>
        enum States
        {
            Logo,
            Ebene,
            Menu,
            Check,
            Input,
        }

        /// <summary>
        /// Only the state and event combinations registered in BuildMachine have handlers here.
        /// </summary>
        public enum Events
        {
            EventExists,       // ─────────────────────────────────────── irgendein Ereignis liegt in einer Ebene vor
            EnterMenu,
            LeaveMenu,
            BtnDown,
            BtnUp,
            BtnRight,
            BtnLeft,
            Timeout,            // ─────────────────────────────────────── Timeout
            BtnCancel,          // ─────────────────────────────────────── der Cancel Knopf wurde gedrückt (HW-Button)
            BtnOk,
            BtnSelect,          // ─────────────────────────────────────── der Select Knopf wurde gedrückt (HW-Button)
            BtnNext,
            NoEvents,           // ─────────────────────────────────────── kein Ereignis liegt in einer Ebene vor
            EnterInput,
            LeaveInput,
            BtnDigit,
            Update,
            EnterList,
            LeaveList,
        }

        /// <summary>
        /// The machine starts in Logo, and the closing Update event runs ActivateLogo; handlers
        /// subscribed to ShowLogo after construction do not see that first call.
        /// </summary>
        public DisplayMachine(DisplayController controller, INotifierBmzModel model)
        {
            _controller = controller;
            _model = model;

            _stm = new StateMachine<States, Events>(States.Logo);
            BuildMachine();

            _alleEreignisse = new List<NoraEreignis>();
            _ebenenEreignisse = new List<NoraEreignis>();
            _menuIndex = 0;
            _menuItem = null;
            _menuTime = DateTime.MinValue;

            _stm.Event(Events.Update);
        }

        private void BuildMachine()
        {
            // Each Build call ties a source state and event to a target state and the handler run
            // for it; handlers receive the object passed along with the event, such as InputData
            // or a digit.
            _stm.Build(States.Logo, Events.EventExists, States.Ebene, ActivateEbene);
            _stm.Build(States.Logo, Events.EnterMenu, States.Menu, ActivateMenu);
            _stm.Build(States.Logo, Events.BtnNext, States.Menu, ActivateMenu);                       // ──── bei Next wird das Menü aktiviert
            _stm.Build(States.Logo, Events.Update, States.Logo, ActivateLogo);
            _stm.Build(States.Logo, Events.EnterInput, States.Input, InputInEvent);

            _stm.Build(States.Ebene, Events.BtnDown, States.Ebene, NextEvent);                        // ──── Normale Bedienung zum Blättern in einer Ereignisliste 
            _stm.Build(States.Ebene, Events.BtnUp, States.Ebene, PrevEvent);
            _stm.Build(States.Ebene, Events.EventExists, States.Check, CheckEvents);                  // ──── nach einem Event wird geprüft, ob immno noch Events vorliegen
            _stm.Build(States.Ebene, Events.NoEvents, States.Logo, ActivateLogo);                     // ──── wenn danach, keine Events mehr vorliegen, dann zu Logo
            _stm.Build(States.Ebene, Events.BtnNext, States.Ebene, NextEbene);                        // ──── auf die nächste Ebene blättern
            _stm.Build(States.Ebene, Events.EnterMenu, States.Menu, ActivateMenu);                    // ──── Eingangstaste Menu - (Timeout außerhalb checken und "LeaveMenu" triggern)
            _stm.Build(States.Ebene, Events.Update, States.Ebene, UpdateEvent);
            _stm.Build(States.Ebene, Events.EnterInput, States.Input, InputInEvent);                  // ──── Input im Event aktivieren
            // Select in a layer asks listeners to toggle the shown event's object; the state stays
            // Ebene.
            _stm.Build(States.Ebene, Events.BtnSelect, States.Ebene, EventToggleState);

            // Leaving the menu, by LeaveMenu, Timeout or Next, goes through Check, so the display
            // returns to a layer if events exist and to the logo otherwise.
            _stm.Build(States.Menu, Events.LeaveMenu, States.Check, CheckEvents);
            _stm.Build(States.Menu, Events.BtnDown, States.Menu, NextMenu);                           // ──── Normale Bedienung zum im Menu Blättern
            _stm.Build(States.Menu, Events.BtnUp, States.Menu, PrevMenu);
            _stm.Build(States.Menu, Events.BtnRight, States.Menu, EnterSubmenu);                      // ──── High Level Befehle 
            _stm.Build(States.Menu, Events.BtnLeft, States.Menu, LeaveSubmenu);                       // ──── High Level Befehle 
            _stm.Build(States.Menu, Events.Timeout, States.Check, CheckEvents);                       // ──── Timeout im Menu
            _stm.Build(States.Menu, Events.BtnCancel, States.Menu, LeaveSubmenu);                     // ──── High Level Befehle 
            _stm.Build(States.Menu, Events.BtnOk, States.Menu, EnterSubmenu);                         // ──── High Level Befehle 
            _stm.Build(States.Menu, Events.BtnSelect, States.Menu, EnterSubmenu);                     // ──── High Level Befehle 
            _stm.Build(States.Menu, Events.BtnNext, States.Check, CheckEvents);                       // ──── High Level Befehle 
            // New events while in the menu only redraw the current menu item, or close the menu
            // when it is at the top level (see ReactivateMenu).
            _stm.Build(States.Menu, Events.EventExists, States.Menu, ReactivateMenu);
            _stm.Build(States.Menu, Events.EnterInput, States.Input, InputInMenu);                    // ──── Input im Menu im Display aktieren, Task wird woanders behandelt 
            _stm.Build(States.Menu, Events.BtnDigit, States.Menu, EnterSubmenu);                      // ──── Zur gefundenen Zahlentaste wird ein Untermenü aufgerufen
            _stm.Build(States.Menu, Events.Update, States.Menu, UpdateMenu);

            _stm.Build(States.Check, Events.EventExists, States.Ebene, ActivateEbene);
            _stm.Build(States.Check, Events.NoEvents, States.Logo, ActivateLogo);

            // Both ways out of Input go back to Menu via ReactivateMenu; input started from a
            // layer or the logo makes the main menu current, so ReactivateMenu then fires
            // LeaveMenu and the display falls back through Check.
            _stm.Build(States.Input, Events.LeaveInput, States.Menu, ReactivateMenu);
            _stm.Build(States.Input, Events.BtnCancel, States.Menu, ReactivateMenu);
            // Ok stays in Input only until AcceptThisInput fires LeaveInput at its end.
            _stm.Build(States.Input, Events.BtnOk, States.Input, AcceptThisInput);
            // Up and Down both just switch the focused field.
            _stm.Build(States.Input, Events.BtnUp, States.Input, NextInputEntry);
            _stm.Build(States.Input, Events.BtnDown, States.Input, NextInputEntry);
            _stm.Build(States.Input, Events.BtnDigit, States.Input, InputDigit);
            _stm.Build(States.Input, Events.BtnLeft, States.Input, RemoveLastDigit);
        }

        /// <summary>
        /// Reads the main menu from the controller on every access and stores it in _mainMenu,
        /// which ReactivateMenu compares by reference with _menuItem.
        /// </summary>
        public TextMenuItem MainMenu
        {
            get
            {
                _mainMenu = _controller.GetNoraTextMenu().MainMenu;
                return _mainMenu;
            }
        }

        /// <summary>
        /// Set from outside when events change; Update clears it only outside the menu, so while
        /// the menu is open the re-check waits until the menu is left.
        /// </summary>
        public bool EventsChanged { get; set; }

        /// <summary>
        /// Meant for periodic calls: it re-checks layers when events changed, closes the menu after
        /// 30 seconds without menu activity, and then redraws whatever the current state shows.
        /// </summary>
        public void Update()
        {
            ZenteRen.Log.Write(LogCategory.UI, "Display.Update()");

            if (_stm.CurrentState != States.Menu && EventsChanged)
            {
                EventsChanged = false;
                CheckEvents();
            }

            // DateTime.MinValue in _menuTime means no menu timer is running; it is reset before
            // Timeout so the timeout fires once. With the last menu button 31 seconds ago the
            // difference exceeds 30 s and Timeout moves Menu to Check; at exactly 30 s nothing
            // happens yet.
            if (_menuTime != DateTime.MinValue)
            {
                if ((DateTime.Now - _menuTime) > TimeSpan.FromSeconds(30))
                {
                    _menuTime = DateTime.MinValue;

                    _stm.Event(Events.Timeout);
                }
            }
            _stm.Event(Events.Update);
        }

        /// <summary>
        /// Re-resolves the open menu item after the controller's menu may have been rebuilt, by
        /// following the stored Path of indices from the new main menu.
        /// </summary>
        public void UpdateMenuItems()
        {
            if (_menuItem != null)
            {
                List<int> path = _menuItem.Path;
                TextMenuItem mainMenu = _controller.GetNoraTextMenu().MainMenu;

                var item = mainMenu;
                // The walk stops at an index out of range or at a child without subitems, so
                // _menuItem ends on the main menu or an item that has subitems; for path [2, 0] it
                // takes Subitems[2] if that has children, then its Subitems[0] under the same
                // rule.
                foreach (int i in path)
                {
                    if (i >= item.Subitems.Count)
                        break;

                    if (item.Subitems[i].Subitems.Count == 0)
                        break;

                    item = item.Subitems[i];
                }

                _mainMenu = mainMenu;
                _menuItem = item;
            }
        }

        private void CheckEvents()
        {
            CheckEvents(null);
        }

        /// <summary>
        /// Searches from layer id 1 and accepts the found id only inside the constant layer range;
        /// an id outside that range leads to NoEvents.
        /// </summary>
        private void CheckEvents(object data)
        {
            _levelId = FindNextLevelWithEvents(1);
            if (_levelId >= ZenteRen.Constants.LAYER_MIN_FAT_LAYER && _levelId <= ZenteRen.Constants.LAYER_MAX_FAT_LAYER)
            {
                _stm.Event(Events.EventExists);
                return;
            }

            _stm.Event(Events.NoEvents);
        }

        /// <summary>
        /// Moves to the next layer after the current one that has events and shows its first event;
        /// when none follows it fires EnterMenu, so Next cycles from the last layer into the menu.
        /// </summary>
        private void NextEbene(object obj)
        {
            _levelId = FindNextLevelWithEvents(_levelId + 1);
            if (_levelId >= ZenteRen.Constants.LAYER_MIN_FAT_LAYER && _levelId <= ZenteRen.Constants.LAYER_MAX_FAT_LAYER)
            {
                _eventIndex = 0;
                _stm.Event(Events.Update);
                return;
            }
            _stm.Event(Events.EnterMenu);
        }

        /// <summary>
        /// Reloads all events from the model, then scans the display layers in list order for the
        /// first one whose Id is at least startId and has events, caching that layer's events in
        /// _ebenenEreignisse. Because the scan follows list order rather than Id order, a lower Id
        /// listed later can still be chosen. If nothing matches, _ebenenEreignisse keeps its old
        /// content.
        /// </summary>
        int FindNextLevelWithEvents(int startId)
        {
            _alleEreignisse = _model.CloneEreignisse();

            var ebenen = _model.AnzeigeEbenen;
            for (int i = 0; i < ebenen.Count; i++)
            {
                var ebene = ebenen[i];
                if (ebene.Id >= startId)
                {
                    var events = _alleEreignisse.Where(ev => ev.Ebene == ebene.Id);
                    if (events.Any())
                    {
                        // Copied into a list so the lazy Where query is evaluated once against
                        // this snapshot.
                        _ebenenEreignisse = new List<NoraEreignis>(events);
                        return ebene.Id;
                    }
                }
            }
            return ZenteRen.Constants.LAYER_UNKNOWN;
        }

        /// <summary>
        /// State of one two-field numeric input: CurrentEntry (1 or 2) selects the field digits go
        /// to, and the two actions run when Ok is pressed.
        /// </summary>
        class InputData
        {
            public int CurrentEntry { get; set; } = 0;
            public string InputTitle { get; set; } = "";
            public string InputLabel1 { get; set; } = "";
            public string InputLabel2 { get; set; } = "";
            public string EntryText1 { get; set; } = "";
            public string EntryText2 { get; set; } = "";
            public Action<long, int> AcceptAction { get; set; } = null;
            public Action ReworkAction { get; set; } = null;
        }

        // öffentliche Methoden
        public void ButtonDown()
        {
            _stm.Event(Events.BtnDown);
        }

        public void ButtonUp()
        {
            _stm.Event(Events.BtnUp);
        }

        public void ButtonNext()
        {
            _stm.Event(Events.BtnNext);
        }

        public void ButtonLeft()
        {
            _stm.Event(Events.BtnLeft);
        }

        public void ButtonRight()
        {
            _stm.Event(Events.BtnRight);
        }

        public void ButtonSelect()
        {
            _stm.Event(Events.BtnSelect);
        }

        public void ButtonOk()
        {
            _stm.Event(Events.BtnOk);
        }

        public void ButtonCancel()
        {
            _stm.Event(Events.BtnCancel);
        }

        /// <summary>
        /// The shorter overloads start with empty fields and no rework action.
        /// </summary>
        public void EnterInput(string title, string label1, string label2, Action<long, int> acceptAction)
        {
            EnterInput(title, label1, label2, "", "", acceptAction);
        }

        public void EnterInput(string title, string label1, string label2, string entry1, string entry2, Action<long, int> acceptAction)
        {
            EnterInput(title, label1, label2, entry1, entry2, acceptAction, null);
        }

        /// <summary>
        /// Focus starts on field 1 when entry1 is blank and on field 2 otherwise, so a prefilled
        /// first value lets the user go on with the second. The InputData travels as the event's
        /// data and is taken over by InputInMenu or InputInEvent.
        /// </summary>
        public void EnterInput(string title, string label1, string label2, string entry1, string entry2, Action<long, int> acceptAction, Action reworkAction)
        {
            _stm.Event(Events.EnterInput, new InputData()
            {
                InputTitle = title,
                InputLabel1 = label1,
                InputLabel2 = label2,
                CurrentEntry = string.IsNullOrWhiteSpace(entry1) ? 1 : 2,
                EntryText1 = entry1,
                EntryText2 = entry2,
                AcceptAction = acceptAction,
                ReworkAction = reworkAction
            });
        }

        /// <summary>
        /// The digit's text is used as a 1-based menu number in Menu and as text appended to the
        /// focused field in Input.
        /// </summary>
        public void ButtonDigit(object digit)
        {
            _stm.Event(Events.BtnDigit, digit);
        }

        public void EnterList(string title, List<NoraObjekt> elements)
        {
        }

        public void LeaveMenu()
        {
            _stm.Event(Events.LeaveMenu);
        }

        // Eventknöpfe
        void NextEvent(object data)
        {
            // The raw index plus or minus one is passed on; ShowThisEvent brings it into range
            // with Range.Count.
            ShowThisEvent(_eventIndex + 1);
        }

        void PrevEvent(object data)
        {
            ShowThisEvent(_eventIndex - 1);
        }

        void NextMenu(object data)
        {
            // Each menu button restarts the 30 second timeout that Update checks.
            _menuTime = DateTime.Now;
            ShowThisMenu(_menuIndex + 1);
        }

        void PrevMenu(object data)
        {
            _menuTime = DateTime.Now;
            ShowThisMenu(_menuIndex - 1);
        }

        /// <summary>
        /// At the top level it closes the menu by firing LeaveMenu; in a submenu it restarts the
        /// timeout and redraws the remembered position.
        /// </summary>
        void ReactivateMenu(object data)
        {
            if (_menuItem == _mainMenu)
            {
                _stm.Event(Events.LeaveMenu);
            }
            else
            {
                _menuTime = DateTime.Now;
                ShowThisMenu(_menuIndex);
            }
        }

        void UpdateMenu(object data)
        {
            ShowThisMenu(_menuIndex);
        }

        /// <summary>
        /// With a digit as data, "3" selects index 2 first; a digit with no matching item is
        /// ignored, and text that is not a number makes int.Parse throw. An item with subitems
        /// becomes the current menu shown from its first entry, otherwise its action runs and the
        /// menu stays where it is.
        /// </summary>
        void EnterSubmenu(object data)
        {
            if (_menuItem == null)
                return;

            if (data != null)
            {
                int index = int.Parse(data.ToString()) - 1;
                if (index >= 0 && index < _menuItem.Subitems.Count)
                    _menuIndex = index;
                else
                    return;
            }

            _menuTime = DateTime.Now;
            if (_menuIndex < _menuItem.Subitems.Count)
            {
                TextMenuItem item = _menuItem.Subitems[_menuIndex];
                if (item.Subitems.Count > 0)
                {
                    _menuItem = item;
                    ShowThisMenu(0);
                }
                else
                {
                    item.ExecuteAction();
                }
            }
        }

        /// <summary>
        /// Goes to the parent menu, shown from its first entry, or fires LeaveMenu when already at
        /// the root.
        /// </summary>
        void LeaveSubmenu(object data)
        {
            if (_menuItem == null)
                return;

            _menuTime = DateTime.Now;
            if (_menuItem.Parent != null)
            {
                _menuItem = _menuItem.Parent;
                ShowThisMenu(0);
            }
            else
            {
                _stm.Event(Events.LeaveMenu);
            }
        }

        void ShowThisEvent(int index)
        {
            // With an empty event list the following check fails and nothing is raised.
            _eventIndex = Range.Count(index, _ebenenEreignisse.Count);
            if (_eventIndex < _ebenenEreignisse.Count)
            {
                NoraEreignis evt = _ebenenEreignisse[_eventIndex];
                // Counts distinct Gruppe values: events in groups 5, 5 and 7 give 2 groups.
                int groupCount = _ebenenEreignisse.GroupBy(ev => ev.Gruppe).Select(g => new { Key = g.Key, Value = g.ToList() }).Count();
                OnShowEvent(this, new ShowEventEventArgs()
                {
                    Ereignis = evt,
                    EreignisIndex = _eventIndex,
                    AnzahlEreignisse = _ebenenEreignisse.Count,
                    AnzahlGruppen = groupCount,
                    EreignisListe = _alleEreignisse,
                    AnzeigeEbenen = _model.AnzeigeEbenen,
                });
            }
        }

        /// <summary>
        /// Without a current menu item nothing is drawn and _menuIndex is left unchanged.
        /// </summary>
        void ShowThisMenu(int index)
        {
            if (_menuItem != null)
            {
                _menuIndex = Range.Count(index, _menuItem.Subitems.Count);
                OnShowMenu(this, new ShowMenuEventArgs()
                {
                    Item = _menuItem,
                    Index = _menuIndex,
                    EreignisListe = _alleEreignisse,
                    AnzeigeEbenen = _model.AnzeigeEbenen,
                });
            }
        }

        /// <summary>
        /// Appends the digit text to the focused field, with field 1 used for any CurrentEntry
        /// other than 2; digits arriving with no input data are dropped.
        /// </summary>
        void InputDigit(object data)
        {
            if (_inputData != null)
            {
                var digit = data.ToString();

                if (_inputData.CurrentEntry == 2)
                {
                    _inputData.EntryText2 += digit;
                }
                else
                {
                    _inputData.EntryText1 += digit;
                }

                ShowThisInput();
            }
        }

        /// <summary>
        /// Removes one character from the focused field, leaving an empty field as it is but still
        /// redrawing.
        /// </summary>
        void RemoveLastDigit(object data)
        {
            if (_inputData != null)
            {
                if (_inputData.CurrentEntry == 2)
                {
                    if (_inputData.EntryText2.Length > 0)
                        _inputData.EntryText2 = _inputData.EntryText2.Remove(_inputData.EntryText2.Length - 1);
                }
                else
                {
                    if (_inputData.EntryText1.Length > 0)
                        _inputData.EntryText1 = _inputData.EntryText1.Remove(_inputData.EntryText1.Length - 1);
                }

                ShowThisInput();
            }
        }

        #region Zustand: Bildschirm

        public event Action ShowLogo;

        public event EventHandler<ShowEventEventArgs> ShowEvent;

        protected virtual void OnShowEvent(object sender, ShowEventEventArgs args)
        {
            ShowEvent?.Invoke(sender, args);
        }

        public event EventHandler<ShowMenuEventArgs> ShowMenu;

        protected virtual void OnShowMenu(object sender, ShowMenuEventArgs args)
        {
            ShowMenu?.Invoke(sender, args);
        }

        #endregion Zustand: Bildschirm

        #region Zustand Ereignisse

        /// <summary>
        /// Indexes the current layer's list with _eventIndex directly, so it relies on
        /// ShowThisEvent having set that index within range.
        /// </summary>
        void EventToggleState(object data)
        {
            OnToggleObjectState(this, new ToggleObjectStateEventArgs()
            {
                Ereignis = _ebenenEreignisse[_eventIndex]
            });
        }

        void UpdateEvent(object data)
        {
            ShowThisEvent(_eventIndex);
        }

        /// <summary>
        /// Entering a layer starts at its first event.
        /// </summary>
        void ActivateEbene(object obj)
        {
            _eventIndex = 0;
            ShowThisEvent(_eventIndex);
        }

        #endregion Zustand Ereignisse

        #region Zustand Menu

        /// <summary>
        /// Opens the main menu at its first entry and starts the timeout.
        /// </summary>
        void ActivateMenu(object data)
        {
            _menuItem = MainMenu;
            _menuTime = DateTime.Now;
            ShowThisMenu(0);
        }

        void ActivateLogo(object data)
        {
            ShowLogo?.Invoke();
        }

        #endregion Zustand Menu

        #region Zustand: Input

        public event EventHandler<ShowInputEventArgs> ShowInput;

        protected virtual void OnShowInput(object sender, ShowInputEventArgs args)
        {
            ShowInput?.Invoke(sender, args);
        }

        public event EventHandler<ToggleObjectStateEventArgs> ToggleObjectState;

        protected virtual void OnToggleObjectState(object sender, ToggleObjectStateEventArgs args)
        {
            ToggleObjectState?.Invoke(sender, args);
        }

        /// <summary>
        /// Data that is not InputData sets _inputData to null, and then nothing is shown.
        /// </summary>
        void InputInMenu(object data)
        {
            _inputData = data as InputData;
            if (_inputData != null)
            {
                ShowThisInput();
            }
        }

        /// <summary>
        /// Coming from the logo or a layer, the main menu is made current so leaving the input
        /// returns via ReactivateMenu straight to LeaveMenu and then Check.
        /// </summary>
        void InputInEvent(object data)
        {
            _menuItem = MainMenu;
            _menuIndex = 0;
            InputInMenu(data);
        }

        void NextInputEntry(object data)
        {
            if (_inputData != null)
            {
                // Toggles between fields 1 and 2; any other value goes to 1.
                _inputData.CurrentEntry = (_inputData.CurrentEntry == 1) ? 2 : 1;
                ShowThisInput();
            }
        }

        /// <summary>
        /// Requires _inputData to be set; the callers check it first.
        /// </summary>
        void ShowThisInput()
        {
            OnShowInput(this, new ShowInputEventArgs()
            {
                Title = _inputData.InputTitle,
                Label1 = _inputData.InputLabel1,
                Label2 = _inputData.InputLabel2,
                FocusedEntry = _inputData.CurrentEntry,
                EntryText1 = _inputData.EntryText1,
                EntryText2 = _inputData.EntryText2,
            });
        }

        /// <summary>
        /// Empty or unparsable text gives 0, so "" or "12a" yield 0; entry1 is parsed as long and
        /// entry2 as int, so a second value beyond int range also gives 0. The accept action runs
        /// before the rework action, and LeaveInput is fired even without input data.
        /// </summary>
        void AcceptThisInput(object data)
        {
            if (_inputData != null)
            {
                long entry1;
                if (!Int64.TryParse(_inputData.EntryText1, out entry1))
                {
                    entry1 = 0;
                }

                int entry2;
                if (!int.TryParse(_inputData.EntryText2, out entry2))
                {
                    entry2 = 0;
                }

                _inputData.AcceptAction?.Invoke(entry1, entry2);
                _inputData.ReworkAction?.Invoke();
            }

            _stm.Event(Events.LeaveInput);
        }

        #endregion Zustand: Input

        /// <summary>
        /// _eventIndex indexes _ebenenEreignisse, _menuIndex the subitems of _menuItem, and
        /// _levelId is the id of the layer now shown.
        /// </summary>
        int _eventIndex;
        int _menuIndex;
        int _levelId;

        /// <summary>
        /// Time of the last menu activity; DateTime.MinValue means no timeout is pending.
        /// </summary>
        DateTime _menuTime;
        TextMenuItem _menuItem;
        InputData _inputData;

        INotifierBmzModel _model;
        DisplayController _controller;
        StateMachine<States, Events> _stm;

        /// <summary>
        /// _alleEreignisse is the last snapshot of all events from the model, _ebenenEreignisse the
        /// part of it in the current layer.
        /// </summary>
        List<NoraEreignis> _alleEreignisse;
        List<NoraEreignis> _ebenenEreignisse;
        TextMenuItem _mainMenu;
    }
}
