using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ZenteRen.Api;
using XamarinTest;

namespace ZenteRen
{
    /// <summary>
    /// The finished and running revision rounds of a box, bound by the archive list.
    /// </summary>
    public class RevisionHistoryElements
    {
        public ObservableCollection<RevHistoryElement> Collection { get; private set; }

        public RevisionHistoryElements()
        {
            Collection = new ObservableCollection<RevHistoryElement>();
        }
    }

    /// <summary>
    /// Revision (maintenance) part of the api: the activity flag the revision view sets, the
    /// rounds, the items of the polled round, test mode, notes, checklist and exports.
    /// </summary>
    public partial class ServerBoxApi
    {
        bool m_revisionActivitySent;
        int m_boxRevisionState = -1;
        int m_currentRevisionID;
        int m_lastRevItemID;
        int m_foxTagCount;
        bool m_revisionDataReceived;
        bool m_refreshNodes;
        DateTime m_testBestaetigungStart = DateTime.MinValue;
        List<JSONRevisionEvent> m_revEvents = new List<JSONRevisionEvent>();
        List<JSONRevisionElementInTest> m_testModeElements = new List<JSONRevisionElementInTest>();
        List<JSONRevisionOverviewElement> m_revisionOverview = new List<JSONRevisionOverviewElement>();
        bool m_revisionOverviewReceived;

        void initRevision()
        {
            Requesttype = RevisionRequestType_e.Events;
            OberservableRevisionItems = new LargeListLoader("Revision");
            ObservableRevisionHistoryElements = new RevisionHistoryElements();
        }

        /// <summary>
        /// Items of the polled round, newest first.
        /// </summary>
        public LargeListLoader OberservableRevisionItems { get; private set; }
        public RevisionHistoryElements ObservableRevisionHistoryElements { get; private set; }

        /// <summary>
        /// History shows the rounds, Events the items of round RevisionPollID.
        /// </summary>
        public RevisionRequestType_e Requesttype { get; private set; }

        /// <summary>
        /// Round whose items, notes and checklist are shown; 0 until the rounds are known.
        /// </summary>
        public int RevisionPollID { get; private set; }

        /// <summary>
        /// Set while the revision view is shown; DoWork then reports it to the box and polls the
        /// round.
        /// </summary>
        public bool _isRevisionActivity { get; set; }

        /// <summary>
        /// Set by the event poll from the box's revision state.
        /// </summary>
        public bool IsRevsionInBoxActiv { get; set; }
        public bool IsRevision { get { return IsRevsionInBoxActiv; } }
        public bool RevisionIsAllowed { get { return IsConnected; } }

        /// <summary>
        /// Raw revision state of the box from the event poll (0 paused, 1 running, 2 finished,
        /// 254 none); a change reaches the consumers.
        /// </summary>
        public int BoxRevisionState
        {
            get { return m_boxRevisionState; }
            set
            {
                if (m_boxRevisionState != value)
                {
                    m_boxRevisionState = value;
                    m_loadRevisionHistory = true;
                    NotifyConsumers(c => c.RevisionStateChanged());
                }
            }
        }
        bool m_loadRevisionHistory;

        /// <summary>
        /// True while FoxTag is still sending revision events.
        /// </summary>
        public bool FoxTagSendState { get; private set; }

        public void StartRevisionActivity()
        {
            if (!m_isEmpty && !_isRevisionActivity)
            {
                _isRevisionActivity = true;
                m_refreshNodes = true;
            }
        }

        public void StopRevisionActivity()
        {
            _isRevisionActivity = false;
        }

        /// <summary>
        /// A round shown from the archive is finished; otherwise the box's state counts.
        /// </summary>
        public RevisionState GetRevisionState()
        {
            if (m_isEmpty || !IsConnected)
            {
                return RevisionState.Undef;
            }
            if (RevisionPollID != 0 && m_currentRevisionID != 0 && RevisionPollID != m_currentRevisionID)
            {
                return RevisionState.Finished;
            }
            switch (m_boxRevisionState)
            {
                case 0: return RevisionState.Paused;
                case 1: return RevisionState.Running;
                case 2: return RevisionState.Finished;
                case 254: return RevisionState.None;
                default: return RevisionState.Undef;
            }
        }

