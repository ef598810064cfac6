using System;
using System.Linq;

namespace NoRA.Helper
{
    /// <summary>
    /// Table-driven state machine over two enums: the table has one row per state and one column
    /// per event plus an extra column for the state-entry step, so each row holds _nEvents + 1
    /// cells.
    /// </summary>
    public class StateMachine<TStates, TEvents>
        where TStates : struct, IConvertible, IComparable
        where TEvents : struct, IConvertible, IComparable
    {
        private TStates[] _transitions;
        private Action<object>[] _actions;
        private Action<object> _currentAction;
        private TStates _currentState;
        private readonly int EV_STATE_INIT;
        private int _currentEvent;
        private object _currentData;
        private bool _eventLoopActive;
        private bool _eventsTodo;
        /// <summary>
        /// Counts enum members, so the table is only correct when both enums are numbered 0..n-1
        /// without gaps; a member with a larger value would index past its row or past the array.
        /// </summary>
        private readonly int _nStates = Enum.GetValues(typeof(TStates)).Length;
        private readonly int _nEvents = Enum.GetValues(typeof(TEvents)).Length;
        private object _sync;

        public TStates CurrentState => _currentState;

        static StateMachine()
        {
            // Runs once per closed generic type; the struct constraint alone would still admit int
            // or other convertible structs, so this rejects everything but enums.
            if (!(default(TStates) is Enum))
            {
                throw new ArgumentException("TStates must be an enumerated type!");
            }

            if (!(default(TEvents) is Enum))
            {
                throw new ArgumentException("TEvents must be an enumerated type!");
            }
        }

        public StateMachine(TStates initialState)
        {
            // Example: 3 states and 4 events give 3 * 5 = 15 cells, the fifth cell of each row
            // being the entry column.
            _transitions = new TStates[_nStates * (_nEvents + 1)];
            _actions = new Action<object>[_nStates * (_nEvents + 1)];
            // The entry column takes the index one past the last event, so it can never collide
            // with a real event value.
            EV_STATE_INIT = _nEvents;
            _sync = new object();

            _currentEvent = 0;
            _currentState = initialState;
            _eventLoopActive = false;

            // Default table: every event keeps the current state and runs no action, until Build
            // or InitAsEventFaultSensible overwrites cells.
            InitAsEventTolerant();
        }

        /// <summary>
        /// baut einen Index für Speicher in einem 2-dimensionalen Array auf (mit Wrap-Around beim letzten Spaltenelement)
        /// </summary>
        private int INDEX(int _state, int _event)
        {
            // Example with 4 events: state 2, event 1 maps to 2 * 5 + 1 = 11.
            return (_state * (_nEvents + 1)) + _event;
        }

        /// <summary>
        /// baut einen Index für Speicher in einem 2-dimensionalen Array auf (mit Wrap-Around beim letzten Spaltenelement)
        /// </summary>
        private int INDEX(TStates _state, int _event)
        {
            return INDEX(_state.ToInt32(null), _event);
        }

        /// <summary>
        /// baut einen Index für Speicher in einem 2-dimensionalen Array auf (mit Wrap-Around beim letzten Spaltenelement)
        /// </summary>
        private int INDEX(TStates _state, TEvents _event)
        {
            return INDEX(_state.ToInt32(null), _event.ToInt32(null));
        }

        /// <summary>
        /// Initialisiert alle Tabelleneinträge mit Statuswechsel auf den gleichen Zustand
        /// </summary>
        private void InitAsEventTolerant()
        {
            foreach (TStates _allstates in Enum.GetValues(typeof(TStates)).Cast<TStates>())
            {
                // Runs up to and including _nEvents so the entry column is reset too.
                for (int _evval = 0; _evval <= _nEvents; _evval++)
                {
                    int _index = INDEX(_allstates, _evval);
                    _transitions[_index] = _allstates;
                    _actions[_index] = null;
                }
            }
        }

        /// <summary>
        /// Initialisiert alle Tabelleneinträge mit Statuswechsel auf den gleichen Zustand und einer Aktion bei Auftreten eines Événements
        ///   OnInit wird nicht auf errorAction initialisiert.
        /// </summary>
        public void InitAsEventFaultSensible(Action<object> errorAction)
        {
            foreach (TStates _allstates in Enum.GetValues(typeof(TStates)).Cast<TStates>())
            {
                // The entry column is set to stay put with no action, so entering a state never
                // fires errorAction; only the real event columns below get it.
                int _index = INDEX(_allstates, EV_STATE_INIT);
                _transitions[_index] = _allstates;
                _actions[_index] = null;

                for (int _evval = 0; _evval < _nEvents; _evval++)
                    {
                    _index = INDEX(_allstates, _evval);
                    _transitions[_index] = _allstates;
                    _actions[_index] = errorAction;
                    }
            }
        }

        /// <summary>
        /// Trägt in die beiden Tabellen Wechselzustand und Aktion ein
        /// </summary>
        public void Build(TStates state, TEvents ev, TStates nextState, Action<object> action)
        {
            // Later calls for the same state and event overwrite earlier ones, so the last Build
            // wins.
            _transitions[INDEX(state, ev)] = nextState;
            _actions[INDEX(state, ev)] = action;
        }

        /// <summary>
        /// Trägt in die beiden Tabellen bei Abarbeiten des State-Änderungs-Événements Wechselzustand und Aktion ein
        /// </summary>
        public void OnInit(TStates state, TStates nextState, Action<object> action)
        {
            // nextState different from state makes entering this state chain straight on to
            // nextState after running the action.
            _transitions[INDEX(state, EV_STATE_INIT)] = nextState;
            _actions[INDEX(state, EV_STATE_INIT)] = action;
        }

        public void Event(TEvents ev)
        {
            Event(ev, null);
        }

        public void Event(TEvents ev, object data)
        {
            // Events raised from inside an action re-enter here on the same thread; the lock is
            // reentrant, so _eventLoopActive keeps the nested call from starting a second loop and
            // leaves the queued action to the outer loop.
            lock (_sync)
            {
                InternalEvent(ev, data);
                if (!_eventLoopActive)
                {
                    _eventLoopActive = true;
                    // Only one pending action is held: a nested event before this loop picks it up
                    // replaces the previous action and data.
                    while (_eventsTodo)
                    {
                        // data kurz puffern, dann löschen (vor Aufruf)
                        // damit bei Änderung über überlagernden Event nicht gleich gelöscht wird
                        object _data = _currentData;
                        _currentData = null;
                        // Cleared before invoking so an event raised inside the action sets it
                        // again and the loop runs once more.
                        _eventsTodo = false;
                        _currentAction?.Invoke(_data);
                    }

                    _eventLoopActive = false;
                }
            }
        }

        /// <summary>
        /// Fügt ein Event in die Warteschleife ein bzw. setzt den Status direkt um.
        /// Hier gibt es einen entscheidenden Unterschied zwischen InitAsEventTolerant() und  InitAsEventFaultSensible()
        ///   "Tolerant": Nur der Status wird umgesetzt, es gibt keine Aktion, das Event wird NICHT in der Aktions-Warteschleife eingetragen
        ///   "FaultSensible": Évent und Status werden eingetragen.
        /// </summary>
        private void InternalEvent(TEvents ev, object data)
        {
            // _currentEvent equals EV_STATE_INIT once ProcessNextState has chained through a state
            // change and is only replaced at the end of this method, so an event raised from an
            // entry action is dropped here.
            if (_currentEvent == EV_STATE_INIT)
            {
                return;
            }

            OnDiagEvent(ev, _currentState);

            TStates _nextstate = _transitions[INDEX(_currentState, ev)];

            // The action is looked up in the old state's row, before the state changes.
            _currentAction = _actions[INDEX(_currentState, ev)];

            // Entry actions of every state passed through run here, synchronously and before the
            // event's own action, which runs later from the loop in Event.
            _currentState = ProcessNextState(_nextstate);

            _currentData = data;
            _currentEvent = ev.ToInt32(null);
            _eventsTodo = true;
        }

        private TStates ProcessNextState(TStates nextstate)
        {
            // Follows entry-column chains until a state's entry cell points to itself; a cycle of
            // entry transitions would never end.
            while (nextstate.CompareTo(_currentState) != 0)
            {
                OnDiagState(_currentState, nextstate);
                _currentState = nextstate;
                // Marks that entry processing happened, which makes InternalEvent ignore events
                // raised from the entry action.
                _currentEvent = EV_STATE_INIT;

                _actions[INDEX(_currentState, EV_STATE_INIT)]?.Invoke(null);

                nextstate = _transitions[INDEX(_currentState, EV_STATE_INIT)];
            }
            return nextstate;
        }

        #region Diagnosefunktionen

        public event Action<TEvents, TStates> DiagEvent;

        protected virtual void OnDiagEvent(TEvents ev, TStates state)
        {
            DiagEvent?.Invoke(ev, state);
        }

        public event Action<TStates, TStates> DiagState;

        protected virtual void OnDiagState(TStates currentState, TStates nextState)
        {
            DiagState?.Invoke(currentState, nextState);
        }

        #endregion Diagnosefunktionen
    }
}
