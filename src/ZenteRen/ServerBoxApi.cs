using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using ZenteRen.Api;
using ZenteRen.IrasBasicCommon.Utility;

namespace ZenteRen
{
    /// <summary>
    /// One connection to a server box. DoWork logs in, drives the event engine (RequestEvents)
    /// and the activities the views switch on (revision, elevated FBF, WartungsBox projects).
    /// The wire forms are the ones written in stubs/ServerBox/Program.cs. An api made for
    /// IrasProject.Empty stays inert: it sends nothing and holds empty state.
    /// </summary>
    public partial class ServerBoxApi : IServerBoxApi, INotifyPropertyChanged
    {
        const int TIMEOUT = 20000;

        ServerBoxApiSettings m_settings;
        IrasProject m_project;
        bool m_isEmpty;

        RequestEvents m_requestEvents;
        bool m_levelInfosReceived;
        /// <summary>
        /// Set after a connection error or a forced reconnect; the event engine is built anew
        /// once the login succeeded again.
        /// </summary>
        bool m_restartEvents;

        object m_consumerLock = new object();
        List<IIrasApiNewEventsReceivedConsumer> m_newEventsConsumers = new List<IIrasApiNewEventsReceivedConsumer>();
        List<IIrasApiAllEventsConsumer> m_completeConsumers = new List<IIrasApiAllEventsConsumer>();

        Dictionary<int, EventInfoDetail> m_detailsCache = new Dictionary<int, EventInfoDetail>();

        public event PropertyChangedEventHandler PropertyChanged;

        public ServerBoxApi(ServerBoxApiSettings _settings, IrasProject _project, bool _isEmpty)
        {
            m_settings = _settings;
            m_project = _project;
            m_isEmpty = _isEmpty;

            SessionString = string.Empty;
            m_pushToken = string.Empty;
            BoxFeatures = new BoxFeatures();
            _Lizenzeinfo = new ObjektLizenzen();
            _EndState = new EndState();
            ExportoptionsHistory = new List<ExportOption>();
            ExportoptionsRevision = new List<ExportOption>();
            FoxState = new EventAndPresentResponse.FoxTag();

            OverViewManager = new OverViewManager(_project);
            OverViewManager.OverViewChanged += (s, e) => NotifyConsumers(c => c.OverViewChanged());
            initRevision();
            initExtras();
        }

        #region properties

        public IrasProject Project { get { return m_project; } }
        public ServerBoxApiSettings Settings { get { return m_settings; } }

        /// <summary>
        /// "PHPSESSID=&lt;id&gt;" after a login, "" before.
        /// </summary>
        public string SessionString { get; set; }
        public int ApiVersion { get; private set; }
        public BoxFeatures BoxFeatures { get; private set; }
        public ObjektLizenzen _Lizenzeinfo { get; set; }
        public EndState _EndState { get; set; }
        public List<ExportOption> ExportoptionsHistory { get; private set; }
        public List<ExportOption> ExportoptionsRevision { get; private set; }
        public bool FatIsReadable { get; private set; }
        public bool FatIsWritable { get; private set; }
        public bool _boIsWartungsBox { get; set; }
        public bool _boIsDownloadManager { get; set; }

        public OverViewManager OverViewManager { get; private set; }

        public int ErrorCounter { get; set; }
        public int TimeoutCounter { get; set; }
        public bool IsTrustFailure { get; set; }
        public bool IsTimeoutFailure { get; set; }

        /// <summary>
        /// Set by Logout(true, …); DoWork and the history loader stay idle until
        /// ResetForcedLogout.
        /// </summary>
        public bool ForcedLogout { get; private set; }

        /// <summary>
        /// When set, the next DoWork drops the cached event details and tells the consumers.
        /// </summary>
        public bool TextupdateRequest { get; set; }

        /// <summary>
        /// "" until the first login gave the box identifier.
        /// </summary>
        public string ServerBoxIdentifier
        {
            get { return m_project.BoxIdentifier ?? string.Empty; }
        }

