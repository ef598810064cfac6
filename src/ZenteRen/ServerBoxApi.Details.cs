using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZenteRen.Api;

namespace ZenteRen
{
    /// <summary>
    /// Event details, file URLs, overview lists, commands and history of the api.
    /// </summary>
    public partial class ServerBoxApi
    {
        #region details

        /// <summary>
        /// Raw details of one event; null when the box does not know the id.
        /// </summary>
        public async Task<JSONEventDetails> GetEventDetails(int eventId)
        {
            string result = await RunCommand("EventDetails=1&id=" + eventId);
            bool valid;
            JSONEventDetails details = Json.ConvertAndValidate<JSONEventDetails>(result, out valid);
            if (!valid)
            {
                return null;
            }
            return details;
        }

        /// <summary>
        /// Never null. Details of present events are cached until the event goes; overview
        /// elements (event id 0) carry their details themselves. Without an answer the event is
        /// returned as detail without caching it.
        /// </summary>
        public async Task<EventInfoDetail> GetEventInfoDetailAsync(EventInfo ev)
        {
            if (ev.EventId == 0)
            {
                return ev as EventInfoDetail ?? new EventInfoDetail(ev);
            }

            lock (m_detailsCache)
            {
                EventInfoDetail cached;
                if (m_detailsCache.TryGetValue(ev.EventId, out cached))
                {
                    return cached;
                }
            }

            JSONEventDetails details = null;
            if (!m_isEmpty)
            {
                details = await GetEventDetails(ev.EventId);
            }
            if (details == null)
            {
                return new EventInfoDetail(ev);
            }

            var ret = new EventInfoDetail(details, this, ev);
            lock (m_detailsCache)
            {
                m_detailsCache[ev.EventId] = ret;
            }
            return ret;
        }

        public async Task LoadEventInfoDetailAsync(EventInfo ev)
        {
            await GetEventInfoDetailAsync(ev);
        }

        public bool IsEventInfoDetailCached(EventInfo ev)
        {
            lock (m_detailsCache)
            {
                return m_detailsCache.ContainsKey(ev.EventId);
            }
        }

        /// <summary>
        /// Cached details of the events at this address.
        /// </summary>
        public List<EventInfoDetail> GetEventDetailsObject(int BMZNr, long GruppenNr, int MelderNr)
        {
            lock (m_detailsCache)
            {
                return m_detailsCache.Values.Where(x => x.BMZ == BMZNr && x.Gruppe == GruppenNr && x.Melder == MelderNr).ToList();
            }
        }

        /// <summary>
        /// Camera link, documents and map key of an overview element.
        /// </summary>
        public async Task<JSONElementInfo> GetElementInfoAsync(EventInfo ev)
        {
            string result = await RunCommand("ElementInfo=1&bmz=" + ev.BMZ + "&gruppe=" + ev.Gruppe + "&melder=" + ev.Melder);
            bool valid;
            JSONElementInfo info = Json.ConvertAndValidate<JSONElementInfo>(result, out valid);
            if (!valid)
            {
                return null;
            }
            return info;
        }

        #endregion details

        #region files

        /// <summary>
        /// Route card picture of the event, "N/A" when it has none.
        /// </summary>
        public async Task<string> GetPicUrlForEventAsync(EventInfo ev)
        {
            EventInfoDetail details = await GetEventInfoDetailAsync(ev);
            if (!details.RouteCardPresent || string.IsNullOrEmpty(details.MediaKey))
            {
                return "N/A";
            }
            return GetPicUrlForMapKey(details.MediaKey, details.PathName);
        }

        public async Task<string> GetPdfUrlForEvent(EventInfo ev)
        {
            EventInfoDetail details = await GetEventInfoDetailAsync(ev);
            if (!details.RouteCardPresent || string.IsNullOrEmpty(details.MediaKey))
            {
                return "N/A";
            }
            return GetPdfUrlForMapKey(details.MediaKey, details.PathName);
        }

        public string GetPdfUrlForEvent(JSONRevisionEvent _rev)
        {
            if (string.IsNullOrEmpty(_rev.mapKey))
            {
                return "N/A";
            }
            return GetPdfUrlForMapKey(_rev.mapKey, string.Empty);
        }

        /// <summary>
        /// The URLs contain "jpg" or "pdf", which the file cache takes as extension.
        /// </summary>
        public string GetPicUrlForMapKey(string _mediaKey, string _pathName)
        {
            return m_settings.BuildApiUrl(SessionString) + "RouteCard=1&mapKey=" + Uri.EscapeDataString(_mediaKey) + "&format=jpg";
        }

        public string GetPdfUrlForMapKey(string _mediaKey, string _pathName)
        {
            return m_settings.BuildApiUrl(SessionString) + "RouteCard=1&mapKey=" + Uri.EscapeDataString(_mediaKey) + "&format=pdf";
        }

        /// <summary>
        /// Additional document of an element. The extension comes from the document's mime type
        /// as far as the element is known (cached details or overview), else pdf.
        /// </summary>
        public string GetFileUrlForID(string mapKey, string docId)
        {
            var known = new List<EventInfo>();
            lock (m_detailsCache)
            {
                known.AddRange(m_detailsCache.Values);
            }
            known.AddRange(OverViewManager.EventInfoList);

            string ext = "pdf";
            foreach (EventInfoDetail d in known.OfType<EventInfoDetail>().Where(x => x.MediaKey == mapKey))
            {
                var docs = d.AddDocuments;
                AddDocument doc = docs == null ? null : docs.FirstOrDefault(x => x.DocID.ToString() == docId);
                if (doc != null)
                {
                    if (doc.MimeType != null && doc.MimeType.StartsWith("image"))
                    {
                        ext = "jpg";
                    }
                    break;
                }
            }

            return m_settings.BuildApiUrl(SessionString) + "Document=1&mapKey=" + Uri.EscapeDataString(mapKey) + "&docId=" + Uri.EscapeDataString(docId) + "&ext=" + ext;
        }

