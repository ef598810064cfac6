using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using XamarinTest;
using ZenteRen.Api;
using ZenteRen.Db;
using ZenteRen.IrasBasicCommon.Utility;

namespace ZenteRen
{
    /// <summary>
    /// Model behind the main screen of one project: the tabs (overview, the box's layers with
    /// their events, history, revision, pollution, FAT, FBF), the selected event with its route
    /// card preview, the status bar values and the idle countdown. It is the only caller of the
    /// IAlarmModelView callbacks; they always run on the main thread. Api callbacks arrive on the
    /// poll thread and are handed to the main thread.
    /// </summary>
    internal class AlarmModel : IIrasApiAllEventsConsumer, INotifyPropertyChanged
    {
        IrasProject m_project;
        /// <summary>
        /// The list object of the last selection; a detail load that finishes after another
        /// selection is dropped.
        /// </summary>
        EventInfo m_selectedBase;
        /// <summary>
        /// Seconds left until the screen returns to its default tab; 0 = idle.
        /// </summary>
        int m_countdown;
        bool m_dbLoadStarted;
        bool m_overviewBusy;
        CancellationTokenSource m_historyToken;
        CancellationTokenSource m_pollutionToken;
        string m_pollutionReadoutId;

        string m_statusText = "";
        Color m_statusBackgroundColor = Color.Gray;
        ImageSource m_statusLockImg;
        ImageSource m_statusFoxImg;
        bool m_showFoxImg;

        public event PropertyChangedEventHandler PropertyChanged;

        internal AlarmModel(IrasProject _project)
        {
            m_project = _project;
            History = new History(Api);
            DetectorPollution = new LargeListLoader("DetectorPollution");
            Tabs = new Dictionary<int, LayerObject>();
            UpdateTabs();
            CurrentTab = Constants.LAYER_OVERVIEW;

            Api.AddCompleteEventConsumer(this);
            Api.PropertyChanged += Api_PropertyChanged;
            OverViewManager.OverViewChanged += OverViewManager_OverViewChanged;
            UpdateStatus();

            if (!m_project.IsEmpty)
            {
                Tick();
            }
        }

        #region properties

        internal ServerBoxApi Api { get { return m_project.Api; } }

        internal IAlarmModelView AlarmModelView { get; set; }

        internal ICachedMediaFileProgessListener CachedMediaFileProgessListener { get; set; }

        /// <summary>
        /// The Api's overview, loaded by this model while the project is shown.
        /// </summary>
        internal OverViewManager OverViewManager { get { return Api.OverViewManager; } }

        internal History History { get; private set; }

        internal LargeListLoader DetectorPollution { get; private set; }

        /// <summary>
        /// Tab id → tab: 2000 first, then the box's layers ascending, then 2001, 2002, 2004, FAT
        /// and FBF. A new dictionary replaces the old one on every change.
        /// </summary>
        internal Dictionary<int, LayerObject> Tabs { get; private set; }

        /// <summary>
        /// Always a key of Tabs.
        /// </summary>
        internal int CurrentTab { get; private set; }

        internal IEnumerable<EventLayer> Layers { get { return Api.GetEventLayerDefinitions(); } }

        /// <summary>
        /// The events of the current tab, newest first.
        /// </summary>
        internal ObservableCollection<EventItem> EventList { get { return Tabs[CurrentTab].UnGroupedEvents.ShownItems; } }

        /// <summary>
        /// Details of the selected event or overview element; null = none.
        /// </summary>
        internal EventInfoDetail SelectedEvent { get; private set; }

        internal object CurrentMapPreviewImageLock { get; } = new object();

        /// <summary>
        /// Route card picture of the selected event; null when it has none.
        /// </summary>
        internal byte[] CurrentMapPreviewImage { get; private set; }

        internal bool IsCameraButtonVisible { get { return SelectedEvent != null && !string.IsNullOrEmpty(SelectedEvent.CamLink); } }

        /// <summary>
        /// The camera link points straight at a picture, which is then polled into the image
        /// view.
        /// </summary>
        internal bool IsCamLinkDirectPicture { get { return IsCameraButtonVisible && Regex.IsMatch(SelectedEvent.CamLink, @"\.(jpg|jpeg|png|bmp)($|\?)", RegexOptions.IgnoreCase); } }

        /// <summary>
        /// Panel operation needs the "Bed" licence (no entry: not restricted; an entry: its "w"
        /// must be "1") and is refused while the box is secured.
        /// </summary>
        internal bool BedienungMoeglich { get { return (!Api._Lizenzeinfo.ContainsKey("Bed") || Api._Lizenzeinfo["Bed"]["w"] == "1") && !Api.SecureState; } }