        bool m_isConnected;
        public bool IsConnected
        {
            get { return m_isConnected; }
            private set
            {
                if (m_isConnected != value)
                {
                    m_isConnected = value;
                    OnPropertyChanged("IsConnected");
                    NotifyConsumers(c => c.ConnectionStateChanged());
                }
            }
        }

        string m_pushToken;
        /// <summary>
        /// A new token has to be sent again.
        /// </summary>
        public string PushToken
        {
            get { return m_pushToken; }
            set
            {
                if (m_pushToken != value)
                {
                    m_pushToken = value ?? string.Empty;
                    _isPushTokenSent = false;
                }
            }
        }

        public bool _isPushTokenSent { get; private set; }

        bool m_secureState;
        public bool SecureState
        {
            get { return m_secureState; }
            set
            {
                if (m_secureState != value)
                {
                    m_secureState = value;
                    OnPropertyChanged("SecureState");
                }
            }
        }

        public EventAndPresentResponse.FoxTag FoxState { get; set; }
        public EventAndPresentResponse.SysState SysState { get; set; }

        int m_genDocsCount;
        public int GenDocsCount
        {
            get { return m_genDocsCount; }
            set
            {
                if (m_genDocsCount != value)
                {
                    m_genDocsCount = value;
                    OnPropertyChanged("GenDocsCount");
                    OnPropertyChanged("GenDocsCountVisible");
                }
            }
        }

        public bool GenDocsCountVisible { get { return GenDocsCount > 0; } }

        #endregion properties

        void OnPropertyChanged(string _name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(_name));
        }

        #region consumers

        public void AddNewEventsReceivedConsumer(IIrasApiNewEventsReceivedConsumer consumer)
        {
            lock (m_consumerLock)
            {
                if (!m_newEventsConsumers.Contains(consumer))
                {
                    m_newEventsConsumers.Add(consumer);
                }
            }
        }

        /// <summary>
        /// Complete consumers get the new events too, besides the state callbacks.
        /// </summary>
        public void AddCompleteEventConsumer(IIrasApiAllEventsConsumer consumer)
        {
            lock (m_consumerLock)
            {
                if (!m_completeConsumers.Contains(consumer))
                {
                    m_completeConsumers.Add(consumer);
                }
            }
        }

        public void RemoveCompleteEventConsumer(IIrasApiAllEventsConsumer consumer)
        {
            lock (m_consumerLock)
            {
                m_completeConsumers.Remove(consumer);
            }
        }

        public void ClearAllNewEventsReceivedConsumers()
        {
            lock (m_consumerLock)
            {
                m_newEventsConsumers.Clear();
            }
        }

        /// <summary>
        /// Calls every complete consumer on a copy of the list; a failing consumer does not stop
        /// the others.
        /// </summary>
        void NotifyConsumers(Action<IIrasApiAllEventsConsumer> _call)
        {
            List<IIrasApiAllEventsConsumer> l;
            lock (m_consumerLock)
            {
                l = new List<IIrasApiAllEventsConsumer>(m_completeConsumers);
            }
            foreach (var c in l)
            {
                try
                {
                    _call(c);
                }
                catch (Exception ex)
                {
                    Systemtools.Report(ex);
                }
            }
        }

        #endregion consumers

        #region work

