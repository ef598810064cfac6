/*
 * Keeps a snapshot of a ServerBox's current events and display levels for the UI. The constructor
 * registers the model as an event consumer on the ServerBoxApi and loads the level list. On each
 * NewEventsReceived callback the model clears its events and summary flags, reloads the levels,
 * then fetches details for each current event one at a time. It converts those details into
 * NoraEreignis entries and raises NewData at the end. A generation counter, kept under the event
 * list's lock, makes an older update that is still awaiting details stop once a newer one has
 * started. Close removes the consumer registration, ConfigurationChanged is passed on as
 * BoxConfigurationChanged, and the remaining consumer callbacks do nothing.
 */
using System;
using System.Collections.Generic;
using ZenteRen;
using ZenteRen.Api;

namespace NoRA.Model
{
    public class NotifierBmzModel : INotifierBmzModel, IIrasApiAllEventsConsumer, IIrasApiNewEventsReceivedConsumer
    {
        /// <summary>
        /// Summary flags. CheckSammelAnzeigen sets them per event code, and ClearSammelAnzeigen
        /// resets them at the start of every update.
        /// </summary>
        private bool _sammelFeuer;
        private bool _sammelStoerung;
        private bool _sammelAbschaltung;
        private bool _sammelTest;

        private ServerBoxApi _serverBoxApi;

        /// <summary>
        /// Every access locks on this list object, and the same lock also guards _updateGeneration.
        /// </summary>
        private List<NoraEreignis> _ereignisse = new List<NoraEreignis>();
        /// <summary>
        /// Incremented once per NewEventsReceived. An update whose captured number no longer
        /// matches this counter adds nothing more.
        /// </summary>
        private int _updateGeneration;
        private List<NoraAnzeigeEbene> _anzeigeEbenen;

        public NotifierBmzModel(ServerBoxApi serverBoxApi)
        {
            _serverBoxApi = serverBoxApi;
            _anzeigeEbenen = new List<NoraAnzeigeEbene>();
            // From here on the API can call back into this model until Close removes the
            // registration.
            _serverBoxApi.AddCompleteEventConsumer(this);
            UpdateDisplayLevels();
        }

        /// <summary>
        /// Rebuilds the whole level list under its lock, mapping each level's ebene to Id and
        /// levelName to Name. AnzeigeEbenen copies under the same lock, so a reader never sees a
        /// half-filled list.
        /// </summary>
        private void UpdateDisplayLevels()
        {
            lock (_anzeigeEbenen)
            {
                var levelInfo = _serverBoxApi.GetLevelInfos();
                _anzeigeEbenen.Clear();
                foreach (ServerBoxCountedLevelEvent levelEvent in levelInfo)
                {
                    _anzeigeEbenen.Add(new NoraAnzeigeEbene() { Id = levelEvent.ebene, Name = levelEvent.levelName });
                }
            }
        }

        /// <summary>
        /// Gibt an ob es anstehende Alarme gibt.
        /// </summary>
        public bool Sammelfeuer => _sammelFeuer;

        /// <summary>
        /// Gibt an ob es anstehende Störungen gibt.
        /// </summary>
        public bool Sammelstoerung => _sammelStoerung;

        /// <summary>
        /// Gibt an ob es anstehende Abschaltungen gibt.
        /// </summary>
        public bool SammelAbschaltung => _sammelAbschaltung;

        public bool NORAGUIRangeSupported => _serverBoxApi.BoxFeatures.NORAGUIRange;

        public bool NORASingleDetectorSupport => _serverBoxApi.BoxFeatures.NORASingleDetectorSupport;

        /// <summary>
        /// Gibt an ob sich die Anlage im Test- oder im Wartungsmodus befindet.
        /// Löst bei Änderung einen Event aus.
        /// </summary>
        public bool SammelTest
        {
            get { return _sammelTest; }
            set
            {
                if (_sammelTest != value)
                {
                    _sammelTest = value;
                    // TestStatusChanged is raised only on an actual change through this setter.
                    // ClearSammelAnzeigen writes the field directly and raises nothing.
                    OnTestStatusChanged(this, System.EventArgs.Empty);
                }
            }
        }