        /// <summary>
        /// Switches between the rounds list and the items of a round (by default the current
        /// one); a new round starts its items from the beginning.
        /// </summary>
        public void SetRevisionPollMode(RevisionRequestType_e mode, int revId = -1)
        {
            Requesttype = mode;
            if (mode == RevisionRequestType_e.History)
            {
                m_loadRevisionHistory = true;
                return;
            }
            if (revId < 0)
            {
                revId = m_currentRevisionID;
            }
            if (revId != RevisionPollID)
            {
                RevisionPollID = revId;
                resetRevisionItems();
            }
        }

        void resetRevisionItems()
        {
            m_lastRevItemID = 0;
            m_revisionDataReceived = false;
            lock (m_revEvents)
            {
                m_revEvents.Clear();
            }
            lock (OberservableRevisionItems.ItemsLock)
            {
                OberservableRevisionItems.Items.Clear();
            }
            m_refreshNodes = true;
        }

        /// <summary>
        /// Reports the activity to the box, keeps the rounds list and the polled round up to
        /// date and marks the overview items (tested, in test fire, in test mode).
        /// </summary>
        async Task DoRevisionWork()
        {
            if (_isRevisionActivity != m_revisionActivitySent)
            {
                m_revisionActivitySent = _isRevisionActivity;
                await RunCommand("RevisionActivity=1&on=" + (_isRevisionActivity ? "1" : "0"));
                if (_isRevisionActivity)
                {
                    m_loadRevisionHistory = true;
                }
            }

            if (!_isRevisionActivity)
            {
                return;
            }

            if (m_loadRevisionHistory)
            {
                m_loadRevisionHistory = false;
                await LoadRevisionHistory();
            }

            if (m_refreshNodes)
            {
                m_refreshNodes = false;
                OverViewManager.Gruppen.RefreshNodes(RevisionPollID);
                OverViewManager.SteuerGruppen.RefreshNodes(RevisionPollID);
                NotifyConsumers(c => c.RevisionOverviewChanged());
            }

            if (Requesttype == RevisionRequestType_e.Events)
            {
                await PollRevisionData();
            }
        }

        /// <summary>
        /// Reads the rounds; the newest one is the current round.
        /// </summary>
        async Task LoadRevisionHistory()
        {
            string result = await RunCommand("RevisionHistory=1");
            bool valid;
            List<RevisionHistory> rounds = Json.ConvertAndValidate<List<RevisionHistory>>(result, out valid);
            if (!valid || rounds == null)
            {
                return;
            }

            var sorted = rounds.OrderByDescending(x => { int id; int.TryParse(x.revisionID, out id); return id; }).ToList();
            if (sorted.Count > 0)
            {
                int.TryParse(sorted[0].revisionID, out m_currentRevisionID);
            }
            if (RevisionPollID == 0 && m_currentRevisionID != 0)
            {
                RevisionPollID = m_currentRevisionID;
                resetRevisionItems();
            }

            ObservableRevisionHistoryElements.Collection.Clear();
            foreach (var h in sorted)
            {
                ObservableRevisionHistoryElements.Collection.Add(new RevHistoryElement(h));
            }
            NotifyConsumers(c => c.RevisionDateChanged());
        }