        /// <summary>
        /// One cycle: login when needed, the layer header before the first event poll, the push
        /// token, the event poll, then the activities that are switched on.
        /// </summary>
        public async Task DoWork()
        {
            if (m_isEmpty || ForcedLogout)
            {
                return;
            }

            if (!IsConnected)
            {
                // A refused login is not repeated; the user has to change the settings first.
                if (m_project.LoginIncorrect)
                {
                    return;
                }
                await Login();
                if (!IsConnected)
                {
                    return;
                }
            }

            // RequestEvents reads project.Api in its constructor, so it is made here and not in
            // the constructor of this class.
            if (m_requestEvents == null || m_restartEvents)
            {
                m_restartEvents = false;
                var known = m_requestEvents?.LastEvents;
                m_requestEvents = new RequestEvents(m_project);
                // Events known before a reconnect are not new.
                foreach (var layer in known ?? new Dictionary<int, List<EventInfo>>())
                {
                    m_requestEvents.LastEvents[layer.Key] = layer.Value;
                }
                m_requestEvents.NewEvents += M_requestEvents_NewEvents;
                m_requestEvents.ConfigurationChanged += M_requestEvents_ConfigurationChanged;
                m_requestEvents.ConnectionError += M_requestEvents_ConnectionError;
                m_levelInfosReceived = false;
            }

            // Only layers known from the header get events, so the header comes first.
            if (!m_levelInfosReceived)
            {
                await m_requestEvents.RequestLevelInfos();
                m_levelInfosReceived = m_requestEvents.LevelInfos.Count > 0;
                if (!m_levelInfosReceived)
                {
                    return;
                }
            }

            if (!_isPushTokenSent && PushToken != string.Empty && !m_project.UserSettings.PushNotificationOff)
            {
                await SendTokenAsync(PushToken);
            }

            await m_requestEvents.RequestNewEvents();

            if (!IsConnected)
            {
                return;
            }

            if (TextupdateRequest)
            {
                TextupdateRequest = false;
                lock (m_detailsCache)
                {
                    m_detailsCache.Clear();
                }
                NotifyConsumers(c => c.TextUpdateReceived());
            }

            await DoRevisionWork();
            await DoFbfWork();
            await DoWartungsBoxWork();
        }

        private void M_requestEvents_NewEvents(object sender, EventUpdateEventArgs e)
        {
            // Iras.NewEventsReceived reads the project from the args.
            e.Project = m_project;

            // Details of events that are gone are dropped.
            lock (m_detailsCache)
            {
                foreach (int id in m_detailsCache.Keys.Where(x => !m_requestEvents.PresentEvents.ContainsKey((uint)x)).ToList())
                {
                    m_detailsCache.Remove(id);
                }
            }

            m_project.UpdateMember();

            List<IIrasApiNewEventsReceivedConsumer> l;
            lock (m_consumerLock)
            {
                l = new List<IIrasApiNewEventsReceivedConsumer>(m_newEventsConsumers);
            }
            foreach (var c in l)
            {
                try
                {
                    c.NewEventsReceived(e);
                }
                catch (Exception ex)
                {
                    Systemtools.Report(ex);
                }
            }
            NotifyConsumers(c => c.NewEventsReceived(e));
        }

        private void M_requestEvents_ConfigurationChanged(object sender, EventArgs e)
        {
            NotifyConsumers(c => c.ConfigurationChanged());
        }

        /// <summary>
        /// Three bad replies in a row: the connection counts as lost, the next DoWork logs in
        /// again and starts the event engine anew (a stopped engine never polls again).
        /// </summary>
        private void M_requestEvents_ConnectionError(object sender, EventArgs e)
        {
            m_restartEvents = true;
            IsConnected = false;
            m_project.UpdateMember();
            NotifyConsumers(c => c.ErrorOccured(new ServerBoxErrorArgs()));
        }

        /// <summary>
        /// Copy of the events per layer, taken under the engine's lock.
        /// </summary>
        public Dictionary<int, List<EventInfo>> GetCurrentEvents()
        {
            var ret = new Dictionary<int, List<EventInfo>>();
            var re = m_requestEvents;
            if (re != null)
            {
                lock (re.SyncCurrentEvents)
                {
                    foreach (var item in re.CurrentEvents)
                    {
                        ret.Add(item.Key, new List<EventInfo>(item.Value));
                    }
                }
            }
            return ret;
        }