        /// <summary>
        /// Asks the box for the camera URL of a camera link; the box camera itself is read through
        /// Settings.BuildApiCamUrl.
        /// </summary>
        public async Task<string> GetBoxCamUrl(string camLink)
        {
            string result = await RunCommand("CamUrl=1&key=" + Uri.EscapeDataString(camLink ?? ""));
            return ToResult(result).url;
        }

        public async Task<bool> PrintRouteCard(string mapKey)
        {
            string result = await RunCommand("PrintRouteCard=1&mapKey=" + Uri.EscapeDataString(mapKey ?? ""));
            return ToResult(result).result;
        }

        #endregion files

        #region commands

        /// <summary>
        /// Sends one panel command; param goes as JSON object. True when the box accepted it.
        /// </summary>
        public Task<bool> ExecuteCommand(string _name, string _value, Dictionary<string, string> _params)
        {
            return SendCommand("Command=1", _name, _value, _params);
        }

        public Task<bool> ExecuteFoxTagCommand(string _name, string _value, Dictionary<string, string> _params)
        {
            return SendCommand("FoxTagCommand=1", _name, _value, _params);
        }

        async Task<bool> SendCommand(string _call, string _name, string _value, Dictionary<string, string> _params)
        {
            if (m_isEmpty)
            {
                return false;
            }
            var form = new List<KeyValuePair<string, string>>()
            {
                Field("name", _name),
                Field("value", _value),
                Field("param", Newtonsoft.Json.JsonConvert.SerializeObject(_params ?? new Dictionary<string, string>())),
            };
            return ToResult(await RunPostCommand(_call, form)).result;
        }

        #endregion commands

        #region overview

        /// <summary>
        /// Overview elements after fromOrderId; null when the box did not answer. One element
        /// with orderID 0 marks the end.
        /// </summary>
        public async Task<List<ServerBoxOverviewElement>> GetOverviewRequest(int fromOrderId, int count)
        {
            string result = await RunCommand("Overview=1&fromID=" + fromOrderId + "&count=" + count);
            bool valid;
            List<ServerBoxOverviewElement> list = Json.ConvertAndValidate<List<ServerBoxOverviewElement>>(result, out valid);
            if (!valid)
            {
                return null;
            }
            return list;
        }

        /// <summary>
        /// All groups at once; null when the box did not answer, so the caller asks again.
        /// </summary>
        public async Task<List<JSONAllGroupsElement>> GetOverviewGroups(int fromOrderId)
        {
            string result = await RunCommand("OverviewGroups=1&fromID=" + fromOrderId);
            bool valid;
            List<JSONAllGroupsElement> list = Json.ConvertAndValidate<List<JSONAllGroupsElement>>(result, out valid);
            if (!valid)
            {
                return null;
            }
            return list;
        }

        public List<EventInfo> GetOverviewItemCache()
        {
            return OverViewManager.EventInfoList;
        }

        public void GetOverviewItems(Action<List<EventInfo>> eventsReceived)
        {
            eventsReceived(GetOverviewItemCache());
        }

        /// <summary>
        /// Overview elements by order id; the first element of an order id wins.
        /// </summary>
        public SortedList<int, EventInfo> OverViewCache
        {
            get
            {
                var ret = new SortedList<int, EventInfo>();
                foreach (var item in GetOverviewItemCache())
                {
                    if (!ret.ContainsKey(item.OrderID))
                    {
                        ret.Add(item.OrderID, item);
                    }
                }
                return ret;
            }
        }

        #endregion overview

        #region history

        public string GetHistoryExportURL(string _format, ExportFilter filter)
        {
            return m_settings.BuildApiUrl(SessionString) + "Export=1&what=history&type=" + Uri.EscapeDataString(_format ?? "") + "&Filter=" + FilterParam(filter);
        }

        /// <summary>
        /// Hands the history to the callback in batches, newest first: 40 events, then 100
        /// older ones at a time until the box has no more, the token is cancelled or a forced
        /// logout happens.
        /// </summary>
        public async void GetAllHistoryEvents(Action<List<ServerBoxHistoryEvent>> eventsReceived, CancellationToken _canceltoken)
        {
            int fromID = 0;
            int count = 40;
            while (!_canceltoken.IsCancellationRequested && !ForcedLogout && IsConnected)
            {
                string result = await RunCommand("History=1&fromID=" + fromID + "&count=" + count + "&TimeArea={}&Levels=[]&Objects=[]&EventCodes=[]&Filter=" + FilterParam(m_project.HistorySettings.GetExportFilter()), 54000);
                JsonAPIRequestData data = Json.ConvertAndValidate<JsonAPIRequestData>(result);
                if (data == null || data.history == null || data.history.Count == 0 || _canceltoken.IsCancellationRequested)
                {
                    return;
                }
                eventsReceived(data.history);
                fromID = data.history.Min(x => x.id);
                count = 100;
            }
        }

        public void ResetHistory()
        {
            if (m_project.AlarmModel != null)
            {
                m_project.AlarmModel.History.ResetHistory();
            }
        }

        #endregion history
    }
}