        async Task PollRevisionData()
        {
            string result = await RunCommand("RevisionData=1&revId=" + RevisionPollID + "&fromID=" + m_lastRevItemID);
            bool valid;
            JSONRevisionRequestData data = Json.ConvertAndValidate<JSONRevisionRequestData>(result, out valid);
            if (!valid || data == null)
            {
                return;
            }

            m_revisionDataReceived = true;
            bool foxTagSending = data.FoxTagSendState != 0;
            if (FoxTagSendState != foxTagSending)
            {
                FoxTagSendState = foxTagSending;
                NotifyConsumers(c => c.RevisionDateChanged());
            }
            m_testModeElements = data.revTestMode ?? new List<JSONRevisionElementInTest>();

            // The poll brings only new items; a changed FoxTag count reloads the listed ones with
            // their new FoxTag state.
            bool foxTagChanged = m_lastRevItemID != 0 && data.FoxTagCount != m_foxTagCount;
            m_foxTagCount = data.FoxTagCount;
            if (foxTagChanged)
            {
                resetRevisionItems();
                await PollRevisionData();
                return;
            }

            var newitems = (data.revItems ?? new List<JSONRevisionEvent>()).Where(x => x.id > m_lastRevItemID).OrderBy(x => x.id).ToList();
            if (newitems.Count > 0)
            {
                lock (m_revEvents)
                {
                    m_revEvents.AddRange(newitems);
                }
                m_lastRevItemID = newitems.Max(x => x.id);

                // The loader shows the largest id on top, so the newest item goes first.
                OberservableRevisionItems.BeginUpdate();
                lock (OberservableRevisionItems.ItemsLock)
                {
                    foreach (var item in newitems)
                    {
                        OberservableRevisionItems.Items.Insert(0, new RevItemElement(item));
                    }
                }
                OberservableRevisionItems.EndUpdate();
                NotifyConsumers(c => c.RevisionDateChanged());
            }

            updateRevItemStates();
        }

        /// <summary>
        /// Detectors: tested (CheckPercent 100) after a coming event in the round, in test fire
        /// while a fire event of them is present. Groups: share of tested detectors, an event of
        /// the group itself, test mode from the box; control groups: activated after an event.
        /// </summary>
        void updateRevItemStates()
        {
            List<JSONRevisionEvent> coming;
            lock (m_revEvents)
            {
                coming = m_revEvents.Where(x => x.isOutGoing == "0").ToList();
            }

            var current = GetCurrentEvents();
            var fire = new List<EventInfo>();
            if (current.Count > 0)
            {
                int firelayer = current.Keys.Min();
                foreach (var l in current.Values)
                {
                    fire.AddRange(l.Where(x => x.LayerId == firelayer || x.eventcode == Codes.feuer_rev));
                }
            }

            var testmode = m_testModeElements;
            foreach (OverView ov in new OverView[] { OverViewManager.Gruppen, OverViewManager.SteuerGruppen })
            {
                List<IRevItem> items;
                lock (ov.LockRevItems)
                {
                    items = new List<IRevItem>(ov.RevItemList);
                }

                foreach (var item in items.Where(x => x.Melder != 0))
                {
                    item.CheckPercent = coming.Any(x => x.bmzNr == item.BMZ && x.gruppe == item.Gruppe && x.melder == item.Melder) ? 100 : 0;
                    item.boRevFeuer = fire.Any(x => x.BMZ == item.BMZ && x.Gruppe == item.Gruppe && x.Melder == item.Melder);
                }

                foreach (var item in items.Where(x => x.Melder == 0))
                {
                    if (item.Typ == (int)DeviceType.DEV_AE)
                    {
                        item.ControlActivated = coming.Any(x => x.bmzNr == item.BMZ && x.gruppe == item.Gruppe);
                        continue;
                    }

                    item.ZoneDet0EventReceived = coming.Any(x => x.bmzNr == item.BMZ && x.gruppe == item.Gruppe && x.melder == 0);
                    var melder = items.Where(x => x.Melder != 0 && x.BMZ == item.BMZ && x.Gruppe == item.Gruppe).ToList();
                    if (melder.Count > 0)
                    {
                        item.CheckPercent = 100.0 * melder.Count(x => x.CheckPercent == 100) / melder.Count;
                    }

                    bool intest = testmode.Any(x => x.bmz == item.BMZ && x.gruppe == item.Gruppe);
                    item.boTestModeAktiv = intest;
                    if (intest)
                    {
                        item.boInTestModeGeschaltetErwarteBestaetigung = false;
                    }
                }
            }
        }

        public List<JSONRevisionEvent> GetCurrentRevisionEvents()
        {
            lock (m_revEvents)
            {
                return new List<JSONRevisionEvent>(m_revEvents);
            }
        }

