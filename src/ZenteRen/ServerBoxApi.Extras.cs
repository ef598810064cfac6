/*
 * Extends ServerBoxApi with panel keys and the elevated FBF mode, detector pollution readouts,
 * generated documents and the child projects of a WartungsBox. Each feature sends a command
 * through RunCommand and parses the answer with Json.ConvertAndValidate, and most return early
 * when m_isEmpty is set. DoFbfWork and DoWartungsBoxWork are meant to run again and again; they
 * keep the last sent or seen value and act only on a change. initExtras must run before the
 * document list or the pollution text is used.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using ZenteRen.Api;
using ZenteRen.Db;
using ZenteRen.IrasBasicCommon.Utility;

namespace ZenteRen
{
    /// <summary>
    /// FAT/FBF keys and the FBF state, detector pollution, generated documents and the
    /// WartungsBox projects.
    /// </summary>
    public partial class ServerBoxApi
    {
        /// <summary>
        /// Elevated flag as last sent to the box. Because it starts false, nothing is sent until an
        /// FBF view first sets IsElevatedActivity.
        /// </summary>
        bool m_elevatedFbfSent;

        /// <summary>
        /// Without this, OberservableGenDocs stays null and StartDocumentUpdate fails at Clear. The
        /// empty ActiveWBProjID makes the first non-empty active id count as a change.
        /// </summary>
        void initExtras()
        {
            OberservableGenDocs = new ObservableCollection<JSONGenDocs>();
            m_pollutionStateText = string.Empty;
            ActiveWBProjID = string.Empty;
        }

        #region FAT, FBF

        /// <summary>
        /// Receives each parsed FBF state. While it is null, DoFbfWork does not poll, even in
        /// elevated mode.
        /// </summary>
        public IIrasApiFbfUpdateConsumer FbfUpdateConsumer { get; set; }

        /// <summary>
        /// Set while an FBF view is shown; DoWork then reports it and polls the FBF state.
        /// </summary>
        public bool IsElevatedActivity { get; set; }

        public void StartElevatedFBFActivity()
        {
            // On the empty api the flag stays false, so DoFbfWork never announces elevated mode or
            // polls.
            if (!m_isEmpty)
            {
                IsElevatedActivity = true;
            }
        }

        public void StopElevatedFBFActivity()
        {
            IsElevatedActivity = false;
        }

        public async Task SendFatKeyPress(FatKey key)
        {
            if (!m_isEmpty)
            {
                // The key goes as its enum's integer value. The answer is not read, so the caller
                // cannot tell whether the box took it.
                await RunCommand("FatKey=1&key=" + (int)key);
            }
        }

        public async Task SendFbfKeyPress(FBFCellID_e key)
        {
            if (!m_isEmpty)
            {
                await RunCommand("FbfKey=1&key=" + (int)key);
            }
        }

        async Task DoFbfWork()
        {
            // Sends only on a change. For example, after StartElevatedFBFActivity the first call
            // sends on=1 and later calls send nothing; after StopElevatedFBFActivity one call
            // sends on=0.
            if (IsElevatedActivity != m_elevatedFbfSent)
            {
                m_elevatedFbfSent = IsElevatedActivity;
                await RunCommand("FbfElevated=1&on=" + (IsElevatedActivity ? "1" : "0"));
            }

            // Polls on every call while elevated. An invalid or null answer is dropped, so the
            // consumer keeps its last state.
            if (IsElevatedActivity && FbfUpdateConsumer != null)
            {
                string result = await RunCommand("FbfState=1");
                bool valid;
                FbfLedStateChangeEventArgs state = Json.ConvertAndValidate<FbfLedStateChangeEventArgs>(result, out valid);
                if (valid && state != null)
                {
                    FbfUpdateConsumer.FbfUpdate(state);
                }
            }
        }

        #endregion FAT, FBF

        #region detector pollution

        string m_pollutionStateText;
        /// <summary>
        /// State of the last pollution readout, bound by name.
        /// </summary>
        public string DetectorPollutionSateText
        {
            get { return m_pollutionStateText; }
            // Notifies only on a real change, using the property's own name, which the bindings
            // have to match.
            private set
            {
                if (m_pollutionStateText != value)
                {
                    m_pollutionStateText = value;
                    OnPropertyChanged("DetectorPollutionSateText");
                }
            }
        }

        /// <summary>
        /// Starts a new readout in the box and follows its state until it is done.
        /// </summary>
        public async void DetectorPollutionRefresh()
        {
            // Being async void, this gives control back to the caller at the first await. Progress
            // can then be followed only through DetectorPollutionSateText. On the empty api the
            // text is left as it is.
            if (m_isEmpty)
            {
                return;
            }
            // Set before the command, so the in-progress text shows while the box is asked.
            DetectorPollutionSateText = Txt.Get(Text.PollutionStateInProgress);
            if (!ToResult(await RunCommand("PollutionRefresh=1")).result)
            {
                DetectorPollutionSateText = Txt.Get(Text.PollutionStateError);
                return;
            }
            // Runs at most 60 polls one second apart, which is about a minute. Each
            // GetDetectorPollutionData call updates the text itself. After 60 polls that are all
            // still at state 1, the loop ends with the in-progress text shown.
            for (int i = 0; i < 60; i++)
            {
                await Task.Delay(1000);
                var data = await GetDetectorPollutionData();
                if (data == null || data.state != 1)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// The last readout (state 0 none, 1 reading, 2 done); null when the box did not answer.
        /// </summary>
        public async Task<JSONDetectorPollutionData> GetDetectorPollutionData()
        {
            string result = await RunCommand("PollutionData=1");
            bool valid;
            JSONDetectorPollutionData data = Json.ConvertAndValidate<JSONDetectorPollutionData>(result, out valid);
            if (!valid || data == null)
            {
                // An invalid or missing answer shows the error text. It also ends
                // DetectorPollutionRefresh's polling loop.
                DetectorPollutionSateText = Txt.Get(Text.PollutionStateError);
                return null;
            }
            switch (data.state)
            {
                case 1: DetectorPollutionSateText = Txt.Get(Text.PollutionStateInProgress); break;
                case 2: DetectorPollutionSateText = Txt.Get(Text.PollutionStateFinished); break;
                default: DetectorPollutionSateText = string.Empty; break;
            }
            return data;
        }

        public string GetDetectorPollutionExportRequest()
        {
            return m_settings.BuildApiUrl(SessionString) + "Export=1&what=pollution&type=CSV";
        }

        #endregion detector pollution

        #region generated documents

        /// <summary>
        /// Filled in place by StartDocumentUpdate, so bound views keep the same collection object.
        /// </summary>
        public ObservableCollection<JSONGenDocs> OberservableGenDocs { get; private set; }

        /// <summary>
        /// Reads the list of generated documents, newest first.
        /// </summary>
        public async Task StartDocumentUpdate()
        {
            if (m_isEmpty)
            {
                return;
            }
            string result = await RunCommand("GenDocs=1");
            bool valid;
            List<JSONGenDocs> docs = Json.ConvertAndValidate<List<JSONGenDocs>>(result, out valid);
            // An empty list comes as "[]", which counts as not valid.
            if (result.Trim() == "[]")
            {
                docs = new List<JSONGenDocs>();
            }
            else if (!valid || docs == null)
            {
                return;
            }
            // Reached only with a real answer, so a failed request keeps the previous list.
            // Ordering by id descending turns ids 3, 7, 5 into 7, 5, 3.
            OberservableGenDocs.Clear();
            foreach (var d in docs.OrderByDescending(x => x.id))
            {
                OberservableGenDocs.Add(d);
            }
        }

        #endregion generated documents

        #region WartungsBox

        /// <summary>
        /// WBProject of the project the WartungsBox has active.
        /// </summary>
        public string ActiveWBProjID { get; private set; }

        public XamarinTest.IActiveWBProjChanged WBProjChangedListener { get; set; }

        /// <summary>
        /// Activates a project on the WartungsBox; -1 means this project itself (the call of its
        /// settings page).
        /// </summary>
        public async void WartungsboxProjActivate(int _id)
        {
            if (m_isEmpty)
            {
                return;
            }
            // int.TryParse writes 0 to _id when it fails, so the next line puts back -1. A stored
            // WBProject of "12" sends id=12. Any _id other than -1 skips the parse.
            if (_id == -1 && !int.TryParse(m_settings.WBProject, out _id))
            {
                _id = -1;
            }
            if (!IsConnected)
            {
                await Login();
            }
            await RunCommand("WBProjActivate=1&id=" + _id);
        }

        /// <summary>
        /// For a WartungsBox project: box identifier, name and connection, one child project per
        /// project on the box, and the active one.
        /// </summary>
        async Task DoWartungsBoxWork()
        {
            if (m_project.ProjectType != IrasProject.ProjectType_e.WartungsBox)
            {
                return;
            }

            string result = await RunCommand("WBData=1");
            bool valid;
            WBData wb = Json.ConvertAndValidate<WBData>(result, out valid);
            // An invalid answer, or one without box data, leaves the project and its children
            // unchanged.
            if (!valid || wb == null || wb.box == null)
            {
                return;
            }

            m_project.SetIdentifier(wb.box.mac);
            m_project.UpdateWBName(wb.box.wbname);
            m_project.WbHasConnection = wb.box.connectstate != 0;

            string uid = m_project.UserSettings.UniqueID;
            List<IrasProject> children;
            lock (Iras.Instance.ProjectLock)
            {
                children = Iras.Instance.GetProjects().Where(x => x.ProjectType == IrasProject.ProjectType_e.WartungsBoxProj && x.UserSettings.PartentUniqueID == uid).ToList();
            }

            // A new configuration of the box makes the children load everything again.
            WBConfigurationID confid = Database.GetWBConfigurationID(uid);
            // The first record for this box (confid null) is only stored. The children reconnect
            // only when the stored config id or mac differs from the box's.
            if (confid == null || confid.ID != wb.box.config || confid.BoxMac != wb.box.mac)
            {
                Database.SetWBConfigurationID(wb.box.mac, wb.box.config, uid);
                if (confid != null)
                {
                    foreach (var c in children)
                    {
                        c.Api.ForceReconnect();
                    }
                }
            }

            // A missing project list counts as empty, which removes every child below.
            var projects = wb.projects ?? new List<Api.Project>();
            foreach (var p in projects)
            {
                // Matched by the project id as a string in WBProject. A new child takes the box
                // project's server, login and https settings. OrderVal2 is the list position plus
                // one, so the third project gets 3.
                if (!children.Any(x => x.UserSettings.WBProject == p.ID.ToString()))
                {
                    var us = m_project.UserSettings;
                    var settings = new IrasProjectUserSettingsWB()
                    {
                        ServerUrl = us.ServerUrl,
                        UserName = us.UserName,
                        Password = us.Password,
                        IsHttpsEnabled = us.IsHttpsEnabled,
                        IsUnknownHttpsEnabled = us.IsUnknownHttpsEnabled,
                        Os = us.Os,
                        ProjectType = (int)IrasProject.ProjectType_e.WartungsBoxProj,
                        PartentUniqueID = uid,
                        UniqueID = Guid.NewGuid().ToString(),
                        WBProject = p.ID.ToString(),
                        WBProjID = p.ID,
                        ProjectName = p.name,
                        // Sorted right under the box in the drawer.
                        OrderVal1 = us.OrderVal1,
                        OrderVal2 = projects.IndexOf(p) + 1,
                    };
                    var child = new IrasProject(settings);
                    Iras.Instance.AddProject(child);
                    children.Add(child);
                }
            }
            foreach (var c in children.Where(x => !projects.Any(p => p.ID.ToString() == x.UserSettings.WBProject)).ToList())
            {
                children.Remove(c);
                await Iras.Instance.RemoveProject(c);
            }

            string active = wb.box.actprojid ?? string.Empty;
            foreach (var c in children)
            {
                c.IsActiveWbProj = c.UserSettings.WBProject == active;
            }
            if (ActiveWBProjID != active)
            {
                // Updated even when no child matches; in that case no listener call follows.
                ActiveWBProjID = active;
                var activechild = children.FirstOrDefault(x => x.IsActiveWbProj);
                var listener = WBProjChangedListener;
                if (activechild != null && listener != null)
                {
                    // The listener is copied to a local first, and the call is posted to the main
                    // thread.
                    Device.BeginInvokeOnMainThread(() => listener.ActiveWBProjChanged(activechild));
                }
            }
        }

        #endregion WartungsBox
    }
}