        public List<ServerBoxCountedLevelEvent> GetLevelInfos()
        {
            var re = m_requestEvents;
            if (re != null && re.LevelInfos != null)
            {
                lock (re.SyncCurrentEvents)
                {
                    return new List<ServerBoxCountedLevelEvent>(re.LevelInfos);
                }
            }
            return new List<ServerBoxCountedLevelEvent>();
        }

        public List<EventLayer> GetEventLayerDefinitions()
        {
            var re = m_requestEvents;
            if (re != null && re.EventLayerDefinitions != null)
            {
                lock (re.SyncCurrentEvents)
                {
                    return new List<EventLayer>(re.EventLayerDefinitions);
                }
            }
            return new List<EventLayer>();
        }

        #endregion work

        #region login

        /// <summary>
        /// Logs in and takes over rights, licences, features, export options and the FBF
        /// configuration. Returns the login data given to IrasProject.ApplyLoginData, or null.
        /// </summary>
        public async Task<Dictionary<string, string>> Login()
        {
            if (m_isEmpty)
            {
                return null;
            }

            SessionString = string.Empty;
            var form = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("user", m_settings.User ?? ""),
                new KeyValuePair<string, string>("password", m_settings.Password ?? ""),
                new KeyValuePair<string, string>("os", ((int)m_settings.Os).ToString()),
                new KeyValuePair<string, string>("uniqueID", m_settings.UniqueID ?? ""),
            };
            var result = await m_project.WebAccess.RunPostCommandAsync(m_settings.BuildApiUrl(SessionString) + "Login=1", form, TIMEOUT, this);

            bool valid;
            JSONLoginResponse login = Json.ConvertAndValidate<JSONLoginResponse>(result.Item1, out valid);
            if (!valid || login == null)
            {
                return null;
            }

            m_project.AttemptsLeft = login.AttemptsLeft;
            m_project.Banned = login.Banned;
            m_project.BanTime = login.BanTime;
            if (login.LoginIncorrect)
            {
                m_project.LoginIncorrect = true;
                return null;
            }
            m_project.LoginIncorrect = false;

            SessionString = "PHPSESSID=" + login.sid;
            ApiVersion = login.ApiVersion;
            _boIsWartungsBox = login.WartungsBox;
            FatIsReadable = login.FatRights != null && login.FatRights.isAllowed;
            FatIsWritable = FatIsReadable && login.FatRights.isWriteable;
            _Lizenzeinfo = login.ObjektLizenzen ?? new ObjektLizenzen();
            _EndState = login.EndState ?? new EndState();
            BoxFeatures = login.BoxFeatures ?? new BoxFeatures();
            ExportoptionsHistory = login.ExportoptionsHistory ?? new List<ExportOption>();
            ExportoptionsRevision = login.ExportoptionsRevision ?? new List<ExportOption>();

            if (login.FBFConfig != null && m_project.FbfModel != null)
            {
                m_project.FbfModel.Config = login.FBFConfig;
            }

            var logindata = login.LoginData ?? new Dictionary<string, string>();
            // A project of a WartungsBox keeps the name of its project on the box.
            if (m_project.ProjectType == IrasProject.ProjectType_e.WartungsBoxProj)
            {
                logindata.Remove("ProjectName");
            }
            m_project.ApplyLoginData(logindata);

            // The box forgets the activities with the old session.
            m_revisionActivitySent = false;
            m_elevatedFbfSent = false;

