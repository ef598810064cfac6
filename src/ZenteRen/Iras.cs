/*
 * Keeps the app-wide project list in a lazily created singleton that loads project settings from
 * the database, polls each project on a schedule, reacts to new alarm events and tells one
 * listener about list and selection changes. One lock object, _syncRoot, guards the project list
 * and is also handed out as ProjectLock; list edits happen under it, while listener calls, saves
 * and awaits mostly happen after it is released. Each DoWork call picks the due projects by type,
 * selection and elapsed seconds and starts fire-and-forget updates. NewEventsReceived decides
 * whether to notify, speak a fire alert and jump to the alarming project, and a push-triggered 30
 * second wait holds off that jump. The singleton also installs a process-wide certificate check
 * that accepts some HTTPS errors per project.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Xamarin.Forms;
using XamarinTest;

using ZenteRen.BackgroundService;
using ZenteRen.Db;
using ZenteRen.IrasBasicCommon.Utility;

namespace ZenteRen
{
    /// <summary>
    /// Pairs a URL with an identifier; the constructor sets both and they stay public fields.
    /// </summary>
    class Downloadentry
    {
        public String Url;
        public String Identifier;
        public Downloadentry(String _url, String _identifier)
        {
            Url = _url;
            Identifier = _identifier;
        }
    }
    public class IrasApiLevelVersioning
    {
        public const int FILTER_APIVERSION = 5;
    }
    public class IrasConstants
    {
        public static int PdfDownloadTimeout = 300000;
    }

    /// <summary>
    /// Singleton that owns the project list, the polling schedule, the push-wait state and the
    /// listener notifications.
    /// </summary>
    sealed class Iras : IIrasApiNewEventsReceivedConsumer
    {        
        /// <summary>
        /// Volatile so that the unlocked null check in Instance sees a fully published object.
        /// </summary>
        private static volatile Iras _instance;
        /// <summary>
        /// Guards creation of the singleton and, through ProjectLock, the changes to _projects in
        /// this class; Monitor locks are reentrant, so code that already holds it may still call
        /// GetProjects.
        /// </summary>
        private static object _syncRoot = new Object();

        /// <summary>
        /// Seconds between updates of the selected project; DoWork compares it with the
        /// TotalSeconds since the last update.
        /// </summary>
        private int _foregroundUpdateInterval;
        /// <summary>
        /// Seconds between updates of projects polled in the background, before the 0 to 4 second
        /// random jitter that DoWork adds.
        /// </summary>
        private int _backgroundUpdateInterval;
        private bool m_keepDisplayOn;
        
        private Random _random;

        /// <summary>
        /// True while a push-triggered wait runs; during that time NewEventsReceived does not
        /// switch projects and a new listener is not told the selection.
        /// </summary>
        private bool _boWasPushReceived;
        /// <summary>
        /// Replaced at the start of each push wait; setting ActiveProject cancels it, which ends
        /// the wait loop within about one second.
        /// </summary>
        public CancellationTokenSource _cancelTasksPushNotificationWait = new CancellationTokenSource();

        /// <summary>
        /// Seconds counted by the push-wait loop; resetting it to 0 restarts the 30 second window.
        /// </summary>
        int m_elapsedPushTimepout;

        /// <summary>
        /// Null until GetProjects loads it; it is changed under _syncRoot.
        /// </summary>
        ObservableCollection<IrasProject> _projects;
        IIrasProjectChangeListener _listener;
        /// <summary>
        /// Null means no selection; the ActiveProject getter substitutes IrasProject.Empty for it.
        /// </summary>
        IrasProject _activeProject;
        String _pushToken;

        /// <summary>
        /// Set through ModelProject; DoWork and NewEventsReceived compare projects with it by
        /// reference.
        /// </summary>
        internal IrasProject m_modelProject;

        /// <summary>
        /// Double-checked lazy creation: the outer check avoids locking once the object exists, and
        /// the inner one stops two threads that both saw null from building two instances.
        /// </summary>
        internal static Iras Instance
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new Iras();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Runs once per process, so the certificate callback is added to the static
        /// ServicePointManager only once.
        /// </summary>
        private Iras()
        {
            Init();
            ServicePointManager.ServerCertificateValidationCallback += ValidationCheck;
        }

        /// <summary>
        /// Process-wide HTTPS certificate decision that also records the outcome in the matching
        /// project's Api.IsTrustFailure.
        /// </summary>
        private bool ValidationCheck(Object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            IrasProject proj = null;
            if (sender is HttpWebRequest)
            {
                List<IrasProject> l = null;
                lock (_syncRoot)
                {
                    // Copies under the lock so the search below works on a stable snapshot; a list
                    // that is not yet loaded gives an empty copy and no match.
                    l = new List<IrasProject>(_projects ?? new ObservableCollection<IrasProject>());
                }
                HttpWebRequest request = sender as HttpWebRequest;
                // ServerUrl may carry a port ("host:port").
                proj = l.Where(p => p.UserSettings.ServerUrl == request.Address.Host || p.UserSettings.ServerUrl == request.Address.Host + ":" + request.Address.Port).FirstOrDefault();
            }
            // Only a request whose host, or host:port, equals a project's ServerUrl can get the
            // relaxed check; other senders reach only the plain error test below.
            if (proj != null)
            {
                // A self-signed certificate usually gives both errors at once.
                if (sslPolicyErrors != System.Net.Security.SslPolicyErrors.None && (sslPolicyErrors & ~(System.Net.Security.SslPolicyErrors.RemoteCertificateNameMismatch | System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors)) == 0)
                {
                    // Reached only when the errors are a name mismatch, chain errors or both; for
                    // example RemoteCertificateNotAvailable fails the mask test above and ends in
                    // the rejecting branch. Acceptance here depends on the project's
                    // IsUnknownHttpsEnabled setting.
                    if (proj.UserSettings.IsUnknownHttpsEnabled)
                    {
                        proj.Api.IsTrustFailure = false;
                        return true;
                    }
                }
            }
            // A certificate without errors is accepted whether or not a project matches.
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                if (proj != null)
                {
                    proj.Api.IsTrustFailure = false;
                }
                return true;
            }
            // Every remaining case rejects the connection and flags the matching project, if any,
            // as a trust failure.
            if (proj != null)
            {
                proj.Api.IsTrustFailure = true;
            }
            return false;
        }


        internal int ForegroundUpdateInterval
        {
            get
            {
                return _foregroundUpdateInterval;
            }

            set
            {
                _foregroundUpdateInterval = value;
            }
        }

        internal int BackgroundUpdateInterval
        {
            get
            {
                return _backgroundUpdateInterval;
            }

            set
            {
                _backgroundUpdateInterval = value;
            }
        }

        internal bool Debug
        {
            get;
            set;
        }

        internal int IdleTimer
        {
            get;
            set;
        }

        internal bool Popout
        {
            get;
            set;
        }

        internal bool ShowPushOnForeground
        {
            get;
            set;
        }

        internal bool ShowFAT
        {
            get;
            set;
        }

        internal bool KeepDisplayOn
        {
            get
            {
                return m_keepDisplayOn;
            }

            set
            {
                m_keepDisplayOn = value;
            }
        }

        internal int OverviewItemsPerStep
        {
            get;
            set;
        }

        /// <summary>
        /// The getter turns null into an empty string. The setter pushes a changed token to every
        /// loaded project; projects created later receive it in GetProjects, AddProject and
        /// ReplaceProject.
        /// </summary>
        internal String PushToken
        {
            get
            {
                return _pushToken ?? String.Empty;
            }

            set
            {
                if (_pushToken != value)
                {
                    if(_projects != null)
                    {
                        foreach (IrasProject p in _projects)
                        {
                            p.Api.PushToken = value;
                        }
                    }
                    _pushToken = value;
                }
            }
        }

        /// <summary>
        /// Setting true starts a 30 second wait, or restarts its count if a wait is already
        /// running; the wait sets the flag back to false when it ends.
        /// </summary>
        public bool boWasPushReceived
        {
            get
            {
                return _boWasPushReceived;
            }
            set
            {
                if (value == true)
                {
                    Log.Write(LogCategory.Project, "_boWasPushNotReceived=" + _boWasPushReceived.ToString());
                    if (_boWasPushReceived == true)
                    {
                        // Restarting the count extends the window: a second push 20 seconds into a
                        // wait keeps the flag true for about another 30 seconds.
                        m_elapsedPushTimepout = 0;
                    }
                    else
                    {
                        // A fresh source is needed because a cancelled one stays cancelled and
                        // would end the new loop at once.
                        _cancelTasksPushNotificationWait = new CancellationTokenSource();
                        // Fire-and-forget: the async void call returns at its first await, so the
                        // setter goes on and stores true below.
                        waitSelectTimeoutPushNotificationProject();
                    }
                }

                _boWasPushReceived = value;
            }
        }
        public String PushBoxIdentifier
        {
            get;
            set;
        }
        public String PushEventID
        {
            get;
            set;
        }

        /// <summary>
        /// Created on first use; here it only supplies the background polling jitter.
        /// </summary>
        private Random Randomizer
        {
            get
            {
                if (_random == null)
                {
                    _random = new Random();
                }
                return _random;
            }
        }

        /// <summary>
        /// Default intervals in seconds: 1 for the selected project and 30 for background polling.
        /// </summary>
        private void Init()
        {
            _backgroundUpdateInterval = 30;
            _foregroundUpdateInterval = 1;
        }

        /// <summary>
        /// Runs the wait and then clears the flag through the property; clearing takes no extra
        /// action in the setter.
        /// </summary>
        private async void waitSelectTimeoutPushNotificationProject()
        {
            Log.Write(LogCategory.Project, "waitSelectTimeoutPushNotificationProject");
            await waitTaskSelectTimeoutPushNotificationProject();
            boWasPushReceived = false;
        }

        /// <summary>
        /// Counts up in one second steps until it reaches 30 or the current token is cancelled.
        /// Cancellation is checked before each delay, so a cancel takes effect within about a
        /// second.
        /// </summary>
        private async Task waitTaskSelectTimeoutPushNotificationProject()
        {
            m_elapsedPushTimepout = 0;
            while ((m_elapsedPushTimepout) < (30))
            {
                if (_cancelTasksPushNotificationWait.Token.IsCancellationRequested)
                {
                    break;
                }
                Log.Write(LogCategory.Project, "Pushtimeout elapsed = " + (m_elapsedPushTimepout));
                await Task.Delay(1000);
                m_elapsedPushTimepout += 1;
            }
        }



        /// <summary>
        /// Fire-and-forget update of one project; exceptions are logged here because an async void
        /// method cannot pass them to a caller.
        /// </summary>
        private async void StartAsyncProjectUpdate(IrasProject p, double lastUpdateTime)
        {
            if (p != null)
            {
                Log.Write(LogCategory.Project, " -------> update project");
                try
                {
                    Log.Write(LogCategory.Project, "IRAS: Request an Projekt " + p.ProjectName + " " + p.UserSettings.ServerUrl + " Letztes Update vor: " + lastUpdateTime.ToString() + "s");

                    // A WartungsBoxProj is updated only while it is the active one of its box or
                    // the selected project, and otherwise is logged out if connected; every other
                    // type is updated.
                    if (p.ProjectType != IrasProject.ProjectType_e.WartungsBoxProj || p.IsActiveWbProj == true || p == ActiveProject)
                    {
                        // StartUpdate, DoWork and FinishUpdate run in that order; if DoWork
                        // throws, FinishUpdate is skipped and the exception is only logged.
                        p.StartUpdate();
                        await p.DoWork();
                        p.FinishUpdate();
                    }
                    else
                    {
                        if (p.IsConnected)
                        {
                            p.Api.Logout(false, false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(LogCategory.Project, "IRAS: LoggedAsync exception 2 " + ex.Message + " -> " + ex.StackTrace);
                }
            }
        }
        /// <summary>
        /// Each call copies the list under the lock and then starts updates without holding it. A
        /// project is considered when it is set to always poll, when the app is in the foreground
        /// or when it reports NeedsPolling, and only if it is not already updating.
        /// </summary>
        internal void DoWork()
        {
            if (_projects == null)
            {
                return;
            }

            List<IrasProject> pl = null;
            lock (_syncRoot)
            {
                pl = new List<IrasProject>(_projects);
            }

            if (pl == null)
            {
                return;
            }
            foreach (IrasProject p in pl)
            {
                if (p.UserSettings.AllwaysPolling || Systemtools.AppInForeground || p.NeedsPolling())
                {
                    if (!p.IsUpdating)
                    {
                        // Seconds since LastUpdate, which is stored as a binary DateTime. Example
                        // with the defaults: at 40 s the selected project updates (40 >= 1), and
                        // so does a background project, whose threshold is 30 to 34.
                        Double difference = (DateTime.Now - DateTime.FromBinary(p.LastUpdate)).TotalSeconds;
                        switch (p.ProjectType)
                        {
                            case IrasProject.ProjectType_e.ServerBox:
                            case IrasProject.ProjectType_e.IrasPlus:
                                // For ServerBox and IrasPlus, the selected project polls at the
                                // foreground interval. Other projects poll in the background only
                                // if they poll when not selected or have not yet sent their push
                                // token, and the rest are logged out.
                                if (ActiveProject == p)
                                {
                                    if (difference >= ForegroundUpdateInterval)
                                    {
                                        Log.Write(LogCategory.Project, "iras.DoWork");
                                        StartAsyncProjectUpdate(p, difference);
                                    }
                                }
                                else if (p.PollWhenNotSelected || p.Api._isPushTokenSent == false)
                                {
                                    // Next(5) adds 0 to 4 seconds so background projects do not
                                    // all poll in the same pass.
                                    if (difference >= BackgroundUpdateInterval + Randomizer.Next(5))
                                    {
                                        StartAsyncProjectUpdate(p, difference);
                                    }
                                }
                                else
                                {
                                    if (p.IsConnected)
                                    {
                                        p.Api.Logout(false, false);
                                    }
                                }

                                break;
                            case IrasProject.ProjectType_e.WartungsBox:
                                if (difference >= BackgroundUpdateInterval + Randomizer.Next(5))
                                {
                                    StartAsyncProjectUpdate(p, difference);
                                }

                                break;
                            case IrasProject.ProjectType_e.WartungsBoxProj:
                                // A WartungsBoxProj that is the model project polls at the
                                // foreground rate if it polls when not selected, or if it or its
                                // parent is the selected project by UniqueID; otherwise it is
                                // logged out.
                                if (ModelProject == p)
                                {
                                    if (p.PollWhenNotSelected == true || p.UserSettings.PartentUniqueID == ActiveProject.UserSettings.UniqueID || p.UserSettings.UniqueID == ActiveProject.UserSettings.UniqueID)
                                    {
                                        if (difference >= ForegroundUpdateInterval)
                                        {
                                            Log.Write(LogCategory.Project, "iras.DoWork");
                                            StartAsyncProjectUpdate(p, difference);
                                        }
                                    }
                                    else
                                    {
                                        if (p.IsConnected)
                                        {
                                            p.Api.Logout(false, false);
                                        }
                                    }
                                }
                                else if (p.IsActiveWbProj == true && p.PollWhenNotSelected == true)
                                {
                                    // Any other WartungsBoxProj polls in the background only when
                                    // it is active for its box and set to poll when not selected.
                                    if (difference >= BackgroundUpdateInterval + Randomizer.Next(5))
                                    {
                                        StartAsyncProjectUpdate(p, difference);
                                    }
                                }
                                else
                                {
                                    if (p.IsConnected)
                                    {
                                        p.Api.Logout(false, false);
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }

        #region Interface IIrasApiNewEventsReceivedConsumer

        /// <summary>
        /// This method is called in logged state, whenever new events are received
        /// </summary>
        /// <param name="e">"Event object containing infomation about updated events</param>
        public void  NewEventsReceived(EventUpdateEventArgs e)
        {
            // Notification follows the project's filters: fire arrivals always count, fire
            // departures unless NotifyOnlyComming is set, other arrivals unless NofifyOnlyFire is
            // set, and other departures only with neither set. Example: with NofifyOnlyFire on, an
            // update whose only nonzero count is CommingOthers shows nothing.
            Log.Write(LogCategory.Test, " Iras.Instance NewEventsReceived");
            if (e != null)
            {
                Boolean onlyFire = e.Project.UserSettings.NofifyOnlyFire;
                Boolean onlyComing = e.Project.UserSettings.NotifyOnlyComming;
                Boolean mustshow = false;
                if (e.CommingFire != 0)
                {
                    mustshow = true;
                }
                if (e.GoingFire != 0 && onlyComing == false)
                {
                    mustshow = true;
                }
                if (e.CommingOthers != 0 && onlyFire == false)
                {
                    mustshow = true;
                }
                if (e.GoingOthers != 0 && onlyFire == false && onlyComing == false)
                {
                    mustshow = true;
                }

                if (mustshow == true)
                {

                    // Sound is dropped for the model project while it is in revision with
                    // SprachAusgabeBeiRevision set, if the update has no departures, for example
                    // arrivals only.
                    bool _sound = true;
                    if (e.Project == Iras.Instance.ModelProject && e.Project.AlarmModel.ProjectIsInRevision && e.Project.UserSettings.SprachAusgabeBeiRevision)
                    {
                        if (e.GoingOthers == 0 && e.GoingFire == 0)
                        {
                            _sound = false;
                        }
                    }

                    Notify(e, _sound);


                    // Applies only to the model project of a WartungsBox in revision, and only the
                    // first new fire is shown and spoken.
                    if (e.ListeDerNeuenFeuer != null && e.ListeDerNeuenFeuer.Count > 0 && e.Project == Iras.Instance.ModelProject && e.Project.AlarmModel.ProjectIsInRevision && e.Project.Api._boIsWartungsBox)
                    {
                        EventInfo feuer = e.ListeDerNeuenFeuer[0];
                        // Called on the poll thread; alert and speech belong to the UI thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            IRASMainPage.Instance.DisplayAlert(Txt.Get(Text.Feuer), feuer.ToString(), "OK");
                            Systemtools.TextToSpeech(String.Format("{0} {1} {2} {3} {4}", Txt.Get(Text.Feuer), Txt.Get(Text.Gruppe), feuer.Gruppe, Txt.Get(Text.Melder), feuer.Melder));
                        });
                    }


                    // When a model project exists, its jump lock must be off; a running push wait
                    // also blocks the jump, so a project chosen from a push is kept.
                    if (ActiveProject == null || (ModelProject != null && ModelProject.AlarmModel.PorjectJumpLocked == false))
                    {
                        if (!boWasPushReceived)
                        {
                            // Other project types jump to themselves when FocusOnAlarm is set; an
                            // active WartungsBoxProj instead selects its parent WartungsBox, found
                            // by PartentUniqueID, if that parent has FocusOnAlarm.
                            if (e.Project.FocusOnAlarm && e.Project.ProjectType != IrasProject.ProjectType_e.WartungsBoxProj)
                            {
                                // Going through the property notifies the listener when the
                                // project differs.
                                ActiveProject = e.Project;
                            }
                            else if (e.Project.ProjectType == IrasProject.ProjectType_e.WartungsBoxProj && e.Project.IsActiveWbProj)
                            {

                                // This is the same object as _syncRoot; GetProjects locks it
                                // again, which the reentrant Monitor allows on this thread.
                                lock (Iras.Instance.ProjectLock)
                                {
                                    IrasProject pr = Iras.Instance.GetProjects().Where(x => x.UserSettings.UniqueID == e.Project.UserSettings.PartentUniqueID && x.UserSettings.ProjectType == (int)IrasProject.ProjectType_e.WartungsBox).FirstOrDefault();
                                    if (pr != null && pr.FocusOnAlarm)
                                    {
                                        ActiveProject = pr;
                                    }
                                }

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Posts a system notification for the event's project through the background service
        /// context. It is skipped when that context is null, or when the app is in the foreground
        /// and XamarinTest.Settings.ShowPushOnForeground is off. Fire arrivals are passed as a
        /// separate flag, and failures are logged and rethrown to NewEventsReceived.
        /// </summary>
        private void Notify(EventUpdateEventArgs e, bool _withsound = true)
        {
            Byte[] pictureByteArray = null;

            Bitmap pic = null;
            try
            {
                if (pictureByteArray != null)
                {
                    pic = BitmapFactory.DecodeByteArray(pictureByteArray, 0, pictureByteArray.Length);
                }
            }
            catch (Exception ex)
            {
                // A Java OutOfMemoryError is recognised from the stack trace text; a full
                // collection runs and the notification goes ahead without a picture.
                if (ex.StackTrace.Contains("java.lang.OutOfMemoryError"))
                {
                    System.GC.Collect(GC.MaxGeneration);
                }
                else
                {
                    throw ex;
                }
            }

            try
            {
                Context _context = IrasBackgroundService.ServiceContext;
                if (_context != null && (!Systemtools.AppInForeground || XamarinTest.Settings.ShowPushOnForeground))
                    IrasBasicApp.Inst.ShowNotification(_context, Txt.Get(Text.NotificationIRASEreignisseEingetroffen_iras), e.Project.ToString(), pic, e.Project, e.CommingFire != 0, false, _withsound, false);
            }
            catch (Exception ex)
            {
                Systemtools.ConsoleWriteLine("LoggedAsync exception 3 " + ex.Message + " -> " + ex.StackTrace);
                throw;
            }
        }

        #endregion

        #region Callback for Project change and update


        /// <summary>
        /// A new listener gets the list right away and, unless a push wait is running, the current
        /// selection; assigning the same listener again does nothing.
        /// </summary>
        internal IIrasProjectChangeListener ProjectChangeListener
        {
            get
            {
                return _listener;
            }

            set
            {
                if (_listener != value)
                {
                    _listener = value;
                    OnProjectListChanged(false);
                    if (!boWasPushReceived)
                    {
                        OnSelectedProjectChanged(ActiveProject);
                    }
                }
            }
        }

        /// <summary>
        /// The getter substitutes IrasProject.Empty for a null field. The setter acts only on a
        /// different reference: it cancels any push wait and notifies the listener.
        /// </summary>
        internal IrasProject ActiveProject
        {
            get
            {
                return _activeProject ?? IrasProject.Empty;
            }

            set
            {
                if (_activeProject != value)
                {
                    _activeProject = value;
                    Systemtools.ConsoleWriteLine("ActiveProject = " + ActiveProject.ToString() + " " + ActiveProject.UniqueUrl);
                    if (_cancelTasksPushNotificationWait != null)
                    {
                        _cancelTasksPushNotificationWait.Cancel();
                    }
                    OnSelectedProjectChanged(_activeProject);
                }
            }
        }

        /// <summary>
        /// Plain field access, with no notification and no lock.
        /// </summary>
        internal IrasProject ModelProject
        {
            get
            {
                return m_modelProject;
            }

            set
            {
                m_modelProject = value;
            }
        }

        /// <summary>
        /// Loads the list if needed, then returns the first project whose BoxIdentifier equals the
        /// argument, or null.
        /// </summary>
        internal IrasProject GetProjectByMac(String _mac)
        {
            if (_projects == null)
            {
                GetProjects();
            }
            lock (_syncRoot)
            {
                {
                    return _projects.FirstOrDefault(p => p.BoxIdentifier == _mac);
                }
            }
        }

        /// <summary>
        /// Same pattern as GetProjectByMac, matched on UniqueUrl.
        /// </summary>
        internal IrasProject GetProjectByUniqueUrl(String _url)
        {
            if (_projects == null)
            {
                GetProjects();
            }
            lock (_syncRoot)
            {
                {
                    return _projects.FirstOrDefault(p => p.UniqueUrl == _url);
                }
            }
        }

        /// <summary>
        /// Same pattern as GetProjectByMac, matched on the settings' UniqueID.
        /// </summary>
        internal IrasProject GetProjectByUniqueID(String _id)
        {
            if (_projects == null)
            {
                GetProjects();
            }
            lock (_syncRoot)
            {
                {
                    return _projects.FirstOrDefault(p => p.UserSettings.UniqueID == _id);
                }
            }
        }

        /// <summary>
        /// Exposes _syncRoot so callers can hold the same lock that guards list changes here, as
        /// NewEventsReceived does.
        /// </summary>
        internal object ProjectLock
        {
            get
            {
                return _syncRoot;
            }
        }

        /// <summary>
        /// Builds the list once from the database and then returns the same collection on every
        /// call. The database read happens outside the lock and only while the list is null; the
        /// second null check inside the lock discards that read if another thread finished first.
        /// </summary>
        internal ObservableCollection<IrasProject> GetProjects()
        {
            Boolean projectListCreated = false;
            Boolean activeProjectChanged = false;

            List<IrasProjectUserSettingsWB> l = null;

            if (_projects == null)
            {
                l = Database.GetProjects();
            }

            Boolean bossaveprojects = false;

            lock (_syncRoot)
            {

                if (_projects == null)
                {
                    _projects = new ObservableCollection<IrasProject>();

                    // Stored entries other than WartungsBoxProj that lack a UniqueID each get a
                    // new GUID and the next OrderVal1. Max is recomputed for each entry, so with a
                    // highest value of 5, two such entries get 6 and 7.
                    List<IrasProjectUserSettingsWB> wbsWithOutUnique = l.Where(x => x.ProjectType != (int)IrasProject.ProjectType_e.WartungsBoxProj && (x.UniqueID == "" || x.UniqueID == null)).ToList();
                    for (int i = 0; i < wbsWithOutUnique.Count; i++)
                    {
                        wbsWithOutUnique[i].UniqueID = Guid.NewGuid().ToString();
                        wbsWithOutUnique[i].OrderVal1 = l.Max(x => x.OrderVal1) + (1);
                        bossaveprojects = true;
                    }

                    // && binds before ||: an entry is kept if it has a UniqueID or a
                    // PartentUniqueID, and entries with neither are dropped.
                    l = l.Where(x => x.UniqueID != null && x.UniqueID != "" || x.PartentUniqueID != null && x.PartentUniqueID != "").ToList();

                    foreach (IrasProjectUserSettingsWB userSetting in l)
                    {
                        // Entries without a ServerUrl are not loaded as projects.
                        if (!string.IsNullOrEmpty(userSetting.ServerUrl))
                        {
                            IrasProject irasProject = new IrasProject(userSetting);
                            irasProject.Api.PushToken = Instance.PushToken;
                            _projects.Add(irasProject);
                        }
                    }
                    // The field is set directly, so neither the listener nor a push-wait cancel
                    // runs inside the lock; notification follows once the lock is released.
                    if (_projects.Count > 0 && ActiveProject.IsEmpty)
                    {

                        _activeProject = _projects[0];
                        activeProjectChanged = true;
                    }
                    projectListCreated = true;
                }
            }
            // Persists the new GUIDs and order values so they stay the same on the next load.
            if (bossaveprojects)
            {
                SaveProjects();
            }
            if (projectListCreated)
            {
                OnProjectListChanged(false);
            }

            if (activeProjectChanged)
            {
                OnSelectedProjectChanged(ActiveProject);
            }

            return _projects;
        }


        /// <summary>
        /// Returns the settings of every project in list order, including those with an empty
        /// ServerUrl that SaveProjects leaves out; it reads _projects without locking or loading
        /// it.
        /// </summary>
        internal List<IrasProjectUserSettingsWB> GetProjectUsersSettings()
        {
            List<IrasProjectUserSettingsWB> l = new List<IrasProjectUserSettingsWB>();
            foreach (IrasProject p in _projects)
            {
                l.Add(p.UserSettings);
            }
            return l;
        }

        /// <summary>
        /// Puts newProject at oldProject's index, carrying over display state and the push token;
        /// if oldProject is not in the list, nothing happens and no notification is sent.
        /// </summary>
        internal async Task ReplaceProject(IrasProject oldProject, IrasProject newProject)
        {
            Boolean reselectActive = false;
            if (_projects == null)
            {
                GetProjects();
            }

            List<IrasProject> toDelete = new List<IrasProject>();
            lock (_syncRoot)
            {
                if (_projects.Contains(oldProject))
                {
                    if (_activeProject == oldProject)
                    {
                        reselectActive = true;
                    }

                    Int32 replacedProjectIndex = 0;
                    for (replacedProjectIndex = 0; replacedProjectIndex < _projects.Count; replacedProjectIndex++)
                    {
                        if (_projects[replacedProjectIndex] == oldProject)
                            break;
                    }

                    if (oldProject != null && oldProject.Api != null)
                    {
                        // Full logout of the replaced project before it leaves the list.
                        oldProject.Api.Logout(true, true);
                    }

                    _projects.RemoveAt(replacedProjectIndex);

                    newProject.Api.PushToken = this.PushToken;
                    // Display and selection flags move to the new project so the list looks
                    // unchanged.
                    newProject.IsShown = oldProject.IsShown;
                    newProject.IsSelected = oldProject.IsSelected;
                    newProject.IsActiveWbProj = oldProject.IsActiveWbProj;
                    newProject.BackgroundColor = oldProject.BackgroundColor;
                    newProject.IsHeader = oldProject.IsHeader;
                    _projects.Insert(replacedProjectIndex, newProject);
                    if (reselectActive)
                    {
                        // Field assignment, not the property, so the listener is called only after
                        // the lock is released.
                        _activeProject = newProject;
                    }
                }
                else
                {
                    return;
                }
            }
            foreach (IrasProject p2 in toDelete)
            {
                await Instance.RemoveProject(p2);
            }

            // The selection is announced again when the active project was replaced, or when a
            // WartungsBox is active and the replaced project was the model project; the list
            // change is always announced and saved.
            if (reselectActive)
            {
                OnSelectedProjectChanged(_activeProject);
            }
            else if (_activeProject.ProjectType == IrasProject.ProjectType_e.WartungsBox && ModelProject == oldProject)
            {
                OnSelectedProjectChanged(_activeProject);
            }
            OnProjectListChanged(true);
        }

        /// <summary>
        /// Appends a project and makes it active when the list was empty; the list change is saved.
        /// </summary>
        internal void AddProject(IrasProject project)
        {
            Boolean activeProjectChanged = false;
            if (_projects == null)
            {
                GetProjects();
            }

            lock (_syncRoot)
            {
                activeProjectChanged = _projects.Count == 0;
                _projects.Add(project);
                project.Api.PushToken = this.PushToken;
                if (activeProjectChanged)
                {
                    _activeProject = _projects[0];
                }
            }
            OnProjectListChanged(true);
            if (activeProjectChanged)
            {
                OnSelectedProjectChanged(ActiveProject);
            }
        }


        /// <summary>
        /// Removes a project. Removing a WartungsBox also removes its child projects, matched by
        /// PartentUniqueID, with one recursive call each after the lock is released, since C# does
        /// not allow await inside a lock.
        /// </summary>
        internal async Task RemoveProject(IrasProject project)
        {
            if (_projects == null)
            {
                GetProjects();
            }

            Boolean reselectActiveProject = false;

            List<IrasProject> toDelete = new List<IrasProject>();
            lock (_syncRoot)
            {
                if (_projects.Contains(project))
                {
                    if (project == _activeProject)
                    {
                        reselectActiveProject = true;
                    }
                    if (project != null && project.Api != null && project.Api.IsConnected)
                    {
                        project.Api.Logout(true, true);
                    }
                    _projects.Remove(project);
                    switch (project.ProjectType)
                    {
                        case IrasProject.ProjectType_e.WartungsBox:
                            foreach (IrasProject p in _projects.Where(x => x.UserSettings.PartentUniqueID == project.UserSettings.UniqueID).ToList())
                            {
                                toDelete.Add(p);
                            }
                            // The box's stored configuration entry is removed too, keyed by
                            // BoxIdentifier and UniqueID.
                            Database.RemoveWBConfigurationID(project.BoxIdentifier, project.UserSettings.UniqueID);
                            break;
                        default:
                            break;
                    }

                    if (reselectActiveProject)
                    {
                        // The first remaining project becomes active, or IrasProject.Empty if none
                        // remain.
                        _activeProject = (_projects.Count > 0) ? _projects[0] : IrasProject.Empty;
                    }
                }
            }

            foreach (IrasProject p2 in toDelete)
            {
                await Instance.RemoveProject(p2);
            }

            // Numbered console markers trace progress through the removal.
            Systemtools.ConsoleWriteLine(DateTime.Now.ToString("o") + " :1 (" + project + ") ");
            // Cleanup runs outside the lock: the overview manager is stopped before the cached
            // files are deleted.
            await project.Api.OverViewManager.Stop();
            Systemtools.ConsoleWriteLine(DateTime.Now.ToString("o") + " :2 (" + project + ") ");
            await Database.DeleteCachedProjectFilesAsync(project);
            if (reselectActiveProject)
            {
                Systemtools.ConsoleWriteLine(DateTime.Now.ToString("o") + " :3 (" + project + ") ");
                OnSelectedProjectChanged(_activeProject);
                Systemtools.ConsoleWriteLine(DateTime.Now.ToString("o") + " :4 (" + project + ") ");
            }
            // Each call, including each recursive call for a child, saves the list.
            OnProjectListChanged(true);
            Systemtools.ConsoleWriteLine(DateTime.Now.ToString("o") + " :5 (" + project + ") ");
        }

        /// <summary>
        /// Deletes the picture and PDF files of each cached overview item; because it is async
        /// void, callers cannot await it or see its errors.
        /// </summary>
        private async void DeleteCachedProjectItems(IrasProject project)
        {
            List<EventInfo> chacedOverviewItems = project.Api.GetOverviewItemCache();
            foreach (EventInfo eventInfo in chacedOverviewItems)
            {
                String picpath = await project.Api.GetPicUrlForEventAsync(eventInfo);
                String pdfpath = await project.Api.GetPdfUrlForEvent(eventInfo);
                Database.DeleteFile(project, eventInfo.MediaKey, picpath);
                Database.DeleteFile(project, eventInfo.MediaKey, pdfpath);
            }
        }

        /// <summary>
        /// Asks each project to log out, then checks every 100 ms. The delay comes before each
        /// check and maxtrys++ &lt; 10 allows 11 passes, so it waits from 0.1 to about 1.1 s;
        /// because it is async void, callers cannot await it.
        /// </summary>
        internal async void LogoutAllProjects()
        {
            foreach (IrasProject p in _projects)
            {
                if (p != null && p.Api != null)
                {
                    p.Api.Logout(true, false);
                }
            }
            Int32 maxtrys = 0;
            do
            {
                Boolean allloggedout = true;
                foreach (IrasProject p in _projects)
                {
                    if (p.Api.IsConnected)
                    {
                        allloggedout = false;
                        break;
                    }
                }
                await Task.Delay(100);
                if (allloggedout == true)
                {
                    break;
                }
            }
            while (maxtrys++ < 10);
        }

        /// <summary>
        /// Tells each project's alarm model to refresh its language; projects without a model are
        /// skipped.
        /// </summary>
        internal void UpdateModelLanguage()
        {
            foreach (IrasProject p in _projects)
            {
                if (p.AlarmModel != null)
                {
                    p.AlarmModel.UpdateLanguage();
                }
            }
        }

        /// <summary>
        /// Under the lock, writes the settings of the loaded projects that have a ServerUrl, in
        /// list order; does nothing before the list is loaded.
        /// </summary>
        internal void SaveProjects()
        {
            lock (_syncRoot)
            {
                if (_projects != null)
                {
                    List<IrasProjectUserSettingsWB> list = new List<IrasProjectUserSettingsWB>();
                    foreach (IrasProject p in _projects)
                    {
                        if (!string.IsNullOrEmpty(p.UserSettings.ServerUrl))
                        {
                            list.Add(p.UserSettings);
                        }
                    }
                    Database.SetProjects(list);
                }
            }
        }

        /// <summary>
        /// Announces the selection first, then the list, without saving.
        /// </summary>
        private void OnSelectedProjectChanged(IrasProject project)
        {
            if (_listener != null)
            {
                _listener.SelectedProjectChanged(project);
            }
            OnProjectListChanged(false);
        }

        /// <summary>
        /// Calls the listener first, then saves if asked; the save also happens when there is no
        /// listener.
        /// </summary>
        private void OnProjectListChanged(Boolean saveProjects)
        {
            if (_listener != null)
            {
                _listener.ProjectListChanged();
            }
            if (saveProjects)
            {
                SaveProjects();
            }
        }

        /// <summary>
        /// Announces list and selection again; the list event fires twice, once directly and once
        /// through OnSelectedProjectChanged.
        /// </summary>
        internal void UpdateProjects()
        {
            OnProjectListChanged(false);
            OnSelectedProjectChanged(ActiveProject);
        }

        #endregion
    }
}