        /// <summary>
        /// Held items of the polled round after startEventId, at most count.
        /// </summary>
        public RevisionRequestResult GetRevisionData(int startEventId, int count)
        {
            return GetRevisionData(startEventId, int.MaxValue, count);
        }

        public RevisionRequestResult GetRevisionData(int fromID, int toID, int count)
        {
            var data = new JSONRevisionRequestData();
            lock (m_revEvents)
            {
                data.revItems = m_revEvents.Where(x => x.id > fromID && x.id <= toID).Take(count).ToList();
            }
            data.revTestMode = m_testModeElements;
            data.FoxTagSendState = FoxTagSendState ? 1 : 0;
            return new RevisionRequestResult(data, (int)Requesttype);
        }

        public bool GetRevisionDataReceived()
        {
            return m_revisionDataReceived;
        }

        public bool RevisionContainsObject(int _bmz, int _gruppe, int _det)
        {
            lock (m_revEvents)
            {
                return m_revEvents.Any(x => x.bmzNr == _bmz && x.gruppe == _gruppe && x.melder == _det);
            }
        }

        /// <summary>
        /// True for 5 s after a group was switched into test mode, while the box confirms it.
        /// </summary>
        public void TimerWarteAufTestBestaetigung()
        {
            m_testBestaetigungStart = DateTime.Now;
        }

        public bool bo5SekundenAnzeigeSperreAktiv()
        {
            return (DateTime.Now - m_testBestaetigungStart).TotalSeconds < 5;
        }

        public bool boGruppeImTestMode()
        {
            return m_testModeElements.Count > 0;
        }

        #region rounds

        public void StartRevision()
        {
            var t = RevisionAction("start");
        }

        public void PauseRevision()
        {
            var t = RevisionAction("pause");
        }

        public void ContinueRevision()
        {
            var t = RevisionAction("continue");
        }

        public void StopRevision()
        {
            var t = RevisionAction("stop");
        }

        /// <summary>
        /// A started round becomes the polled one; the state itself follows with the event poll.
        /// </summary>
        async Task<bool> RevisionAction(string _action)
        {
            if (m_isEmpty)
            {
                return false;
            }
            JSONResult res = ToResult(await RunCommand("Revision=1&action=" + _action));
            if (res.result && _action == "start" && res.revisionID != 0)
            {
                m_currentRevisionID = res.revisionID;
                SetRevisionPollMode(RevisionRequestType_e.Events, res.revisionID);
            }
            m_loadRevisionHistory = true;
            NotifyConsumers(c => c.RevisionStateChanged());
            return res.result;
        }

        #endregion rounds

        #region overview, notes

        /// <summary>
        /// (false, null) when the box did not answer.
        /// </summary>
        public async Task<Tuple<bool, List<JSONRevisionOverviewElement>>> GetRevOverviewRequestAsync(int fromId, int count, int revId)
        {
            string result = await RunCommand("RevisionOverview=1&fromID=" + fromId + "&count=" + count + "&revId=" + revId);
            bool valid;
            List<JSONRevisionOverviewElement> list = Json.ConvertAndValidate<List<JSONRevisionOverviewElement>>(result, out valid);
            return new Tuple<bool, List<JSONRevisionOverviewElement>>(valid && list != null, list);
        }

        /// <summary>
        /// Reads the whole revision overview of the polled round and hands it to the callback.
        /// </summary>
        public async void GetRevisionOverviewAsync(Action<List<JSONRevisionOverviewElement>> eventsReceived)
        {
            var all = new List<JSONRevisionOverviewElement>();
            int from = 0;
            while (true)
            {
                var res = await GetRevOverviewRequestAsync(from, 100, RevisionPollID);
                if (!res.Item1 || res.Item2.Count == 0 || (res.Item2.Count == 1 && res.Item2[0].orderID == 0))
                {
                    break;
                }
                all.AddRange(res.Item2);
                from = res.Item2.Max(x => x.orderID);
                if (res.Item2.Count < 100)
                {
                    break;
                }
            }
            m_revisionOverview = all;
            m_revisionOverviewReceived = true;
            eventsReceived(all);
        }