        public bool IrasConnected => _serverBoxApi.IsConnected;

        /// <summary>
        /// Gibt an ob die Bedienung der Zentrale aufgrund der Lizenzeinstellungen grundsätzlich möglich ist.
        /// </summary>
        public bool BedienungMoeglich
        {
            get
            {
                // Returns false when the "w" entry under "NF3x/5x" is anything other than "1", or
                // when SecureState is set. Otherwise it returns true.
                if (_serverBoxApi._Lizenzeinfo["NF3x/5x"]["w"] != "1" || _serverBoxApi.SecureState)
                {
                    return false;
                }
                return true;
            }
        }

        public List<NoraEreignis> Ereignisse
        {
            // Hands out the same list instance that NewEventsReceived clears and refills.
            // CloneEreignisse returns a copy taken under the lock instead.
            get
            {
                lock (_ereignisse)
                {
                    return _ereignisse;
                }
            }
        }

        public List<NoraEreignis> CloneEreignisse()
        {
            lock (_ereignisse)
            {
                // The new list is built while the lock is held, so later Clear and Add calls on
                // the model's list do not change it.
                return new List<NoraEreignis>(_ereignisse);
            }
        }

        public List<NoraAnzeigeEbene> AnzeigeEbenen
        {
            get
            {
                lock (_anzeigeEbenen)
                {
                    return new List<NoraAnzeigeEbene>(_anzeigeEbenen);
                }
            }
        }

        /// <summary>
        /// Built fresh on every read from the overview's group event list; nothing is cached.
        /// </summary>
        public List<NoraObjekt> AlleObjekte
        {
            get
            {
                var result = new List<NoraObjekt>();
                foreach (EventInfo eventInfo in _serverBoxApi.OverViewManager.Gruppen.EventInfoList)
                {
                    var details = eventInfo as EventInfoDetail;
                    // Plain EventInfo entries get empty text. For an EventInfoDetail the text is
                    // FreeText, falling back to Details only when FreeText is null; an empty
                    // FreeText is kept as is.
                    var text = (details == null) ? "" : details.FreeText ?? details.Details;
                    // Only types strictly greater than DEV_EVENT_CODE_MIN keep their own type. Any
                    // other type is reported as DEV_GRPMELD.
                    result.Add(new NoraObjekt(eventInfo.Typ > DeviceType.DEV_EVENT_CODE_MIN ? eventInfo.Typ : DeviceType.DEV_GRPMELD,
                        eventInfo.NotifierBMZNumber, eventInfo.Gruppe, eventInfo.Melder, eventInfo.Loop, eventInfo.DeviceAddress,
                        "", text));
                }
                return result;
            }
        }

        public string StatusLockImg
        {
            get
            {
                // Returns "lock.png" while SecureState is set and "alltransp.png" otherwise.
                if (_serverBoxApi.SecureState)
                {
                    return "lock.png";
                }
                else
                {
                    return "alltransp.png";
                }
            }
        }

        public event EventHandler NewData;
        protected void OnNewData(object sender, EventArgs args)
        {
            NewData?.Invoke(sender, args);
        }

