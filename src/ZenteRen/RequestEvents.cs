/*
 * Polls a server box for events and turns its replies into per-layer event lists and change
 * notifications. RequestLevelInfos loads the layer definitions and creates one empty list per
 * layer in _currentEvents. After that, each RequestNewEvents call asks for events after
 * LastKnownEventID and sends the ids it already holds. It merges new events into _presentEvents
 * and drops the ones the box no longer reports. NotifiyNewEvents then rebuilds the per-layer lists
 * under the SyncCurrentEvents lock, compares them with the previous snapshot and raises NewEvents
 * with counts of arriving and leaving events. RequestEventDiff compares the present events held by
 * two instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZenteRen.IrasBasicCommon;

namespace ZenteRen
{
    internal class RequestEventDiff
    {
        /// <summary>
        /// Returns the events of _ev1 whose id is at most _ev2lastid and that _ev2 either lacks or
        /// holds with a different layer, id or name. Events above _ev2lastid are left out. For
        /// example, with _ev2lastid 10, if _ev1 holds 8 and 12 and _ev2 lacks 8, the result holds
        /// only 8.
        /// </summary>
        internal static Dictionary<uint, Api.ServerBoxIsNewEvent> GetDiffEvents(ServerBoxApi api, RequestEvents _ev1, RequestEvents _ev2, int _ev2lastid)
        {
            var diffs = new Dictionary<uint, Api.ServerBoxIsNewEvent>();

            var ev2PresentEvents = _ev2.PresentEvents;

            
            foreach (var ev1 in _ev1.PresentEvents.Values)
            {
                
                if(ev1.id<=_ev2lastid)
                {
                    if (ev2PresentEvents.ContainsKey(Convert.ToUInt32(ev1.id)))
                    {
                        if(!sameServerBoxIsNewEvent(api,_ev2.PresentEvents[Convert.ToUInt32(ev1.id)], ev1))
                        {
                            diffs.Add(Convert.ToUInt32(ev1.id), ev1);
                           
                        }
                    }
                    else
                    {
                        diffs.Add(Convert.ToUInt32(ev1.id), ev1);
                    }
                }
            }

            return diffs;
        }


        /// <summary>
        /// Two events count as the same when ebene, id and name all match; every other field is
        /// ignored.
        /// </summary>
        static bool sameServerBoxIsNewEvent(ServerBoxApi api,Api.ServerBoxIsNewEvent _boxInNewEvent1, Api.ServerBoxIsNewEvent _boxInNewEvent2)
        {

            bool ret = false;
            if (_boxInNewEvent1.ebene==_boxInNewEvent2.ebene && _boxInNewEvent1.id==_boxInNewEvent2.id && _boxInNewEvent1.name==_boxInNewEvent2.name)
            {
                ret = true;
            }
            return ret;
        }
    }
    public class RequestEvents
    {
        public IrasProject Project { get; private set; }

        /// <summary>
        /// Holds the highest event id received so far and is sent as id= so the box returns only
        /// later events. resetreceive sets it back to 0.
        /// </summary>
        public int LastKnownEventID { get { return m_lastKnownEventID; } set { m_lastKnownEventID = value; } }

        //Dictionary is used such that only unique events (with unique id's) are contained in the events
        private Dictionary<uint, Api.ServerBoxIsNewEvent> _presentEvents;
        /// <summary>
        /// Lock object, exposed as SyncCurrentEvents, that guards the rebuild of the current and
        /// last per-layer lists.
        /// </summary>
        private object _syncCurrentEvents;
        /// <summary>
        /// Maps each layer id to its events, sorted by descending id. Keys are added only by
        /// RequestLevelInfos.
        /// </summary>
        private Dictionary<int, List<EventInfo>> _currentEvents;
        /// <summary>
        /// Holds the per-layer snapshot from the previous NotifiyNewEvents run; comparing against
        /// it finds arriving and leaving events.
        /// </summary>
        private Dictionary<int, List<EventInfo>> _lastEvents;
        /// <summary>
        /// Counts consecutive failed requests; once it reaches CONNECTION_ERROR_THRESHOLD,
        /// ConnectionError is raised.
        /// </summary>
        private int _connectionErrors;
        private const int TIMEOUT = 20000;
        private ServerBoxApiSettings _settings;
        private ServerBoxApi m_apiinstance;
        private List<EventLayer> _eventLayerDefinitions;
        private List<Api.ServerBoxCountedLevelEvent> _levelInfos;
        /// <summary>
        /// Zero means continuous polling. A positive value switches to receive-all mode: after the
        /// end of the list is reached, RequestNewEvents waits this many milliseconds (once the
        /// caller sets Pause) and then starts over from id 0.
        /// </summary>
        private int m_pausetime;
        /// <summary>
        /// Holds the layer id that counts as fire in NotifiyNewEvents; it is set from the level
        /// header.
        /// </summary>
        private int m_lowestLayer;
        private int m_lastKnownEventID;

        public enum workstate_e { ReceivingEvents, ReceivedEnd, Pause }
        private workstate_e m_workstate;
        public workstate_e Workstate { get { return m_workstate; } set { m_workstate = value; } }

        private DateTime m_lastendtime;

        /// <summary>
        /// Stays 0 until the first reply with a numeric ConfigVersion, and that zero is what marks
        /// the first configuration as not yet stored.
        /// </summary>
        private int m_boxconfigversion;

   
        

        /// <summary>
        /// The chained constructor runs init, which sets m_pausetime to 0, so this assignment has
        /// to come after it.
        /// </summary>
        public RequestEvents(IrasProject project,int pausetime) : this(project)
        {
            m_pausetime = pausetime;
        }

        /// <summary>
        /// Sets the event count asked for per request on API 3 and up. It is switched between 25
        /// and 100 depending on how long the previous request took.
        /// </summary>
        private int m_currentrequestcount = 100;


        private string m_boxidentifier = string.Empty;
        public RequestEvents(IrasProject project)
        {
            Project = project;
            _settings = project.ServerBoxSettings;
            m_apiinstance = project.Api;
            init();
        }

        /// <summary>
        /// Sets up the state for a new instance: no events held, no layers, zero pause time and the
        /// ReceivingEvents state.
        /// </summary>
        private void init()
        {
            resetreceive();
            _syncCurrentEvents = new object();
            _connectionErrors = 0;
            m_ereignisLog1RequestDone = false;
            _eventLayerDefinitions = new List<EventLayer>();
            m_pausetime = 0;
            m_workstate = workstate_e.ReceivingEvents;
        }

        /// <summary>
        /// Drops all received state so the next request starts again from id 0 and repeats the
        /// EreignisLog request. This also empties _currentEvents, layer keys included, so the
        /// per-layer lists only fill again after RequestLevelInfos runs again.
        /// </summary>
        private void resetreceive()
        {
            LastKnownEventID = 0;
            m_ereignisLog1RequestDone = false;
            m_lowestLayer = Constants.LAYER_UNKNOWN;
            _presentEvents = new Dictionary<uint, Api.ServerBoxIsNewEvent>();
            _currentEvents = new Dictionary<int, List<EventInfo>>();
            _lastEvents = new Dictionary<int, List<EventInfo>>();
            _levelInfos = new List<Api.ServerBoxCountedLevelEvent>();
        }

        /// <summary>
        /// Performs one polling step, and the caller invokes it repeatedly. Failures never throw
        /// out of it; they increase _connectionErrors.
        /// </summary>
        public async Task RequestNewEvents()
        {
            // Nothing in this class leaves ReceivedEnd or enters Pause; both happen only through
            // the Workstate setter.
            if(m_workstate== workstate_e.ReceivedEnd)
            {
                return;
            }

            // For example, with m_pausetime 60000, calls within 60000 ms of m_lastendtime return
            // at once, and the first call after that resets everything and receives again from id
            // 0.
            if (m_workstate == workstate_e.Pause)
            {
                var actuellZeit = DateTime.Now;
                var zeitDiff = actuellZeit.Subtract(m_lastendtime);
                if (zeitDiff.TotalMilliseconds > m_pausetime)
                {
                    resetreceive();
                    m_workstate= workstate_e.ReceivingEvents;
                }
                else
                {
                    return;
                }
            }

            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            Log.Write(LogCategory.Api, "Start Event request");
            var url = "";

            try
            {
                string result = string.Empty;
                // On boxes with the SepaEvent feature, the first request after a reset asks for
                // EreignisLog=1. Its reply is parsed in the same way as a normal event reply.
                if(!m_ereignisLog1RequestDone && m_apiinstance.BoxFeatures.SepaEvent)
                {
                    url = _settings.BuildApiUrl(m_apiinstance.SessionString) + "EreignisLog=1";
                    result = await Project.WebAccess.RunCommandAsync(url, 8500, m_apiinstance);
                    m_ereignisLog1RequestDone = true;
                }
                else
                {

                    // The check version is capped at 2, so a box that reports 3 is still asked for
                    // version 2.
                    var checkVersion = Math.Min(m_apiinstance.BoxFeatures.isNewEventAndPresentCheckVersion, 2);
                    var isneweadpresentVers = checkVersion.ToString();
                    // Below API 3, the held ids travel in the URL with a fixed count of 25; from
                    // API 3 on, they are posted as the form field events.
                    if (m_apiinstance.ApiVersion < 3)
                    {
                        url = _settings.BuildApiUrl(m_apiinstance.SessionString) + "IrasBasicBox=1&ConfigData=1&isNewEventAndPresentCheck=" + isneweadpresentVers + "&speed=1&id=" + LastKnownEventID + "&count=25&events=" + getEventsString(getPresentEvents());
                        result = await Project.WebAccess.RunCommandAsync(url, 8500, m_apiinstance);
                    }
                    else if (m_apiinstance.ApiVersion >= 3)
                    {
                        url = _settings.BuildApiUrl(m_apiinstance.SessionString) + "IrasBasicBox=1&ConfigData=1&isNewEventAndPresentCheck=" + isneweadpresentVers + "&speed=1&id=" + LastKnownEventID + "&count=" + m_currentrequestcount;
                        var sw2 = new System.Diagnostics.Stopwatch();
                        sw2.Start();

                        result = (await Project.WebAccess.RunPostCommandAsync(url, new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("events", getEventsString(getPresentEvents())) }, 8500, m_apiinstance)).Item1;

                        sw2.Stop();
                        // Adapts the next count: a reply taking 4000 ms or more drops it to 25,
                        // one under 2000 ms raises it to 100, and anything in between keeps the
                        // previous value.
                        if (sw2.ElapsedMilliseconds >= 4000)
                        {
                            m_currentrequestcount = 25;
                        }
                        else if (sw2.ElapsedMilliseconds < 2000)
                        {
                            m_currentrequestcount = 100;
                        }
                    }
                }

                

                if (result != string.Empty)
                {
                    bool jsonValid;
                    var newEventsResponse = Json.ConvertAndValidate<Api.JsonAPIRequestData>(result, out jsonValid);
                    // These status fields are read before the jsonValid check, from any reply that
                    // deserializes; a null reply goes on to the bad-reply branch below.
                    if (newEventsResponse != null)
                    {
                        m_apiinstance.IsRevsionInBoxActiv = newEventsResponse.isNewEventAndPresentCheck.revisionState.revisionState == (int)RevisionState_e.Activ;
                        m_apiinstance.BoxRevisionState = newEventsResponse.isNewEventAndPresentCheck.revisionState.revisionState;
                        m_apiinstance.SecureState = newEventsResponse.isNewEventAndPresentCheck.secureState.Secure;
                        m_apiinstance.FoxState = newEventsResponse.isNewEventAndPresentCheck.FoxTagState;
                        m_apiinstance.GenDocsCount = newEventsResponse.isNewEventAndPresentCheck.GenDocs.count;

                        m_apiinstance.SysState = newEventsResponse.isNewEventAndPresentCheck.sysState;
                    }

                    // The single & means jsonValid is always evaluated. Processing needs a
                    // non-null reply with a non-zero ServerConnection and valid JSON.
                    if ((newEventsResponse != null && newEventsResponse.ServerConnection != 0) & jsonValid)
                    {
                        var currentaddedids = new List<uint>();
                        
                        // Layers are assigned before the events are stored, so held events already
                        // carry the layer id that NotifiyNewEvents parses.
                        SetLayer(newEventsResponse.isNewEventAndPresentCheck.isNewEvent);
                        // A single event with id 0 marks the end of the list. In receive-all mode
                        // this ends receiving and stamps the end time; in continuous mode polling
                        // simply goes on.
                        if (newEventsResponse.isNewEventAndPresentCheck.isNewEvent.Count == 1 && newEventsResponse.isNewEventAndPresentCheck.isNewEvent[0].id == 0)
                        {
                            if (m_pausetime != 0)
                            {
                                
                                m_workstate = workstate_e.ReceivedEnd;
                                m_lastendtime = System.DateTime.Now;
                            }
                        }
                        else
                        {
                            foreach (var serverBoxIsNewEvent in newEventsResponse.isNewEventAndPresentCheck.isNewEvent)
                            {
                                if (serverBoxIsNewEvent.id != 0)
                                {
                                    LastKnownEventID = serverBoxIsNewEvent.id > LastKnownEventID ? serverBoxIsNewEvent.id : LastKnownEventID;
                                    // If an id is already held, the reply's copy is ignored and
                                    // the stored object stays. currentaddedids records which ids
                                    // this reply added so that the removal step below keeps them.
                                    if (!_presentEvents.ContainsKey(Convert.ToUInt32(serverBoxIsNewEvent.id)))
                                    {
                                        _presentEvents.Add(Convert.ToUInt32(serverBoxIsNewEvent.id), serverBoxIsNewEvent);
                                        currentaddedids.Add(Convert.ToUInt32(serverBoxIsNewEvent.id));
                                    }
                                }
                            }
                        }

                        

                        // Compares the reply's ConfigVersion and BoxIdentifier with the stored
                        // ones. The first numeric version is stored, persisted and announced, and
                        // processing continues. A later change is announced, forces a reconnect
                        // and returns before removal and notification. A non-numeric version
                        // counts as a connection error, and an empty identifier skips the whole
                        // check.
                        if( m_boxconfigversion.ToString() != newEventsResponse.irasBasicBox.ConfigVersion||m_boxidentifier!= newEventsResponse.irasBasicBox.BoxIdentifier)
                        {
                            if (newEventsResponse.irasBasicBox.BoxIdentifier != string.Empty)
                            {
                                int version;
                                
                                if (int.TryParse(newEventsResponse.irasBasicBox.ConfigVersion,out version))
                                {
                                    if (m_boxconfigversion == 0)
                                    {
                                        m_boxconfigversion = version;
                                        m_boxidentifier = newEventsResponse.irasBasicBox.BoxIdentifier;

                                        await Db.Database.SetConfigurationID(m_boxidentifier, m_boxconfigversion);

                                        OnConfigurationChanged();
                                    }
                                    else
                                    {
                                        OnConfigurationChanged();
                                        m_apiinstance.ForceReconnect();
                                        return;
                                    }
                                }
                                else
                                {
                                    //configVersion kann auch einen Wert '#' zurückgeben leere string.
                                    //Dann soll der Request InconnectionError kontert werden.
                                    _connectionErrors++;
                                    if (_connectionErrors >= Constants.CONNECTION_ERROR_THRESHOLD)
                                    {
                                        OnConnectionError();
                                    }
                                    return;
                                }
                            }

                        }

                        



                        // Removal runs only when the box sends presentEvents. The ids are gathered
                        // first and removed afterwards, because a Dictionary cannot be changed
                        // while it is being enumerated. For example, if 5 and 7 are held, the box
                        // reports [7] and 9 is new, then 5 is removed and 7 and 9 are kept.
                        var removeids = new List<uint>();
                        if (newEventsResponse.isNewEventAndPresentCheck.presentEvents != null)
                        {
                            foreach (var item in _presentEvents)
                            {
                                if (!newEventsResponse.isNewEventAndPresentCheck.presentEvents.Contains(item.Value.id))
                                {
                                    //sonst die in isNewEvent aufgeführten events returnieren.
                                    if (!currentaddedids.Contains((uint)item.Value.id))
                                    {
                                        removeids.Add(item.Key);
                                    }


                                }

                            }
                        }

                        foreach (var item in removeids)
                        {
                            _presentEvents.Remove(item);
                        }

                        var anzahlremovedids = removeids.Count();


                        // A fully processed reply clears the failure streak.
                        _connectionErrors = 0;

                        NotifiyNewEvents();
                        
                    }
                    else
                    {
                        Log.Write(LogCategory.Api, "_connectionErrors++ (" + (_connectionErrors + 1) + ") newEventsResponse == null || ServerConnection == 0 " + sw.ElapsedMilliseconds);
                        // At the threshold, the counter is reset, listeners are notified with the
                        // events still held, and the state moves to ReceivedEnd even in continuous
                        // mode, where it stays until the Workstate setter changes it.
                        if (++_connectionErrors >= Constants.CONNECTION_ERROR_THRESHOLD)
                        {
                            OnConnectionError();
                            _connectionErrors = 0;

                            NotifiyNewEvents();
                            m_workstate = workstate_e.ReceivedEnd;
                            m_lastendtime = System.DateTime.Now;
                        }
                    }
                }
                else
                {
                    Log.Write(LogCategory.Api, "_connectionErrors++ (" + (_connectionErrors + 1) + ") Result empty");
                    // Unlike the bad-reply branch, this branch does not reset the counter, so
                    // every further empty result raises ConnectionError again.
                    if (++_connectionErrors >= Constants.CONNECTION_ERROR_THRESHOLD)
                    {
                        OnConnectionError();
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write(LogCategory.Api, "_connectionErrors++ (" + (_connectionErrors + 1) + ") Exception: " + e.Message + "\n" + e.StackTrace);
                // Any exception from the request or from parsing is handled like an empty result,
                // and nothing propagates to the caller.
                if (++_connectionErrors >= Constants.CONNECTION_ERROR_THRESHOLD)
                {
                    OnConnectionError();
                }
            }

            sw.Stop();
            if (m_pausetime == 0)
            {
                Log.Write(LogCategory.Api, "Finish request displayevent. Time: " + sw.ElapsedMilliseconds);
            }
            else
            {
                Log.Write(LogCategory.Api, "Finish request allevents. Time: " + sw.ElapsedMilliseconds);
            }
        }

        /// <summary>
        /// Overwrites ebene with the id, as a string, of the last layer whose codes contain the
        /// event code. Events that match no layer keep the ebene sent by the box.
        /// </summary>
        private void SetLayer(List<Api.ServerBoxIsNewEvent> _events)
        {
            foreach (var item in _events)
            {
                foreach (var layer in _eventLayerDefinitions)
                {
                    if (layer.AssoCodes.Contains((int)item.eventcode))
                    {
                        item.ebene = layer.LayerId.ToString();
                    }
                }
            }
        }

        private List<int> getPresentEvents()
        {
            var presentEvents = new List<int>();
            foreach (var item in _presentEvents)
            {
                presentEvents.Add(item.Value.id);
            }

            return presentEvents;
        }

        /// <summary>
        /// Joins the ids with commas: [3, 8, 12] gives "3,8,12", and an empty list gives an empty
        /// string.
        /// </summary>
        private string getEventsString(List<int> listOfPresentEventIds)
        {
            var presentEventsString = string.Empty;
            foreach (var eventId in listOfPresentEventIds)
            {
                if (presentEventsString == string.Empty)
                {
                    presentEventsString += eventId.ToString();
                }
                else
                {
                    presentEventsString += "," + eventId;
                }
            }

            return presentEventsString;
        }

        /// <summary>
        /// Rebuilds the per-layer lists from _presentEvents and compares them with the previous
        /// snapshot. NewEvents is raised only when something arrived or left, or when a filtered
        /// event changed.
        /// </summary>
        private void NotifiyNewEvents()
        {
            try
            {
                var CommingFireEvents = new List<EventInfo>();
                var CommingRevFireEvents = new List<EventInfo>();

                var newEvents = false;
                var commingFire = 0;
                var goingFire = 0;
                var commingOthers = 0;
                var goingOthers = 0;

                var unfilterednotifications = false;

                lock (SyncCurrentEvents)
                {
                    if (_currentEvents == null)
                    {
                        _currentEvents = new Dictionary<int, List<EventInfo>>();
                    }
                    if (_lastEvents == null)
                    {
                        _lastEvents = new Dictionary<int, List<EventInfo>>();
                    }

                    // Only layers that are already keys are rebuilt, so events whose ebene does
                    // not parse or names an unknown layer are dropped from the lists. Each event
                    // is inserted before the first entry with a smaller id, so [9, 4] plus 6 gives
                    // [9, 6, 4].
                    foreach (var levelindex in _currentEvents.Keys)
                    {
                        _currentEvents[levelindex].Clear();
                        foreach (var ev in _presentEvents.Values)
                        {
                            if (int.TryParse(ev.ebene, out var level) && level == levelindex)
                            {
                                var inserted = false;
                                for (var i = 0; i < _currentEvents[levelindex].Count; i++)
                                {
                                    if (_currentEvents[levelindex][i].EventId < ev.id)
                                    {
                                        _currentEvents[levelindex].Insert(i, new EventInfo(ev));
                                        inserted = true;
                                        break;
                                    }
                                }
                                if (!inserted)
                                {
                                    _currentEvents[levelindex].Add(new EventInfo(ev));
                                }
                            }
                        }
                    }

                    // Treats an event as arriving when its id is missing from the previous
                    // snapshot of the same layer. An event counts when its state is Notifiy, or
                    // when it is RevisionFilterd while the app is in the foreground, since &&
                    // binds before ||. Any other state only sets unfilterednotifications.
                    foreach (var levelindex in _currentEvents.Keys)
                    {
                        for (var i = 0; i < _currentEvents[levelindex].Count; i++)
                        {
                            if (!_lastEvents.ContainsKey(levelindex) || !EventListContainsSameEvent(_lastEvents[levelindex], _currentEvents[levelindex][i]))
                            {
                                try
                                {
                                    if (levelindex == m_lowestLayer)
                                    {
                                        if (_currentEvents[levelindex][i].Notificationstate == EventInfo.Notificationstate_e.Notifiy ||
                                        _currentEvents[levelindex][i].Notificationstate == EventInfo.Notificationstate_e.RevisionFilterd && ZenteRen.IrasBasicCommon.Utility.Systemtools.AppInForeground)
                                        {
                                            commingFire++;
                                            CommingFireEvents.Add(_currentEvents[levelindex][i]);
                                        }
                                        else
                                        {
                                            unfilterednotifications = true;
                                        }
                                    }
                                    else
                                    {
                                        // Revision-fire group events are collected whatever their
                                        // notification state.
                                        if (_currentEvents[levelindex][i].eventcode == Codes.feuer_rev && _currentEvents[levelindex][i].Typ == DeviceType.DEV_GRPMELD)
                                        {
                                            CommingRevFireEvents.Add(_currentEvents[levelindex][i]);
                                        }

                                        if (_currentEvents[levelindex][i].Notificationstate == EventInfo.Notificationstate_e.Notifiy ||
                                        _currentEvents[levelindex][i].Notificationstate == EventInfo.Notificationstate_e.RevisionFilterd && ZenteRen.IrasBasicCommon.Utility.Systemtools.AppInForeground)
                                        {
                                            commingOthers++;
                                        }
                                        else
                                        {
                                            unfilterednotifications = true;
                                        }
                                    }
                                }
                                catch
                                {
                                    throw;
                                }

                            }
                        }
                    }

                    // Runs the same test in reverse to find leaving events: ids in the previous
                    // snapshot that are missing from the current list of their layer.
                    foreach (var levelindex in _lastEvents.Keys)
                    {
                        for (var i = 0; i < _lastEvents[levelindex].Count; i++)
                        {
                            if (!_currentEvents.ContainsKey(levelindex) || !EventListContainsSameEvent(_currentEvents[levelindex], _lastEvents[levelindex][i]))
                            {
                                try
                                {
                                    if (levelindex == m_lowestLayer)
                                    {
                                        if (_lastEvents[levelindex][i].Notificationstate == EventInfo.Notificationstate_e.Notifiy ||
                                        _lastEvents[levelindex][i].Notificationstate == EventInfo.Notificationstate_e.RevisionFilterd && ZenteRen.IrasBasicCommon.Utility.Systemtools.AppInForeground)
                                        {
                                            goingFire++;
                                        }
                                        else
                                        {
                                            unfilterednotifications = true;
                                        }
                                    }
                                    else
                                    {
                                        if (_lastEvents[levelindex][i].Notificationstate == EventInfo.Notificationstate_e.Notifiy ||
                                        _lastEvents[levelindex][i].Notificationstate == EventInfo.Notificationstate_e.RevisionFilterd && ZenteRen.IrasBasicCommon.Utility.Systemtools.AppInForeground)
                                        {
                                            goingOthers++;
                                        }
                                        else
                                        {
                                            unfilterednotifications = true;
                                        }
                                    }

                                }
                                catch (Exception)
                                {
                                    ZenteRen.IrasBasicCommon.Utility.Systemtools.ConsoleWriteLine("test");
                                    throw;
                                }
                            }
                        }
                    }

                    // The single | combines the counts with the flag, so a change among filtered
                    // events alone still raises NewEvents, with all counts at zero.
                    if ((commingFire != 0 || goingFire != 0 || commingOthers != 0 || goingOthers != 0) | unfilterednotifications)
                    {
                        newEvents = true;
                    }

                    // Each layer list is copied so that clearing the current lists on the next run
                    // does not empty the snapshot. The EventInfo objects themselves are shared.
                    _lastEvents = new Dictionary<int, List<EventInfo>>();
                    foreach (var levelindex in _currentEvents.Keys)
                    {
                        _lastEvents.Add(levelindex, new List<EventInfo>(_currentEvents[levelindex]));
                    }
                }
                // Below API 12, while revision is active, details are requested for each uncached
                // layer-1 event with Gruppe 0.
                if(m_apiinstance.ApiVersion<12)
                {
                    lock (SyncCurrentEvents)
                    {
                        if (m_apiinstance._isRevisionActivity && _currentEvents.ContainsKey(1))
                        {
                            foreach (var ev in _currentEvents[1])
                            {
                                if (ev.Gruppe == 0 && !m_apiinstance.IsEventInfoDetailCached(ev))
                                {
                                    m_apiinstance.LoadEventInfoDetailAsync(ev);
                                }
                            }
                        }
                    }
                }
                

                if (newEvents)
                {
                    OnEventUpdate(new EventUpdateEventArgs(commingFire, goingFire, commingOthers, goingOthers,CommingFireEvents,CommingRevFireEvents));
                }
            }
            catch (Exception e)
            {
                // Errors are reported instead of thrown, so a failed notification does not break
                // the polling call that triggered it.
                IrasBasicCommon.Utility.Systemtools.Report(e);
            }
        }

        private bool ContainsEventWithId(List<Api.ServerBoxIsNewEvent> _layerevents, int _id)
        {
            return _layerevents.FirstOrDefault(x => x.id == _id) != null;
        }

        /// <summary>
        /// Matches on EventId only, so a changed event with the same id counts as present.
        /// </summary>
        private bool EventListContainsSameEvent(List<EventInfo> _list, EventInfo _event)
        {
            for (int i = 0; i < _list.Count; i++)
            {
                if (_list[i].EventId == _event.EventId)
                {
                    return true;
                }
            }
            return false;
        }

        #region Events
        
        public event EventUpdateHandler NewEvents
        {
            add
            {
                // A handler that is already subscribed is not added again, so it gets one call per
                // update even if it subscribes twice. The same check is used for the two other
                // events.
                if (_newEvents == null || !_newEvents.GetInvocationList().Contains(value))
                {
                    _newEvents += value;
                }
            }

            remove { _newEvents -= value; }
        }

        public event EventHandler ConfigurationChanged
        {
            add
            {
                if (_configurationChanged == null || !_configurationChanged.GetInvocationList().Contains(value))
                {
                    _configurationChanged += value;
                }
            }

            remove { _configurationChanged -= value; }
        }

        public event EventHandler ConnectionError
        {
            add
            {
                if (_connectionError == null || !_connectionError.GetInvocationList().Contains(value))
                {
                    _connectionError += value;
                }
            }

            remove { _connectionError -= value; }
        }

        private void OnEventUpdate(EventUpdateEventArgs _args)
        {
            // All handlers receive one shared copy, and that copy shares its two lists with the
            // arguments built in NotifiyNewEvents.
            _newEvents?.Invoke(this, new EventUpdateEventArgs(_args));
        }

        /// <summary>
        /// Loads the layer header. An invalid reply counts as a connection error, while a valid one
        /// does not reset the counter. Layer definitions are replaced on each call, but
        /// _currentEvents only gains keys, so existing lists are kept.
        /// </summary>
        public async Task RequestLevelInfos()
        {
            var url = _settings.BuildApiUrl(m_apiinstance.SessionString) + "header=1";
            bool valid = false;
            List<Api.ServerBoxCountedLevelEvent> levels;
            var result = await Project.WebAccess.RunCommandAsync(url, TIMEOUT, m_apiinstance);
            Api.JsonAPIRequestData levelInfoResponse = Json.ConvertAndValidate<Api.JsonAPIRequestData>(result, out valid);
            if (!valid)
            {
                if (++_connectionErrors >= Constants.CONNECTION_ERROR_THRESHOLD)
                {
                    OnConnectionError();
                }
                return;
            }

            if (levelInfoResponse != null)
            {
                levels = levelInfoResponse.levelHeader;
            }
            else
            {
                levels = null;
            }

            lock (SyncCurrentEvents)
            {
                if (levels != null)
                {
                    if (_eventLayerDefinitions == null)
                    {
                        _eventLayerDefinitions = new List<EventLayer>();
                    }
                    if (_currentEvents == null)
                    {
                        _currentEvents = new Dictionary<int, List<EventInfo>>();
                    }

                    _eventLayerDefinitions.Clear();
                    m_lowestLayer = Constants.LAYER_UNKNOWN;

                    foreach (var level in levels)
                    {
                        // A missing name becomes an empty string, so EventLayer.ToString never
                        // returns null.
                        if (string.IsNullOrEmpty(level.levelName))
                        {
                            level.levelName = string.Empty;
                        }

                        _eventLayerDefinitions.Add(new EventLayer(level.ebene, level.levelName, level.assoCodes));
                        if (!_currentEvents.ContainsKey(level.ebene))
                        {
                            if(level.ebene<m_lowestLayer)
                            {
                                m_lowestLayer = level.ebene;
                            }
                            _currentEvents.Add(level.ebene, new List<EventInfo>());
                        }
                    }

                    _levelInfos = new List<Api.ServerBoxCountedLevelEvent>(levels);
                }
            }
        }

        /// <summary>
        /// Marks whether the one-time EreignisLog request has been made since the last reset.
        /// </summary>
        private bool m_ereignisLog1RequestDone;

        private void OnConfigurationChanged()
        {
            _configurationChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnConnectionError()
        {
            // The log text tells the two modes apart: receive-all when m_pausetime is positive,
            // display otherwise.
            if (m_pausetime > 0)
            {
                Log.Write(LogCategory.Api, "conerror all");
            }
            else
            {
                Log.Write(LogCategory.Api, "conerror disp");
            }

            _connectionError?.Invoke(this, EventArgs.Empty);
        }

        #endregion Events

        #region eventproperties

        private EventUpdateHandler _newEvents;
        private EventHandler _configurationChanged;
        private EventHandler _connectionError;

        public Dictionary<uint, Api.ServerBoxIsNewEvent> PresentEvents { get { return _presentEvents; } }
        /// <summary>
        /// These lists are rewritten under SyncCurrentEvents, so code that reads them locks the
        /// same object to avoid seeing a rebuild halfway through.
        /// </summary>
        public Dictionary<int, List<EventInfo>> CurrentEvents { get { return _currentEvents; } }
        public Dictionary<int, List<EventInfo>> LastEvents { get { return _lastEvents; } }
        public List<EventLayer> EventLayerDefinitions { get { return _eventLayerDefinitions; } }
        public object SyncCurrentEvents { get { return _syncCurrentEvents; } }
        public List<Api.ServerBoxCountedLevelEvent> LevelInfos { get { return _levelInfos; } }

        #endregion eventproperties

        /// <summary>
        /// Lists the held ids separated by "; " and cuts off the trailing separator: ids 3 and 8
        /// give "3; 8", and no ids give an empty string.
        /// </summary>
        public override string ToString()
        {
            var ret = string.Empty;
            foreach (var item in _presentEvents)
            {
                ret += item.Key + "; ";
            }

            if (ret.Length > 0)
            {
                ret = ret.Substring(0, ret.Length - 2);
            }

            return ret;
        }
    }
}
