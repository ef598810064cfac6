/*
 * Defines the client surface for a server box: connection and session state, login and logout,
 * event queries, revision control, notes, media and export URLs, and key presses sent to the box.
 * Results come back in two styles: callback methods such as GetOverviewItems hand their lists to
 * an Action, while Task-returning methods are awaited. Several asynchronous calls have a
 * synchronous partner. For example, GetRevisionOverviewAsync pairs with GetRevisionOverviewList
 * and GetRevisionOverviewReceived, whose bool callers can test before reading the list.
 */
using ZenteRen.Api;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ZenteRen
{
    public interface IServerBoxApi
    {
        int ApiVersion { get; }
        void AddCompleteEventConsumer(IIrasApiAllEventsConsumer consumer);
        int ErrorCounter { get; set; }
        List<ExportOption> ExportoptionsHistory { get; }
        List<ExportOption> ExportoptionsRevision { get; }
        bool FatIsReadable { get; }
        bool FatIsWritable { get; }
        /// <summary>
        /// Unlike the other consumer hooks, the FBF update consumer has a single settable slot
        /// rather than an add method.
        /// </summary>
        IIrasApiFbfUpdateConsumer FbfUpdateConsumer { get; set; }
        bool IsConnected { get; }
        bool IsElevatedActivity { get; set; }
        bool IsRevision { get; }
        bool _isRevisionActivity { get; set; }
        bool IsTimeoutFailure { get; set; }
        bool IsTrustFailure { get; set; }
        /// <summary>
        /// SortedList keeps its int keys unique and in ascending order.
        /// </summary>
        SortedList<int, EventInfo> OverViewCache { get; }
        IrasProject Project { get; }
        string PushToken { get; set; }
        bool RevisionIsAllowed { get; }
        string ServerBoxIdentifier { get; }
        string SessionString { get; set; }
        ServerBoxApiSettings Settings { get; }
        bool TextupdateRequest { get; set; }
        int TimeoutCounter { get; set; }
        bool _boIsDownloadManager { get; set; }
        bool _boIsWartungsBox { get; set; }
        Api.ObjektLizenzen _Lizenzeinfo { get; set; }
        Api.EndState _EndState { get; set; }

        /// <summary>
        /// Consumers are registered through add methods. Only the new-events consumers have a clear
        /// method, and no remove methods exist here.
        /// </summary>
        void AddNewEventsReceivedConsumer(IIrasApiNewEventsReceivedConsumer consumer);
        void ClearAllNewEventsReceivedConsumers();
        void ContinueRevision();
        Task DoWork();
        Task<bool> ExecuteCommand(string _name, string _value, Dictionary<string, string> _params);
        void ForceReconnect();
        /// <summary>
        /// Results arrive through the callback instead of a return value, and the token lets the
        /// caller stop the retrieval.
        /// </summary>
        void GetAllHistoryEvents(Action<List<ZenteRen.Api.ServerBoxHistoryEvent>> eventsReceived, CancellationToken _canceltoken);
        Dictionary<int, List<EventInfo>> GetCurrentEvents();
        List<ZenteRen.Api.ServerBoxCountedLevelEvent> GetLevelInfos();
        List<JSONRevisionEvent> GetCurrentRevisionEvents();
        Task<JSONEventDetails> GetEventDetails(int eventId);
        List<EventInfoDetail> GetEventDetailsObject(int BMZNr, long GruppenNr, int MelderNr);
        Task<EventInfoDetail> GetEventInfoDetailAsync(EventInfo ev);
        List<EventLayer> GetEventLayerDefinitions();
        string GetHistoryExportURL(string _format, ZenteRen.Api.ExportFilter filter);
        /// <summary>
        /// GetNoteAsync and GetEventDetailsObject take the zone or group as long, while
        /// SetNoteAsync takes uint. A uint widens implicitly to long, but the reverse needs a cast.
        /// </summary>
        Task<Note> GetNoteAsync(int _bmz, long _zone, int _det, int _typ, int _revPollId);
        List<EventInfo> GetOverviewItemCache();
        void GetOverviewItems(Action<List<EventInfo>> eventsReceived);
        string GetPdfUrlForEvent(JSONRevisionEvent _rev);
        /// <summary>
        /// The revision-event overload returns its URL synchronously, while this EventInfo overload
        /// must be awaited.
        /// </summary>
        Task<string> GetPdfUrlForEvent(EventInfo ev);
        string GetPdfUrlForMapKey(string _mediaKey, string _pathName);
        Task<string> GetPicUrlForEventAsync(EventInfo ev);
        string GetPicUrlForMapKey(string _mediaKey, string _pathName);
        /// <summary>
        /// The colour comes back through the out parameter and the text as the return value.
        /// </summary>
        string GetProjectNameAndConnectionStatusAndConnectionColor(out Xamarin.Forms.Color BackgroundColor, bool _withProjectName);
        RevisionRequestResult GetRevisionData(int startEventId, int count);
        /// <summary>
        /// Unlike the overload above, this one takes both ends of the id range as well as a count.
        /// </summary>
        RevisionRequestResult GetRevisionData(int fromID, int toID, int count);
        bool GetRevisionDataReceived();
        string GetRevisionExportURL(string _format, ZenteRen.Api.ExportFilter filter, int _revId);
        void GetRevisionOverviewAsync(Action<List<JSONRevisionOverviewElement>> eventsReceived);
        List<JSONRevisionOverviewElement> GetRevisionOverviewList();
        bool GetRevisionOverviewReceived();
        RevisionState GetRevisionState();
        bool IsEventInfoDetailCached(EventInfo ev);
        Task<Dictionary<string, string>> Login();
        void Logout(bool _forced, bool _removeToken);
        void Reset();
        void ResetForcedLogout();
        void ResetHistory();
        bool RevisionContainsObject(int _bmz, int _gruppe, int _det);
        Task SendFatKeyPress(FatKey key);
        Task SendFbfKeyPress(FBFCellID_e key);
        Task<bool> SendTokenAsync(string _apn_token);
        /// <summary>
        /// Returns the note the box stored; id 0 means nothing was stored.
        /// </summary>
        Task<Note> SetNoteAsync(int _bmz, uint _zone, int _det, int _devType, string _note, int[] _flags, int _id, int _revPollId);
        /// <summary>
        /// Revision, revision activity and elevated FBF activity each have a matching Start and
        /// Stop method.
        /// </summary>
        void StartElevatedFBFActivity();
        void StartRevision();
        void StartRevisionActivity();
        void StopElevatedFBFActivity();
        void StopRevision();
        void StopRevisionActivity();
    }
}
