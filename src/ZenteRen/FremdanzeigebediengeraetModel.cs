/*
 * Models two operator panels on top of a ServerBoxApi. FatModel receives event updates and, on
 * each button press or idle timeout, runs UpdateFat. UpdateFat picks a layer from the current
 * event lists, sets the LEDs and fills six text lines, the upper three from a browsable index and
 * the lower three from entry 0. A 500 ms loop started by ShowFat alternates the Blink LED,
 * refreshes date and time, and counts idle ticks. FbfModel keeps per-cell LED and key states, fed
 * by FbfUpdate snapshots and local key presses. A configuration can hide or relabel cells, and
 * each change is reported to the attached view under ViewLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZenteRen.Api;

namespace ZenteRen
{
    /// <summary>
    /// Registers itself with the API in the constructor, so NewEventsReceived can run UpdateFat at
    /// any time after construction.
    /// </summary>
    internal class FatModel : IIrasApiNewEventsReceivedConsumer, IDisposable
    {
        /// <summary>
        /// Logical LEDs of the display panel; InitLeds gives each member a dictionary entry, so
        /// every value can be read or set without a missing-key check.
        /// </summary>
        internal enum FatLed
        {
            Betrieb,
            ButtonAnzeigeebene,
            ButtonWeitereMeldungenBot,
            ButtonWeitereMeldungenTop,
            ButtonSummerAb,
            Alarm,
            Stoerung,
            Abschaltung,
            /// <summary>
            /// Alternated between On and Off on every tick of the blink loop instead of following
            /// an event state.
            /// </summary>
            Blink
        }

        /// <summary>
        /// Locked only by the Button* methods while they change m_selectedlayer and m_cureventidx;
        /// each releases it before calling UpdateFat, which does not take it.
        /// </summary>
        object m_sync;
        /// <summary>
        /// Key into the event dictionary of the layer being shown; the Idle value means no layer is
        /// chosen and UpdateFat may pick one.
        /// </summary>
        int m_selectedlayer;
        int m_cureventidx;
        /// <summary>
        /// Blink ticks since the last accepted button action; from 30 on, UpdateFat treats the
        /// operator as idle.
        /// </summary>
        private int m_idlecounter;
        Dictionary<FatLed, LedState_e> m_leds;
        /// <summary>
        /// Cancels the LedBlink loop; null while the panel is hidden.
        /// </summary>
        CancellationTokenSource m_blinktimer;
        private IFatModelView _fatModelView;
        private ServerBoxApi _api;
        public volatile bool boDisposeRequested = false;
        /// <summary>
        /// True while UpdateFat rewrites LEDs and lines, so OnLedChanged and OnDisplayChanged stay
        /// silent until the whole picture is consistent.
        /// </summary>
        bool _suppressViewChange;
        /// <summary>
        /// Incremented by each UpdateFat call, so an older call can see that a newer one started.
        /// </summary>
        private int m_updategeneration;

        /// <summary>
        /// A new view immediately gets a full UpdateFat so it starts from current data, unless
        /// dispose was requested; assigning the same view again does nothing.
        /// </summary>
        internal IFatModelView FatModelView
        {
            get
            {
                return this._fatModelView;
            }
            set
            {
                try
                {
                    if (this._fatModelView != value)
                    {
                        this._fatModelView = value;

                        if (!this.boDisposeRequested)
                            this.UpdateFat();
                    }
                }
                catch (Exception ex)
                {
                    IrasBasicCommon.Utility.Systemtools.Report(ex);
                }
            }
        }

        /// <summary>
        /// Starting the idle counter at 30 makes the first UpdateFat behave as if idle, so it jumps
        /// to an alarm if one exists.
        /// </summary>
        internal FatModel(ServerBoxApi api)
        {
            this._api = api;
            this.InitLeds();

            this.m_Zeile1 = string.Empty;
            this.m_Zeile2 = string.Empty;
            this.m_Zeile3 = string.Empty;
            this.m_Zeile4 = string.Empty;
            this.m_Zeile5 = string.Empty;
            this.m_Zeile6 = string.Empty;
            this.m_datumZeit = string.Empty;
            this.m_idlecounter = 30;
            this.m_logoshown = true;
            this.m_trennlinie = false;
            this.m_sync = new object();
            this.m_selectedlayer = (int)AlarmType_e.Idle;
            this.m_cureventidx = 0;

            // Registration comes last, so NewEventsReceived only runs once all fields are
            // initialised.
            this._api.AddNewEventsReceivedConsumer(this);
        }

        public int Idlecounter
        {
            get
            {
                return this.m_idlecounter;
            }
        }

        /// <summary>
        /// Only stops the blink loop; the registration with the API is left as it is.
        /// </summary>
        public void Dispose()
        {
            if (m_blinktimer != null)
            {
                m_blinktimer.Cancel();
            }
        }

        /// <summary>
        /// Cancelling only sets the token; the loop ends after its current 500 ms delay, because
        /// Task.Delay is not given the token.
        /// </summary>
        internal void HideFat()
        {

            if (m_blinktimer != null)
            {
                m_blinktimer.Cancel();
            }
            m_blinktimer = null;
        }

        /// <summary>
        /// Starts the blink loop without awaiting it; each call creates a new token source.
        /// </summary>
        internal void ShowFat()
        {
            m_blinktimer = new CancellationTokenSource();
            LedBlink(m_blinktimer.Token);
        }

        /// <summary>
        /// async void, so it returns at the first await and keeps running on its own until the
        /// token is cancelled; one iteration is one idle tick of about 500 ms.
        /// </summary>
        private async void LedBlink(CancellationToken _token)
        {
            while(!_token.IsCancellationRequested)
            {
                this.Timerblinkleds_Elapsed();
                await Task.Delay(500);
            }
        }

        /// <summary>
        /// Ignores the event arguments and rebuilds the whole display from GetCurrentEvents.
        /// </summary>
        public virtual void NewEventsReceived(EventUpdateEventArgs e)
        {
            Log.Write(LogCategory.FAT, "IRAS:  Event update received!!!!");
            UpdateFat();
        }

        /// <summary>
        /// async void and never awaited by callers; every exception ends up in the catch and is
        /// only logged. The generation number lets an older run drop its detail results once a
        /// newer run has started.
        /// </summary>
        private async void UpdateFat()
        {
            try
            {
                int generation = Interlocked.Increment(ref this.m_updategeneration);
                _suppressViewChange = true;
                // Keys are layer ids and values are event lists; empty lists may be present and
                // are treated like missing layers.
                Dictionary<int, List<EventInfo>> eventlist = this._api.GetCurrentEvents();

                // Takes the smallest key with a non-empty list, with Idle as the upper bound; a
                // non-empty key above Idle never moves it, so the result stays Idle and the idle
                // screen is shown.
                int key = (int)AlarmType_e.Idle;
                foreach (int k in eventlist.Keys)
                {
                    if (eventlist[k].Count > 0)
                    {
                        key = Math.Min(k, key);
                    }
                }

                //wenne sie nix mehr haben dann gehen sie an der anfangsbildschirm java
                if (key == (int)AlarmType_e.Idle)
                {
                    this.IsDisplayIdle = true;
                    this.IsSeparatorVisible = false;
                    this.setSideLed((int)AlarmType_e.Alarm, LedState_e.Off);
                    this.setSideLed((int)AlarmType_e.Fault, LedState_e.Off);
                    this.setSideLed((int)AlarmType_e.System, LedState_e.Off);

                    this.SetLedState(FatLed.ButtonAnzeigeebene, LedState_e.Off);
                    this.SetLedState(FatLed.ButtonWeitereMeldungenBot, LedState_e.Off);
                    this.SetLedState(FatLed.ButtonWeitereMeldungenTop, LedState_e.Off);
                    // The idle branch turns suppression off itself before notifying, because it
                    // returns before the normal reset.
                    _suppressViewChange = false;
                    this.OnDisplayChanged();
                    return;
                }

                // A selection whose list is missing or empty falls back to Idle, so the search
                // below can choose again.
                if (!eventlist.ContainsKey(this.m_selectedlayer) || eventlist[this.m_selectedlayer].Count == 0)  //wenn die selectedlayer noch existiert un also noch eintrage hat in der datenbank dann mach weiter, wenn die selectedlayer jetzt nicht existiert dann fange an von die anfange die liste
                {
                    this.m_selectedlayer = (int)AlarmType_e.Idle;
                }

                // After 30 idle ticks, any selection except Alarm is dropped, so the display
                // returns to the default choice; an Alarm selection is kept.
                if (this.m_idlecounter >= 30 && this.m_selectedlayer != (int)AlarmType_e.Alarm)
                    this.m_selectedlayer = (int)AlarmType_e.Idle;

                if (this.m_selectedlayer == (int)AlarmType_e.Idle)
                {
                    // Searches the lists for one whose first entry belongs to the Alarm layer and
                    // selects that layer at its last index; if none is found, the selection stays
                    // Idle.
                    foreach (List<EventInfo> _events in eventlist.Values)
                    {
                        if (_events.Count > 0 && _events[0].LayerId == (int)AlarmType_e.Alarm)
                        {
                            // ALARM gefundet. Wird angezeigt.
                            this.m_selectedlayer = _events[0].LayerId;

                            this.m_cureventidx = eventlist[this.m_selectedlayer].Count - 1; //-1 because counting start from 0, not 1(an index)
                            break;
                        }
                    }
                }

                // setSideLed ignores layers other than Alarm, Fault and System, so an Idle
                // selection changes no side LED.
                setSideLed(this.m_selectedlayer, LedState_e.On);

                LedState_e newstateButtonAnzeigeebene = LedState_e.Off;

                // Every other non-empty layer blinks its side LED and makes the layer button
                // blink; empty layers are switched off. Example: Alarm selected and Fault
                // non-empty gives Alarm On, Fault Blink, layer button Blink.
                foreach (int _level in eventlist.Keys)
                {
                    if (eventlist[_level].Count > 0)
                    {
                        if (_level != this.m_selectedlayer)
                        {
                            newstateButtonAnzeigeebene = LedState_e.Blink;
                            setSideLed(_level, LedState_e.Blink);
                        }
                    }
                    else
                        setSideLed(_level, LedState_e.Off);
                }

                this.SetLedState(FatLed.ButtonAnzeigeebene, newstateButtonAnzeigeebene);

                EventInfo requestitem1 = null;
                EventInfo requestitem2 = null;
                if (eventlist.ContainsKey(this.m_selectedlayer))
                {
                    this.IsDisplayIdle = false;

                    if (eventlist[this.m_selectedlayer].Count == 1)
                    {
                        requestitem1 = eventlist[this.m_selectedlayer][0];
                        this.SetLedState(FatLed.ButtonWeitereMeldungenBot, LedState_e.Off);
                        this.SetLedState(FatLed.ButtonWeitereMeldungenTop, LedState_e.Off);
                    }
                    else
                    {
                        // Clamps an index that is past the end after entries disappeared, and
                        // after an idle timeout jumps to the last entry. Example: 5 entries with
                        // index 7 gives index 4.
                        if (this.m_cureventidx >= eventlist[this.m_selectedlayer].Count)
                        {
                            this.m_cureventidx = eventlist[this.m_selectedlayer].Count - 1;
                        }
                        else if (this.m_idlecounter >= 30)
                        {
                            this.m_cureventidx = eventlist[this.m_selectedlayer].Count - 1;
                        }

                        //von oben
                        if (this.m_cureventidx < eventlist[this.m_selectedlayer].Count - 1) //-1 because it counting from 0 not from index 1
                        {
                            this.SetLedState(FatLed.ButtonWeitereMeldungenTop, LedState_e.Blink);
                        }
                        else
                        {
                            this.SetLedState(FatLed.ButtonWeitereMeldungenTop, LedState_e.Off);
                        }

                        //von unten
                        if (this.m_cureventidx > 1)
                        {
                            this.SetLedState(FatLed.ButtonWeitereMeldungenBot, LedState_e.Blink);
                        }
                        else
                        {
                            this.SetLedState(FatLed.ButtonWeitereMeldungenBot, LedState_e.Off);
                        }

                        requestitem1 = eventlist[this.m_selectedlayer][this.m_cureventidx];
                        requestitem2 = eventlist[this.m_selectedlayer][0];
                    }
                }
                else
                {
                    this.IsDisplayIdle = true;
                    this.SetLedState(FatLed.ButtonWeitereMeldungenBot, LedState_e.Off);
                    this.SetLedState(FatLed.ButtonWeitereMeldungenTop, LedState_e.Off);
                }

                if (requestitem1 != null)
                {
                    // If the detail is not cached, the short FatText is shown at once so the line
                    // is not empty while GetEventInfoDetailAsync runs; a cached detail skips this
                    // and is written after the await.
                    if (!this._api.IsEventInfoDetailCached(requestitem1))
                    {
                        this.Zeile1 = requestitem1.FatText(this._api.Project);
                        this.Zeile2 = string.Empty;
                        this.Zeile3 = string.Empty;
                    }
                }
                else
                {
                    this.Zeile1 = string.Empty;
                    this.Zeile2 = string.Empty;
                    this.Zeile3 = string.Empty;
                }

                if (requestitem2 != null)
                {
                    if (!this._api.IsEventInfoDetailCached(requestitem2))
                    {
                        this.Zeile4 = requestitem2.FatText(this._api.Project);
                        this.Zeile5 = string.Empty;
                        this.Zeile6 = string.Empty;
                    }
                }
                else
                {
                    this.Zeile4 = string.Empty;
                    this.Zeile5 = string.Empty;
                    this.Zeile6 = string.Empty;
                }
                // Suppression ends before the awaits; LED changes made while it was on were not
                // reported, so the view sees them at the next OnLedChanged, at the latest the next
                // Blink toggle.
                _suppressViewChange = false;

                if (requestitem1 != null)
                {
                    EventInfoDetail detailsFirst = await this._api.GetEventInfoDetailAsync(requestitem1);
                    // If another UpdateFat began during the await, its lines win and this run
                    // stops without writing or notifying.
                    if (generation != Volatile.Read(ref this.m_updategeneration))
                        return;
                    this.Zeile1 = detailsFirst.FatZeileOben;
                    this.Zeile2 = detailsFirst.FatZeileMitte;
                    this.Zeile3 = detailsFirst.FatZeileUnten;
                }
                else
                {
                    this.Zeile1 = string.Empty;
                    this.Zeile2 = string.Empty;
                    this.Zeile3 = string.Empty;
                }

                if (requestitem2 != null)
                {
                    EventInfoDetail detailsSecond = await this._api.GetEventInfoDetailAsync(requestitem2);
                    if (generation != Volatile.Read(ref this.m_updategeneration))
                        return;
                    this.Zeile4 = detailsSecond.FatZeileOben;
                    this.Zeile5 = detailsSecond.FatZeileMitte;
                    this.Zeile6 = detailsSecond.FatZeileUnten;
                }
                else
                {
                    this.Zeile4 = string.Empty;
                    this.Zeile5 = string.Empty;
                    this.Zeile6 = string.Empty;
                }

                // The separator is shown only when both halves carry an event, that is, when the
                // selected layer has at least two entries.
                if (requestitem1 != null && requestitem2 != null)
                {
                    IsSeparatorVisible = true;
                }
                else
                {
                    IsSeparatorVisible = false;
                }

                this.OnDisplayChanged();

                this.OnDisplayChanged();
            }
            catch (Exception ex)
            {
                Log.Write(LogCategory.Api, "Fatupdatexception-> " + ex.Message +
                    "\r\n " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs once per blink-loop iteration. Date is set before time because only the Zeit setter
        /// notifies the view, and that single call covers both.
        /// </summary>
        private void Timerblinkleds_Elapsed()
        {
            try
            {
                if (this.GetLedState(FatLed.Blink) == LedState_e.On)
                    this.SetLedState(FatLed.Blink, LedState_e.Off);
                else
                    this.SetLedState(FatLed.Blink, LedState_e.On);
                this.Datum = DateTime.Now.ToString("dd.MM.yyyy");
                this.Zeit = DateTime.Now.ToString("HH:mm:ss");
                this.m_idlecounter++;
                // Equality, not >=, so the timeout update runs once per idle period. Example: a
                // button press resets the counter to 0, and about 15 s (30 ticks) later UpdateFat
                // drops a non-Alarm selection.
                if (this.m_idlecounter == 30)
                    this.UpdateFat();
            }
            catch (Exception ex)
            {
                IrasBasicCommon.Utility.Systemtools.Report(ex);
            }
        }

        /// <summary>
        /// Maps a layer id to its side LED; any other id is ignored without error.
        /// </summary>
        private void setSideLed(int _key, LedState_e _state)
        {
            switch (_key)
            {
                case (int)AlarmType_e.Alarm:
                    this.SetLedState(FatLed.Alarm, _state);
                    break;
                case (int)AlarmType_e.Fault:
                    this.SetLedState(FatLed.Stoerung, _state);
                    break;
                case (int)AlarmType_e.System:
                    this.SetLedState(FatLed.Abschaltung, _state);
                    break;
            }
        }

        /// <summary>
        /// Every panel LED starts Off except Betrieb, which is On for the whole life of the model.
        /// </summary>
        private void InitLeds()
        {
            this.m_leds = new Dictionary<FatLed, LedState_e>();
            foreach (var item in Enum.GetValues(typeof(FatLed)))
            {
                this.m_leds.Add((FatLed)item, LedState_e.Off);
            }

            this.m_leds[FatLed.Betrieb] = LedState_e.On;
        }

        /// <summary>
        /// Notifies only when the state really changes, so setting the same value again costs
        /// nothing and sends no event.
        /// </summary>
        internal void SetLedState(FatLed led, LedState_e newState)
        {
            if (this.m_leds[led] != newState)
            {
                this.m_leds[led] = newState;
                this.OnLedChanged();
            }
        }

        /// <summary>
        /// Never throws for a defined FatLed, since InitLeds created an entry for each.
        /// </summary>
        internal LedState_e GetLedState(FatLed led)
        {
            return this.m_leds[led];
        }

        private bool m_logoshown;

        /// <summary>
        /// Set by UpdateFat only; starts true, so the idle screen is shown before the first update.
        /// </summary>
        internal bool IsDisplayIdle
        {
            get
            {
                return this.m_logoshown;
            }

            private set
            {
                if (this.m_logoshown != value)
                {
                    this.m_logoshown = value;
                }
            }
        }

        private bool m_trennlinie;

        internal bool IsSeparatorVisible
        {
            get
            {
                return this.m_trennlinie;
            }

            private set
            {
                this.m_trennlinie = value;
            }
        }

        string m_Zeile1;
        string m_Zeile2;
        string m_Zeile3;
        string m_Zeile4;
        string m_Zeile5;
        string m_Zeile6;
        string m_datumZeit;

        internal string Zeile1
        {
            get
            {
                return m_Zeile1;
            }
            private set
            {
                m_Zeile1 = value;
            }
        }

        internal string Zeile2
        {
            get
            {
                return m_Zeile2;
            }
            private set
            {
                m_Zeile2 = value;
            }
        }

        internal string Zeile3
        {
            get
            {
                return m_Zeile3;
            }
            private set
            {
                m_Zeile3 = value;
            }
        }

        internal string Zeile4
        {
            get
            {
                return m_Zeile4;
            }
            private set
            {
                m_Zeile4 = value;
            }
        }

        internal string Zeile5
        {
            get
            {
                return m_Zeile5;
            }
            private set
            {
                m_Zeile5 = value;
            }
        }

        internal string Zeile6
        {
            get
            {
                return m_Zeile6;
            }
            private set
            {
                m_Zeile6 = value;
            }
        }

        /// <summary>
        /// Joins date and time with two spaces; each part is empty before the first tick because
        /// the getters map null to an empty string.
        /// </summary>
        internal string DatumZeit
        {
            get
            {
                return this.Datum + "  " + this.Zeit;
            }
        }

        string m_datum;

        internal string Datum
        {
            get
            {
                return this.m_datum ?? string.Empty;
            }
            set
            {
                this.m_datum = value;
            }
        }

        string m_zeit;

        internal string Zeit
        {
            get
            {
                return this.m_zeit ?? string.Empty;
            }
            // Each tick writes a new time, so the view gets a display notification about twice per
            // second whenever suppression is off.
            set
            {
                this.m_zeit = value;
                this.OnDisplayChanged();
            }
        }

        /// <summary>
        /// Moves to the next non-empty layer in the dictionary's enumeration order, after the
        /// current one, or to the first one when nothing is selected. Past the last one it goes to
        /// Idle. Example: non-empty layers A then F: Idle goes to A, A to F, F to Idle.
        /// </summary>
        internal void ButtonNextLayer()
        {
            lock (m_sync)
            {
                bool found = false;
                bool layerfound = false;
                Dictionary<int, List<EventInfo>> eventlist = this._api.GetCurrentEvents();

                if (this.m_selectedlayer == (int)AlarmType_e.Idle)
                {
                    found = true;
                }

                foreach (int i in eventlist.Keys)
                {
                    if (eventlist[i].Count > 0)
                    {
                        if (found)
                        {
                            this.m_selectedlayer = i;
                            this.m_cureventidx = eventlist[i].Count - 1;
                            layerfound = true;
                            this.resetIdlecounter();
                            break;
                        }

                        // The current layer is only recognised if its own list is non-empty;
                        // otherwise no later layer is taken and the selection becomes Idle.
                        if (i == this.m_selectedlayer)
                        {
                            // gefunden
                            found = true;
                        }
                    }
                }

                // The idle counter is reset in every case, so the chosen state is not undone by
                // the next idle timeout for 30 ticks.
                if (!layerfound)
                {
                    this.m_selectedlayer = (int)AlarmType_e.Idle;
                    this.resetIdlecounter();
                }
            }

            this.UpdateFat();
        }

        /// <summary>
        /// Only layers from Alarm to LAYER_MAX_FAT_LAYER count. If none remain after filtering, the
        /// selection is kept and only the idle counter is reset.
        /// </summary>
        internal void ButtonPreviousLayer()
        {
            lock (m_sync)
            {
                Dictionary<int, List<EventInfo>> eventlist = (from x in this._api.GetCurrentEvents()
                                                              where x.Key >= (int)AlarmType_e.Alarm && x.Key <= Constants.LAYER_MAX_FAT_LAYER
                                                              select x).ToDictionary(x => x.Key, x => x.Value);

                if (eventlist.Count > 0)
                {
                    int maxlevel = eventlist.Keys.Max();

                    bool found = false;
                    int lookatlevel = this.m_selectedlayer;
                    // Counts down from the layer below the current one. Below Alarm it wraps to
                    // the larger of the highest filtered key and the current layer, and it stops
                    // when it is back at the current layer. Example: current L with a non-empty
                    // L-2 checks L-1, then selects L-2.
                    int newlayer = lookatlevel - 1;

                    while (newlayer != lookatlevel)
                    {
                        if (eventlist.ContainsKey(newlayer) && eventlist[newlayer].Count > 0)
                        {
                            //found
                            found = true;
                            break;
                        }

                        newlayer--;
                        if (newlayer < (int)AlarmType_e.Alarm)
                        {
                            newlayer = Math.Max(maxlevel, lookatlevel);
                        }
                    }

                    if (found)
                    {
                        this.m_selectedlayer = newlayer;
                        this.m_cureventidx = eventlist[newlayer].Count - 1;
                    }
                    else
                    {
                        // No other non-empty layer was found on the whole loop, so the display
                        // drops back to Idle.
                        this.m_selectedlayer = (int)AlarmType_e.Idle;
                    }
                }
                this.resetIdlecounter();
            }

            this.UpdateFat();
        }

        /// <summary>
        /// Accepts only System, Fault and Alarm, and only when that layer has events; it then shows
        /// its last entry. Any other request leaves the selection and idle counter unchanged, but
        /// the display is still refreshed.
        /// </summary>
        internal void ButtonActivateLayer(int layer)
        {
            lock (m_sync)
            {
                switch (layer)
                {
                    case (int)AlarmType_e.System:
                    case (int)AlarmType_e.Fault:
                    case (int)AlarmType_e.Alarm:
                        var eventlist = this._api.GetCurrentEvents();
                        if (eventlist.ContainsKey(layer) && eventlist[layer].Count != 0)
                        {
                            this.m_selectedlayer = layer;
                            this.m_cureventidx = eventlist[layer].Count - 1;
                            this.resetIdlecounter();
                        }
                        break;
                }
            }

            this.UpdateFat();
        }

        /// <summary>
        /// Only forwards the key to the API; no local state changes, so any LED reaction has to
        /// arrive through a later event update.
        /// </summary>
        internal async Task ButtonPressBuzzerOff()
        {
            await this._api.SendFatKeyPress(FatKey.SummerAb);
        }

        /// <summary>
        /// Moves the upper half toward the last entry; the index stops at Count-1, and the idle
        /// counter is reset only when it actually moved.
        /// </summary>
        internal void ButtonPressUp()
        {
            lock (m_sync)
            {
                Dictionary<int, List<EventInfo>> eventlist = this._api.GetCurrentEvents();

                if (eventlist.ContainsKey(this.m_selectedlayer) && this.m_cureventidx < eventlist[this.m_selectedlayer].Count - 1)
                {
                    this.m_cureventidx++;
                    this.resetIdlecounter();
                }
            }

            this.UpdateFat();
        }

        /// <summary>
        /// Stops at index 1, not 0, because entry 0 is always shown in the lower half; the layer's
        /// list is not consulted here.
        /// </summary>
        internal void ButtonPressDown()
        {
            lock (m_sync)
            {
                if (this.m_cureventidx > 1)
                {
                    this.m_cureventidx--;
                    this.resetIdlecounter();
                }
            }

            this.UpdateFat();
        }

        /// <summary>
        /// Restarts the 30-tick idle period, which delays the automatic return that UpdateFat and
        /// the blink tick apply.
        /// </summary>
        protected void resetIdlecounter()
        {
            this.m_idlecounter = 0;
        }

        /// <summary>
        /// Exceptions from the view are reported and swallowed, so a failing view never breaks
        /// UpdateFat or the blink loop.
        /// </summary>
        protected void OnDisplayChanged()
        {
            if (this._suppressViewChange)
                return;

            try
            {
                if (FatModelView != null)
                    FatModelView.DisplayChanged();
            }
            catch (Exception ex)
            {
                IrasBasicCommon.Utility.Systemtools.Report(ex);
            }
        }

        protected void OnLedChanged()
        {
            if (this._suppressViewChange)
                return;

            try
            {
                if (FatModelView != null)
                    FatModelView.LedChanged();
            }
            catch (Exception ex)
            {
                IrasBasicCommon.Utility.Systemtools.Report(ex);
            }
        }
    }

    /// <summary>
    /// Replaces any earlier FbfUpdateConsumer on the API in its constructor, because registration
    /// is a single property assignment.
    /// </summary>
    internal class FbfModel : IIrasApiFbfUpdateConsumer
    {
        /// <summary>
        /// Copy of the last snapshot that was applied; FbfUpdate compares against it to skip
        /// repeats.
        /// </summary>
        FbfLedStateChangeEventArgs m_lastLeds;

        /// <summary>
        /// Raw LED state per cell; GetLedState may hide it depending on the button configuration.
        /// </summary>
        private Dictionary<FBFCellID_e, LedState_e> _leds;
        /// <summary>
        /// Raw key state per cell, written by FbfUpdate and PressKey; GetKeyState may hide it.
        /// </summary>
        private Dictionary<FBFCellID_e, LedState_e> _keys;
        private IFbfModelView _fbfModelView;

        private ServerBoxApi _api;
        private FBFConfig m_fbfconfig;

        /// <summary>
        /// Public so other code can hold the same lock as the view notifications and the forced
        /// close.
        /// </summary>
        public object ViewLock = new object();

        internal FBFConfig Config
        {
            get
            {
                return this.m_fbfconfig;
            }

            // Rebuilds the lookup by button id and then refreshes LEDs, keys and texts. A null
            // config, or a duplicate id that makes Dictionary.Add throw, leaves m_fbfconfig
            // already replaced and m_buttonconfig partly filled.
            set
            {
                this.m_fbfconfig = value;
                this.m_buttonconfig = new Dictionary<FBFCellID_e, FBFButton>();
                foreach (FBFButton button in this.m_fbfconfig.buttons)
                {
                    this.m_buttonconfig.Add(button.id, button);
                }
                this.OnLedChanged();
                this.OnKeyChanged();
                this.OnTextsChanged();
            }
        }

        private Dictionary<FBFCellID_e, FBFButton> m_buttonconfig;

        internal FbfModel(ServerBoxApi api)
        {
            this._api = api;
            this.InitLeds();
            this.InitKeys();
            this.m_buttonconfig = new Dictionary<FBFCellID_e, FBFButton>();
            this._api.FbfUpdateConsumer = this;
        }

        internal IFbfModelView FbfModelView
        {
            get
            {
                return this._fbfModelView;
            }
            // A new view is told about LEDs and keys but not about texts; assigning the same view
            // again sends nothing.
            set
            {
                try
                {
                    if (this._fbfModelView != value)
                    {
                        this._fbfModelView = value;
                        this.OnLedChanged();
                        this.OnKeyChanged();
                    }
                }
                catch (Exception ex)
                {
                    IrasBasicCommon.Utility.Systemtools.Report(ex);
                }
            }
        }

        internal void SetLedState(FBFCellID_e led, LedState_e newState)
        {
            if (this._leds[led] != newState)
            {
                this._leds[led] = newState;
                this.OnLedChanged();
            }
        }

        /// <summary>
        /// A configured cell that is inactive or has led set to 0 reads as Invisible; a cell
        /// without configuration always shows its stored state.
        /// </summary>
        internal LedState_e GetLedState(FBFCellID_e led)
        {
            LedState_e r = LedState_e.Invisible;
            if (!this.m_buttonconfig.ContainsKey(led) ||
                (this.m_buttonconfig[led].active != 0 &&
                 this.m_buttonconfig[led].led != 0))
            {
                r = this._leds[led];
            }

            return r;
        }

        /// <summary>
        /// Reads the key state before the guards. Monitored (Ueberwacht) buttons and a missing
        /// config or zero FBFFunctionComServer make the press a no-op, and the key is not sent.
        /// </summary>
        internal async Task PressKey(FBFCellID_e key)
        {
            LedState_e laststate = this._keys[key];

            //Im Einsprache Zustand kann nicht geändert werden
            if (m_buttonconfig.ContainsKey(key) && this.m_buttonconfig[key].ETyp == ButtonTyp_e.Ueberwacht)
                return;

            if (this.m_fbfconfig == null ||
                this.m_fbfconfig.FBFFunctionComServer == 0)
            {
                return;
            }

            // schaltet den Button sichtbar
            if (laststate == 0)
                this.SetKeyState(key, LedState_e.Off);
            else
                this.SetKeyState(key, LedState_e.On);

            // nachricht ans angeschlossene IRAS
            await _api.SendFbfKeyPress(key);

            // schaltet den Button nach delay wieder unsichtbar
            if ((this.m_buttonconfig.ContainsKey(key) && this.m_buttonconfig[key].ETyp == ButtonTyp_e.Taster) ||
                ( !this.m_buttonconfig.ContainsKey(key) && (key == FBFCellID_e.UEENrPruefen || key == FBFCellID_e.BMZRueckstellen)))
            {
                await Task.Delay(5000);
                // Read again after the delay, so a state delivered by FbfUpdate during the wait
                // decides whether the key is switched Off.
                laststate = this._keys[key];
                if (laststate == 0)
                    this.SetKeyState(key, LedState_e.Off);
            }

        }
        /// <summary>
        /// Monitored or inactive configured keys read as Invisible; unconfigured cells return their
        /// stored state.
        /// </summary>
        public LedState_e GetKeyState(FBFCellID_e key)
        {
            if (this.m_buttonconfig.ContainsKey(key))
            {
                if (this.m_buttonconfig[key].ETyp == ButtonTyp_e.Ueberwacht ||
                    this.m_buttonconfig[key].active == 0)
                {
                    return LedState_e.Invisible;
                }
            }
            return this._keys[key];
        }

        /// <summary>
        /// Gives three distinct results: the configured name for an active cell, an empty string
        /// for an inactive one, and null when the cell has no configuration.
        /// </summary>
        internal string GetLedText(FBFCellID_e key)
        {
            if (this.m_buttonconfig.ContainsKey(key) && this.m_buttonconfig[key].active != 0)
                return this.m_buttonconfig[key].name;
            else if (this.m_buttonconfig.ContainsKey(key) && this.m_buttonconfig[key].active == 0)
                return string.Empty;
            return null;
        }

        /// <summary>
        /// Undef means the cell has no configuration, not that a color was configured as undefined.
        /// </summary>
        internal LedColor_e GetLedColor(FBFCellID_e _led)
        {
            if (this.m_buttonconfig.ContainsKey(_led))
                return this.m_buttonconfig[_led].ELedColor;
            else
                return LedColor_e.Undef;
        }

        internal LedColor_e GetButtonColor(FBFCellID_e _led)
        {
            if (this.m_buttonconfig.ContainsKey(_led))
                return this.m_buttonconfig[_led].EButtonLedColor;
            else
                return LedColor_e.Undef;
        }

        internal void SetKeyState(FBFCellID_e key, LedState_e newState)
        {
            if (this._keys[key] != newState)
            {
                this._keys[key] = newState;
                this.OnKeyChanged();
            }
        }

        /// <summary>
        /// Creates an entry for every FBFCellID_e value, so the indexers in SetLedState and
        /// GetLedState cannot miss a key.
        /// </summary>
        private void InitLeds()
        {
            this._leds = new Dictionary<FBFCellID_e, LedState_e>();
            foreach (var item in Enum.GetValues(typeof(FBFCellID_e)))
            {
                this._leds.Add((FBFCellID_e)item, LedState_e.Off);
            }
        }

        /// <summary>
        /// Like InitLeds, each cell gets a key entry; the button lookup is also started empty here
        /// before any Config is set.
        /// </summary>
        private void InitKeys()
        {
            this.m_buttonconfig = new Dictionary<FBFCellID_e, FBFButton>();
            this._keys = new Dictionary<FBFCellID_e, LedState_e>();
            foreach (var item in Enum.GetValues(typeof(FBFCellID_e)))
            {
                this._keys.Add((FBFCellID_e)item, LedState_e.Off);
            }
        }

        /// <summary>
        /// Applies a snapshot only the first time or when one of the compared flags differs. Each
        /// Set call notifies the view on its own, so one update can cause several LedChanged and
        /// KeyChanged calls.
        /// </summary>
        public void FbfUpdate(FbfLedStateChangeEventArgs e)
        {
            if (this.m_lastLeds == null || this.FbfLedDifference(e))
            {
                this.m_lastLeds = new FbfLedStateChangeEventArgs(e);

                this.SetKeyState(FBFCellID_e.BMZRueckstellen, e.IsKeyBmzRueckstellen ? LedState_e.On : LedState_e.Off);
                this.SetKeyState(FBFCellID_e.BrandfallSteuerungAb, e.IsKeyBrandfallsteuerungAb ? LedState_e.On : LedState_e.Off);
                this.SetKeyState(FBFCellID_e.UEEAb, e.IsKeyUeAb ? LedState_e.On : LedState_e.Off);
                this.SetKeyState(FBFCellID_e.UEENrPruefen, e.IsKeyUePruefen ? LedState_e.On : LedState_e.Off);
                this.SetKeyState(FBFCellID_e.AkustischeSignaleAb, e.IsKeyAkkustischeSignaleAb ? LedState_e.On : LedState_e.Off);

                this.SetLedState(FBFCellID_e.AkustischeSignaleAb, e.IsLedAkkustischeSignaleAb ? LedState_e.On : LedState_e.Off);
                // Taken from the API's connection state and not from the snapshot, so a connection
                // change alone, with equal flags, is not applied until another flag changes.
                this.SetLedState(FBFCellID_e.BedienfeldInBetrieb, this._api.IsConnected ? LedState_e.On : LedState_e.Off);
                this.SetLedState(FBFCellID_e.BrandfallSteuerungAb, e.IsLedBrandfallsteuerungAb ? LedState_e.On : LedState_e.Off);
                this.SetLedState(FBFCellID_e.LoeschanlageAusgeloest, e.IsLedLoeschanlageAusgelöst ? LedState_e.On : LedState_e.Off);
                this.SetLedState(FBFCellID_e.BMZRueckstellen, e.IsLedRuecksetzen ? LedState_e.On : LedState_e.Off);
                this.SetLedState(FBFCellID_e.UEEAb, e.IsLedUeAb ? LedState_e.On : LedState_e.Off);
                // The check LED is forced Invisible on every applied update, whatever the snapshot
                // holds.
                this.SetLedState(FBFCellID_e.UEENrPruefen, LedState_e.Invisible);
                this.SetLedState(FBFCellID_e.UEEAusgeloest, e.IsLedUeAusgeloest ? LedState_e.On : LedState_e.Off);
            }

        }

        /// <summary>
        /// Compares 12 flags, among them IsLedBetrieb, which FbfUpdate does not apply itself; a
        /// change there still starts a full re-application.
        /// </summary>
        private bool FbfLedDifference(FbfLedStateChangeEventArgs e)
        {
            if (e.IsKeyAkkustischeSignaleAb != this.m_lastLeds.IsKeyAkkustischeSignaleAb) return true;
            if (e.IsKeyBmzRueckstellen != this.m_lastLeds.IsKeyBmzRueckstellen) return true;
            if (e.IsKeyBrandfallsteuerungAb != this.m_lastLeds.IsKeyBrandfallsteuerungAb) return true;
            if (e.IsKeyUeAb != this.m_lastLeds.IsKeyUeAb) return true;
            if (e.IsKeyUePruefen != this.m_lastLeds.IsKeyUePruefen) return true;
            if (e.IsLedAkkustischeSignaleAb != this.m_lastLeds.IsLedAkkustischeSignaleAb) return true;
            if (e.IsLedBetrieb != this.m_lastLeds.IsLedBetrieb) return true;
            if (e.IsLedBrandfallsteuerungAb != this.m_lastLeds.IsLedBrandfallsteuerungAb) return true;
            if (e.IsLedLoeschanlageAusgelöst != this.m_lastLeds.IsLedLoeschanlageAusgelöst) return true;
            if (e.IsLedRuecksetzen != this.m_lastLeds.IsLedRuecksetzen) return true;
            if (e.IsLedUeAb != this.m_lastLeds.IsLedUeAb) return true;
            if (e.IsLedUeAusgeloest != this.m_lastLeds.IsLedUeAusgeloest) return true;
            return false;
        }

        /// <summary>
        /// Every notification runs under ViewLock and reports exceptions instead of passing them
        /// on, so a failing view does not stop a config or snapshot update.
        /// </summary>
        private void OnTextsChanged()
        {
            try
            {
                lock (ViewLock)
                {
                    if (FbfModelView != null)
                        FbfModelView.TextsChanged();
                }
            }
            catch (Exception ex)
            {
                IrasBasicCommon.Utility.Systemtools.Report(ex);
            }
        }

        private void OnKeyChanged()
        {
            try
            {   // version für IOS und android
                lock (ViewLock)
                {
                    if (FbfModelView != null)
                        FbfModelView.KeyChanged();
                }
            }
            catch (Exception ex)
            {
                IrasBasicCommon.Utility.Systemtools.Report(ex);
            }
        }

        private void OnLedChanged()
        {
            try
            {   // version für IOS und android
                lock (ViewLock)
                {
                    if (FbfModelView != null)
                        FbfModelView.LedChanged();
                }
            }
            catch (Exception ex)
            {
                IrasBasicCommon.Utility.Systemtools.Report(ex);
            }
        }

        /// <summary>
        /// Asks the attached view to close itself under the same lock as the notifications; with no
        /// view attached, nothing happens.
        /// </summary>
        internal void CloseActivity()
        {
            try
            {   // version für IOS und android
                lock (ViewLock)
                {
                    if (FbfModelView != null)
                        FbfModelView.ForceClose();
                }
            }
            catch (Exception ex)
            {
                IrasBasicCommon.Utility.Systemtools.Report(ex);
            }
        }
    }
}