        public List<JSONRevisionOverviewElement> GetRevisionOverviewList()
        {
            return m_revisionOverview;
        }

        public bool GetRevisionOverviewReceived()
        {
            return m_revisionOverviewReceived;
        }

        /// <summary>
        /// Notes of a round, one entry per flag; null when the box did not answer.
        /// </summary>
        public async Task<List<JSONRevisionNoteElement>> GetNotesRequest(int revId)
        {
            string result = await RunCommand("Notes=1&revId=" + revId);
            bool valid;
            List<JSONRevisionNoteElement> list = Json.ConvertAndValidate<List<JSONRevisionNoteElement>>(result, out valid);
            if (!valid)
            {
                return null;
            }
            return list;
        }

        /// <summary>
        /// Never null: without an answer an empty note (id 0) of the element comes back.
        /// </summary>
        public async Task<Note> GetNoteAsync(int _bmz, long _zone, int _det, int _typ, int _revPollId)
        {
            string result = await RunCommand("Note=1&bmz=" + _bmz + "&gruppe=" + _zone + "&melder=" + _det + "&typ=" + _typ + "&revId=" + _revPollId);
            return toNote(result, _bmz, _zone, _det, _typ);
        }

        /// <summary>
        /// Stores the note; empty text without flags deletes it. Never null.
        /// </summary>
        public async Task<Note> SetNoteAsync(int _bmz, uint _zone, int _det, int _devType, string _note, int[] _flags, int _id, int _revPollId)
        {
            var form = new List<KeyValuePair<string, string>>()
            {
                Field("bmz", _bmz.ToString()),
                Field("gruppe", _zone.ToString()),
                Field("melder", _det.ToString()),
                Field("typ", _devType.ToString()),
                Field("text", _note),
                Field("flags", Newtonsoft.Json.JsonConvert.SerializeObject(_flags ?? new int[0])),
                Field("id", _id.ToString()),
                Field("revId", _revPollId.ToString()),
            };
            string result = await RunPostCommand("SetNote=1", form);
            return toNote(result, _bmz, _zone, _det, _devType);
        }

        static Note toNote(string _reply, int _bmz, long _zone, int _det, int _typ)
        {
            bool valid;
            Note note = Json.ConvertAndValidate<Note>(_reply, out valid);
            if (!valid || note == null)
            {
                note = new Note() { bmz = _bmz, gruppe = _zone, melder = _det, DeviceType = _typ, id = 0 };
            }
            if (note.text == null)
            {
                note.text = string.Empty;
            }
            if (note.Flags == null)
            {
                note.Flags = new int[0];
            }
            return note;
        }

        /// <summary>
        /// Marks the element as successfully tested in the polled round.
        /// </summary>
        public async Task SetTestState(string mapKey)
        {
            await RunCommand("SetTestState=1&mapKey=" + Uri.EscapeDataString(mapKey ?? "") + "&revId=" + RevisionPollID);
        }

        #endregion overview, notes

        #region checklist, export

        /// <summary>
        /// The checklist JSON of a round (the saved one if any, prefilled from the last round with
        /// fromHistory); "" without an answer.
        /// </summary>
        public async Task<string> GetChecklist(string revId, bool sign, bool fromHistory)
        {
            return await RunCommand("Checklist=1&revId=" + revId + "&sign=" + (sign ? "1" : "0") + "&history=" + (fromHistory ? "1" : "0"));
        }

        public async Task SaveChecklist(string revId, string json)
        {
            await RunPostCommand("SaveChecklist=1", new List<KeyValuePair<string, string>>() { Field("revId", revId), Field("data", json) });
        }

        public string GetRevisionExportURL(string _format, ExportFilter filter, int _revId)
        {
            return m_settings.BuildApiUrl(SessionString) + "Export=1&what=revision&type=" + Uri.EscapeDataString(_format ?? "") + "&revId=" + _revId + "&Filter=" + FilterParam(filter);
        }

        #endregion checklist, export
    }
}