        /// <summary>
        /// The user worked on the screen within the idle time, so a new event does not move the
        /// display to another project.
        /// </summary>
        internal bool PorjectJumpLocked { get { return m_countdown > 0; } }

        /// <summary>
        /// The revision tab is shown.
        /// </summary>
        internal bool ProjectIsInRevision { get { return CurrentTab == Constants.LAYER_REVISION; } }

        internal RevisionRequestType_e Requesttype { get { return Api.Requesttype; } }

        public string StatusText { get { return m_statusText; } }
        public Color StatusBackgroundColor { get { return m_statusBackgroundColor; } }
        public ImageSource StatusLockImg { get { return m_statusLockImg; } }
        public ImageSource StatusFoxImg { get { return m_statusFoxImg; } }
        public bool ShowFoxImg { get { return m_showFoxImg; } }
        /// <summary>
        /// The box reports battery and mobile network only as numbers the app has no pictures
        /// for, so these stay hidden.
        /// </summary>
        public ImageSource StatusAkkuImg { get { return null; } }
        public ImageSource StatusLTEImg { get { return null; } }
        public bool ShowAkkuImg { get { return false; } }
        public bool ShowLTEImg { get { return false; } }

        #endregion properties

        #region tabs and selection

        /// <summary>
        /// Shows the tab; a panel layer selects its newest event. A tab the user chose restarts
        /// the idle countdown.
        /// </summary>
        internal void ActivateTab(int _tabId, bool _byUser)
        {
            if (_byUser)
            {
                RestartCountdown();
            }
            if (!Tabs.ContainsKey(_tabId))
            {
                return;
            }
            if (CurrentTab != _tabId)
            {
                CurrentTab = _tabId;
                if (CurrentTab < Constants.LAYER_OVERVIEW)
                {
                    SelectFirstEvent();
                }
            }
            OnUiChanged();
        }

        /// <summary>
        /// Selects at once with what the list knows, then loads the details and the route card
        /// picture and shows them.
        /// </summary>
        internal async void SelectEvent(EventInfo _ev)
        {
            m_selectedBase = _ev;
            SelectedEvent = _ev as EventInfoDetail ?? new EventInfoDetail(_ev);
            lock (CurrentMapPreviewImageLock)
            {
                CurrentMapPreviewImage = null;
            }
            OnUiChanged();

            try
            {
                EventInfoDetail details = await Api.GetEventInfoDetailAsync(_ev);
                if (details.EventId == 0 && !details.DBCachedDetails)
                {
                    await GetOverViewDetailsTask(details);
                }
                string url = await Api.GetPicUrlForEventAsync(details);
                FileDBEntry pic = null;
                if (url != "N/A")
                {
                    pic = await Database.GetFileAsync(m_project, details.MediaKey, true, url);
                }

                if (m_selectedBase != _ev)
                {
                    return;
                }
                SelectedEvent = details;
                lock (CurrentMapPreviewImageLock)
                {
                    CurrentMapPreviewImage = pic?.Data;
                }
            }
            catch (Exception ex)
            {
                Systemtools.ConsoleWriteLine("SelectEvent " + ex);
            }
            OnUiChanged();
        }

        void SelectFirstEvent()
        {
            EventItem first = EventList.FirstOrDefault();
            if (first != null)
            {
                SelectEvent(first.BaseObject);
            }
            else
            {
                m_selectedBase = null;
                SelectedEvent = null;
                lock (CurrentMapPreviewImageLock)
                {
                    CurrentMapPreviewImage = null;
                }
            }
        }