            IsConnected = true;
            m_project.UpdateMember();
            return logindata;
        }

        /// <summary>
        /// _forced keeps the api logged out until ResetForcedLogout; _removeToken lets the box
        /// forget the push token. The state changes at once, the request runs in the background.
        /// </summary>
        public void Logout(bool _forced, bool _removeToken)
        {
            if (m_isEmpty)
            {
                return;
            }

            if (_forced)
            {
                ForcedLogout = true;
            }

            if (_removeToken)
            {
                _isPushTokenSent = false;
            }

            if (IsConnected)
            {
                // The request takes the session cookie when it is made, before the session is
                // cleared below.
                var t = m_project.WebAccess.RunCommandAsync(m_settings.BuildApiUrl(SessionString) + "Logout=1&removeToken=" + (_removeToken ? "1" : "0"), TIMEOUT, this);
                SessionString = string.Empty;
                IsConnected = false;
                m_project.UpdateMember();
            }
        }

        public void ResetForcedLogout()
        {
            ForcedLogout = false;
        }

        /// <summary>
        /// Logs out and builds the event engine anew after the next login (new box configuration,
        /// new language).
        /// </summary>
        public void ForceReconnect()
        {
            m_restartEvents = true;
            lock (m_detailsCache)
            {
                m_detailsCache.Clear();
            }
            Logout(false, false);
        }

        /// <summary>
        /// Drops the event engine, the cached details and the overview; the next DoWork starts
        /// over.
        /// </summary>
        public void Reset()
        {
            m_restartEvents = true;
            lock (m_detailsCache)
            {
                m_detailsCache.Clear();
            }
            OverViewManager.Reset();
        }

        public async Task<bool> SendTokenAsync(string _apn_token)
        {
            var form = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("token", _apn_token ?? ""),
                new KeyValuePair<string, string>("os", ((int)m_settings.Os).ToString()),
            };
            var result = await m_project.WebAccess.RunPostCommandAsync(m_settings.BuildApiUrl(SessionString) + "PushToken=1", form, TIMEOUT, this);
            bool valid;
            JSONResult res = Json.ConvertAndValidate<JSONResult>(result.Item1, out valid);
            _isPushTokenSent = valid && res != null && res.result;
            return _isPushTokenSent;
        }

        /// <summary>
        /// Status text (with the project name in front when asked) and the matching colour.
        /// </summary>
        public string GetProjectNameAndConnectionStatusAndConnectionColor(out Color BackgroundColor, bool _withProjectName)
        {
            string status;
            if (m_isEmpty)
            {
                BackgroundColor = Color.Gray;
                status = Txt.Get(Text.StatusKeinProjekt);
            }
            else if (IsConnected)
            {
                BackgroundColor = Color.Green;
                status = Txt.Get(Text.StatusAktiv);
            }
            else
            {
                BackgroundColor = Color.Red;
                status = Txt.Get(Text.StatusGetrennt);
            }

            if (_withProjectName)
            {
                return m_project.ProjectName + " " + status;
            }
            return status;
        }

        #endregion login

        #region requests

        /// <summary>
        /// GET of one api call with the current session; "" when the box did not answer.
        /// </summary>
        async Task<string> RunCommand(string _call, int _timeout = TIMEOUT)
        {
            return await m_project.WebAccess.RunCommandAsync(m_settings.BuildApiUrl(SessionString) + _call, _timeout, this);
        }

        async Task<string> RunPostCommand(string _call, List<KeyValuePair<string, string>> _form, int _timeout = TIMEOUT)
        {
            return (await m_project.WebAccess.RunPostCommandAsync(m_settings.BuildApiUrl(SessionString) + _call, _form, _timeout, this)).Item1;
        }

        /// <summary>
        /// Reply {"result":b,…} of a call; an unusable reply gives result false.
        /// </summary>
        static JSONResult ToResult(string _reply)
        {
            bool valid;
            JSONResult res = Json.ConvertAndValidate<JSONResult>(_reply, out valid);
            if (!valid || res == null)
            {
                return new JSONResult();
            }
            return res;
        }

        static KeyValuePair<string, string> Field(string _key, string _value)
        {
            return new KeyValuePair<string, string>(_key, _value ?? "");
        }

        /// <summary>
        /// Export filter as Base64 of its UTF-8 JSON, escaped for the query string.
        /// </summary>
        static string FilterParam(ExportFilter _filter)
        {
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(_filter ?? new ExportFilter());
            return Uri.EscapeDataString(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(json)));
        }

        #endregion requests
    }
}