        public async void NewEventsReceived(EventUpdateEventArgs e)
        {
            int generation;
            lock (_ereignisse)
            {
                // The generation bump, clearing the list and resetting the flags happen in one
                // lock, so no reader sees the new generation paired with old events.
                generation = ++_updateGeneration;
                _ereignisse.Clear();
                ClearSammelAnzeigen();
            }

            // Runs outside the event lock because it takes the level list's own lock.
            UpdateDisplayLevels();

            var levelEvents = _serverBoxApi.GetCurrentEvents();
            foreach (int level in levelEvents.Keys)
            {
                var eventInfos = levelEvents[level];
                foreach (var eventInfo in eventInfos)
                {
                    // Details are awaited one event at a time, so another update can start
                    // meanwhile. For example, update 1 captures generation 1 and waits here;
                    // update 2 raises the counter to 2 and clears the list. When update 1 resumes,
                    // it sees 1 != 2 and returns.
                    var details = await _serverBoxApi.GetEventInfoDetailAsync(eventInfo);
                    NoraEreignis newNoraEreignis = EventInfoEreignisConverter.FromDetails(eventInfo, details);
                    lock (_ereignisse)
                    {
                        if (generation != _updateGeneration)
                        {
                            // Returning here also skips NewData for the stale update; the newer
                            // update raises it when it finishes.
                            return;
                        }
                        _ereignisse.Add(newNoraEreignis);
                        CheckSammelAnzeigen(newNoraEreignis);
                    }
                    Log.Write(LogCategory.UI, string.Format("Added Event: {0}", newNoraEreignis));
                }
            }

            // Raised once per update, only after every event of the current generation has been
            // added.
            OnNewData(this, System.EventArgs.Empty);
        }

        public event EventHandler TestStatusChanged;
        protected void OnTestStatusChanged(object sender, EventArgs args)
        {
            TestStatusChanged?.Invoke(sender, args);
        }

        /// <summary>
        /// The colour that came with the last status text.
        /// </summary>
        public Xamarin.Forms.Color ConnectionColor { get; private set; }

        public string GetConnectionStatus()
        {
            // The colour arrives through the out parameter and is stored, so ConnectionColor
            // matches the most recent call.
            string status = _serverBoxApi.GetProjectNameAndConnectionStatusAndConnectionColor(out Xamarin.Forms.Color color, false);
            ConnectionColor = color;
            return status;
        }

        /// <summary>
        /// Stops receiving data from the box; each page builds its own model, so the page's model
        /// is closed when the page goes.
        /// </summary>
        public void Close()
        {
            _serverBoxApi.RemoveCompleteEventConsumer(this);
        }

        /// <summary>
        /// Only four codes set flags. Fire, fault and disablement write their fields directly.
        /// Revision goes through SammelTest, so it can raise TestStatusChanged while the event lock
        /// is still held.
        /// </summary>
        private void CheckSammelAnzeigen(NoraEreignis ereignis)
        {
            switch (ereignis.Code)
            {
                case Codes.feuer:
                    _sammelFeuer = true;
                    break;
                case Codes.stoe:
                    _sammelStoerung = true;
                    break;
                case Codes.absch:
                    _sammelAbschaltung = true;
                    break;
                case Codes.revision:
                    SammelTest = true;
                    break;
            }
        }

        private void ClearSammelAnzeigen()
        {
            _sammelFeuer = false;
            _sammelStoerung = false;
            _sammelAbschaltung = false;
            _sammelTest = false;
        }

        public event EventHandler BoxConfigurationChanged;
        protected void OnConfigurationChanged(object sender, EventArgs args)
        {
            BoxConfigurationChanged?.Invoke(sender, args);
        }

        /// <summary>
        /// Passes the consumer callback on to BoxConfigurationChanged subscribers, with this model
        /// as sender.
        /// </summary>
        public void ConfigurationChanged()
        {
            OnConfigurationChanged(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// The remaining consumer callbacks have empty bodies, so errors and revision, overview,
        /// connection and text notifications change nothing here. Connection state is read on
        /// demand through IrasConnected and GetConnectionStatus instead.
        /// </summary>
        public void ErrorOccured(ServerBoxErrorArgs error) { }

        public void RevisionStateChanged() { }

        public void OverViewChanged() { }

        public void RevisionDateChanged() { }

        public void RevisionOverviewChanged() { }

        public void ConnectionStateChanged() { }

        public void TextUpdateReceived() { }
    }
}