        /// <summary>
        /// Builds the tabs anew from the api's layers and events; a tab that stays keeps its
        /// object. Runs on the main thread, the lists are bound.
        /// </summary>
        void UpdateTabs()
        {
            Dictionary<int, List<EventInfo>> events = Api.GetCurrentEvents();
            Dictionary<int, LayerObject> tabs = new Dictionary<int, LayerObject>();

            // The overview tab holds the overview's elements, so it becomes selectable once they
            // are loaded.
            tabs[Constants.LAYER_OVERVIEW] = GetTab(Constants.LAYER_OVERVIEW, Txt.Get(Text.Uebersicht));
            tabs[Constants.LAYER_OVERVIEW].Objects.Clear();
            tabs[Constants.LAYER_OVERVIEW].Objects.AddRange(OverViewManager.EventInfoList);
            foreach (EventLayer layer in Api.GetEventLayerDefinitions().OrderBy(x => x.LayerId))
            {
                LayerObject lo = GetTab(layer.LayerId, layer.Name);
                lo.Update(events.ContainsKey(layer.LayerId) ? events[layer.LayerId] : new List<EventInfo>());
                tabs[layer.LayerId] = lo;
            }
            tabs[Constants.LAYER_HISTORY] = GetTab(Constants.LAYER_HISTORY, Txt.Get(Text.Historie));
            tabs[Constants.LAYER_REVISION] = GetTab(Constants.LAYER_REVISION, Txt.Get(Text.Revision));
            tabs[Constants.LAYER_DETECTOR_POLLUTION] = GetTab(Constants.LAYER_DETECTOR_POLLUTION, Txt.Get(Text.Verschmutzung));
            tabs[Constants.LAYER_FAT] = GetTab(Constants.LAYER_FAT, Txt.Get(Text.Fat));
            tabs[Constants.LAYER_FBF] = GetTab(Constants.LAYER_FBF, Txt.Get(Text.Fbf));
            Tabs = tabs;

            if (!Tabs.ContainsKey(CurrentTab))
            {
                CurrentTab = Constants.LAYER_OVERVIEW;
            }

            // A selected event that went away gives way to the newest one of the current tab (to
            // none outside the layers); a layer tab without selection takes its newest event.
            if (SelectedEvent != null ? SelectedEvent.EventId != 0 && !Tabs.Values.Any(t => t.Objects.Any(x => x.EventId == SelectedEvent.EventId)) : CurrentTab < Constants.LAYER_OVERVIEW)
            {
                SelectFirstEvent();
            }
        }

        LayerObject GetTab(int _id, string _name)
        {
            LayerObject lo;
            if (!Tabs.TryGetValue(_id, out lo))
            {
                lo = new LayerObject(_name);
            }
            lo.Name = _name;
            return lo;
        }

        /// <summary>
        /// FAT when the app setting asks for it and the box allows it, else the lowest layer with
        /// events, else the overview.
        /// </summary>
        int DefaultTab()
        {
            if (Iras.Instance.ShowFAT && Api.FatIsReadable)
            {
                return Constants.LAYER_FAT;
            }
            foreach (var tab in Tabs)
            {
                if (tab.Key < Constants.LAYER_OVERVIEW && tab.Value.Objects.Count > 0)
                {
                    return tab.Key;
                }
            }
            return Constants.LAYER_OVERVIEW;
        }

        /// <summary>
        /// The idle screen: the default tab with its newest event. History, revision and
        /// pollution work is not taken away.
        /// </summary>
        void JumpToDefault()
        {
            if (CurrentTab > Constants.LAYER_OVERVIEW && CurrentTab != Constants.LAYER_FAT)
            {
                return;
            }
            CurrentTab = DefaultTab();
            if (CurrentTab < Constants.LAYER_OVERVIEW && (SelectedEvent == null || EventList.Count == 0 || SelectedEvent.EventId != EventList[0].BaseObject.EventId))
            {
                SelectFirstEvent();
            }
        }

        /// <summary>
        /// Restarts the idle countdown (Iras.IdleTimer seconds).
        /// </summary>
        internal void RestartCountdown()
        {
            m_countdown = Iras.Instance.IdleTimer;
        }

        internal void UpdateLanguage()
        {
            RunOnMainThread(() =>
            {
                UpdateTabs();
                UpdateStatus();
                AlarmModelView?.UiChanged();
            });
        }

        #endregion tabs and selection

        #region documents

        /// <summary>
        /// Opens the document related to the route card, else the route card as PDF.
        /// </summary>
        internal async Task OpenDocument(EventInfoDetail _ev)
        {
            if (_ev == null)
            {
                return;
            }
            AddDocument rel = _ev.RelDocument;
            if (rel != null)
            {
                await Systemtools.OpenFileAsync(Api.GetFileUrlForID(_ev.MediaKey, rel.DocID.ToString()), _ev.MediaKey, rel.DocName.ToString(), rel.MimeType.ToString(), m_project);
            }
            else
            {
                string url = await Api.GetPdfUrlForEvent(_ev);
                if (url != "N/A")
                {
                    await Systemtools.OpenFileAsync(url, _ev.MediaKey, _ev.MediaKey + ".pdf", "application/pdf", m_project);
                }
            }
        }

        /// <summary>
        /// Fills camera link and documents of an overview element from the box and keeps them in
        /// the overview cache.
        /// </summary>
        internal async Task GetOverViewDetailsTask(EventInfoDetail _detail)
        {
            JSONElementInfo info = await Api.GetElementInfoAsync(_detail);
            if (info == null)
            {
                return;
            }
            _detail.CamLink = info.CamLink;
            _detail.AdditionalDocumentsStr = info.AddDocuments;
            _detail.RelDocumentsStr = info.RelDocuments;
            _detail.DBCachedDetails = true;
            if (Api.ServerBoxIdentifier != string.Empty)
            {
                await Database.InsertOverviewItem(Api.ServerBoxIdentifier, _detail);
            }
        }

        /// <summary>
        /// With the project setting "cache all media", loads the route card of every overview
        /// element into the file cache.
        /// </summary>
        internal async Task CacheMediaFiles()
        {
            if (!m_project.UserSettings.CacheAllMedia)
            {
                return;
            }
            foreach (EventInfo ev in OverViewManager.EventInfoList.Where(x => x.RouteCardPresent && !string.IsNullOrEmpty(x.MediaKey)).ToList())
            {
                string url = await Api.GetPicUrlForEventAsync(ev);
                if (url != "N/A")
                {
                    await Database.GetFileAsync(m_project, ev.MediaKey, true, url);
                    RunOnMainThread(() => CachedMediaFileProgessListener?.CachedMediaItemsProgessChanged());
                }
            }
        }

        #endregion documents

        #region history, pollution, revision

        internal void PollHistory(bool _on)
        {
            if (_on && m_historyToken == null)
            {
                m_historyToken = new CancellationTokenSource();
                History.GetAllHistoryEvents(m_historyToken.Token);
            }
            else if (!_on && m_historyToken != null)
            {
                m_historyToken.Cancel();
                m_historyToken = null;
            }
        }

        internal void PollDetectorPollution(bool _on)
        {
            if (_on && m_pollutionToken == null)
            {
                m_pollutionToken = new CancellationTokenSource();
                PollDetectorPollutionLoop(m_pollutionToken.Token);
            }
            else if (!_on && m_pollutionToken != null)
            {
                m_pollutionToken.Cancel();
                m_pollutionToken = null;
            }
        }

        async void PollDetectorPollutionLoop(CancellationToken _token)
        {
            while (!_token.IsCancellationRequested)
            {
                JSONDetectorPollutionData data = await Api.GetDetectorPollutionData();
                if (data != null && !_token.IsCancellationRequested)
                {
                    RunOnMainThread(() => SetDetectorPollution(data));
                }
                await Task.Delay(2000);
            }
        }

        /// <summary>
        /// A new readout or a changed item count replaces the list, newest id first.
        /// </summary>
        void SetDetectorPollution(JSONDetectorPollutionData _data)
        {
            if (_data.id == m_pollutionReadoutId && _data.items.Count == DetectorPollution.Items.Count)
            {
                return;
            }
            m_pollutionReadoutId = _data.id;
            DetectorPollution.BeginUpdate();
            DetectorPollution.Items.Clear();
            foreach (DetectorPollutionEntry entry in _data.items.OrderByDescending(x => x.id))
            {
                DetectorPollution.Items.Add(new DetectorPollutionElement(entry));
            }
            DetectorPollution.EndUpdate();
        }

        internal void revisionStart()
        {
            Api.StartRevision();
        }

        internal void revisionPause()
        {
            Api.PauseRevision();
        }

        internal void revisionContinue()
        {
            Api.ContinueRevision();
        }

        internal void revisionStop()
        {
            Api.StopRevision();
        }

        #endregion history, pollution, revision

        #region api callbacks

        public void NewEventsReceived(EventUpdateEventArgs e)
        {
            RunOnMainThread(() =>
            {
                UpdateTabs();
                if (!PorjectJumpLocked)
                {
                    JumpToDefault();
                }
                UpdateStatus();
                AlarmModelView?.UiChanged();
            });
        }

        /// <summary>
        /// Also after a reconnect: the drawer's lamps follow the new event engine.
        /// </summary>
        public void ConfigurationChanged()
        {
            RunOnMainThread(() =>
            {
                m_project.UpdateMember();
                UpdateTabs();
                AlarmModelView?.ConfigurationChanged();
                AlarmModelView?.UiChanged();
            });
        }

        public void ErrorOccured(ServerBoxErrorArgs error)
        {
            RunOnMainThread(UpdateStatus);
        }

        public void OverViewChanged()
        {
        }

        public void RevisionStateChanged()
        {
            RunOnMainThread(() =>
            {
                UpdateStatus();
                AlarmModelView?.RevisionStateChanged();
            });
        }

        public void RevisionDateChanged()
        {
            OnUiChanged();
        }

        public void RevisionOverviewChanged()
        {
            OnUiChanged();
        }

        public void ConnectionStateChanged()
        {
            RunOnMainThread(() =>
            {
                UpdateTabs();
                UpdateStatus();
                AlarmModelView?.UiChanged();
            });
        }

        /// <summary>
        /// The box's texts changed: the selected event is loaded again.
        /// </summary>
        public void TextUpdateReceived()
        {
            RunOnMainThread(() =>
            {
                if (m_selectedBase != null)
                {
                    SelectEvent(m_selectedBase);
                }
                AlarmModelView?.TextUpdate();
            });
        }

        private void Api_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RunOnMainThread(UpdateStatus);
        }

        private void OverViewManager_OverViewChanged(object sender, EventArgs e)
        {
            RunOnMainThread(() =>
            {
                UpdateTabs();
                AlarmModelView?.UiChanged();
            });
        }

        #endregion api callbacks

        #region status bar

        /// <summary>
        /// Status text and colour like the drawer's lamps (red alarm, yellow other events, green
        /// connected, grey without connection), the lock while the box is secured and the FoxTag
        /// scan state.
        /// </summary>
        void UpdateStatus()
        {
            string text;
            Color color;
            if (m_project.IsEmpty)
            {
                text = Txt.Get(Text.StatusKeinProjekt);
                color = Color.Gray;
            }
            else if (!Api.IsConnected)
            {
                text = m_project.ToString() + ": " + Txt.Get(Text.StatusGetrennt);
                color = Color.Gray;
            }
            else
            {
                text = m_project.ToString() + ": " + (Api.GetRevisionState() == RevisionState.Running ? Txt.Get(Text.StatusWartungAktiv) : Txt.Get(Text.StatusAktiv));
                color = m_project.IsAlarm ? Color.Red : m_project.IsOtherEvent ? Color.Yellow : Color.Green;
            }
            SetStatus(ref m_statusText, text, "StatusText");
            SetStatus(ref m_statusBackgroundColor, color, "StatusBackgroundColor");

            ImageSource lockimg = Api.SecureState ? App.GetResourceIMG("lock.png") : null;
            if ((m_statusLockImg == null) != (lockimg == null))
            {
                m_statusLockImg = lockimg;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StatusLockImg"));
            }

            SetStatus(ref m_showFoxImg, Api.BoxFeatures.FoxTag, "ShowFoxImg");
            string foxpic;
            switch (Api.FoxState.State)
            {
                case 0: foxpic = "foxtag_check.png"; break;
                case 3: foxpic = "foxtag_error.png"; break;
                default: foxpic = "foxtag.png"; break;
            }
            if (foxpic != m_foxpic)
            {
                m_foxpic = foxpic;
                m_statusFoxImg = App.GetResourceIMG(foxpic);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StatusFoxImg"));
            }
        }
        string m_foxpic;

        void SetStatus<T>(ref T _field, T _value, string _name)
        {
            if (!EqualityComparer<T>.Default.Equals(_field, _value))
            {
                _field = _value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(_name));
            }
        }

        #endregion status bar

        #region work

        /// <summary>
        /// Once a second while the project is shown: idle countdown, status, and the overview
        /// (cache first, then the box).
        /// </summary>
        async void Tick()
        {
            while (true)
            {
                await Task.Delay(1000);
                if (Iras.Instance.ModelProject != m_project)
                {
                    continue;
                }
                bool idle = m_countdown > 0 && --m_countdown == 0;
                RunOnMainThread(() =>
                {
                    if (idle)
                    {
                        JumpToDefault();
                        AlarmModelView?.UiChanged();
                    }
                    UpdateStatus();
                    if (!m_dbLoadStarted)
                    {
                        m_dbLoadStarted = true;
                        OverViewManager.DBLoad();
                    }
                    DoOverViewWork();
                });
            }
        }

        async void DoOverViewWork()
        {
            if (m_overviewBusy)
            {
                return;
            }
            m_overviewBusy = true;
            try
            {
                await OverViewManager.DoWork();
            }
            catch (Exception ex)
            {
                Systemtools.ConsoleWriteLine("Overview " + ex);
            }
            finally
            {
                m_overviewBusy = false;
            }
        }

        void OnUiChanged()
        {
            RunOnMainThread(() => AlarmModelView?.UiChanged());
        }

        /// <summary>
        /// Without a Forms app (the service started after boot) there is no main thread to hand
        /// off to, so the model is updated on the poll's thread.
        /// </summary>
        static void RunOnMainThread(Action _action)
        {
            if (Application.Current == null)
            {
                _action();
                return;
            }
            Device.BeginInvokeOnMainThread(_action);
        }

        #endregion work
    }
}
