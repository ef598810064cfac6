/*
 * Keeps the alarm overview of one IRAS project in two OverView lists: SteuerGruppen holds entries
 * of device type DEV_AE, and Gruppen holds all other entries. DBLoad reads stored entries from the
 * local Database in pages ordered by OrderID until a page comes back short. DoWork asks the box
 * API for entries only after that pass has finished and while the project is connected, and each
 * call adds at most one page, numbered on from the highest OrderID seen. Both loaders set Running
 * on the two lists, and Stop waits for that flag to clear. Every page added raises
 * OverViewChanged.
 */
using ZenteRen.Api;
using ZenteRen.Db;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using XamarinTest;

namespace ZenteRen
{
    public class OverViewManager : INotifyPropertyChanged
    {

        /// <summary>
        /// Resource image names for the view switch; SwitchImageSource picks the Gruppe image while
        /// Toggle is false and the Steuergruppe image while it is true.
        /// </summary>
        public const string SwitchPicGruppe = "OverviewSwitch1.png";
        public const string SwitchPicSteuergruppe = "OverviewSwitch2.png";

        #region members
        /// <summary>
        /// Backing field of Toggle.
        /// </summary>
        bool m_toogle;
        IrasProject m_proj;
        /// <summary>
        /// Set by DBLoad once a database page returns fewer than Settings.OverviewItemsPerStep
        /// items; DoWork does nothing with the API until it is true.
        /// </summary>
        bool m_dbItemsLoaded;        
        /// <summary>
        /// Highest OrderID loaded so far, from the database or the API; the next page request
        /// starts from it, and DoWork numbers new AllGroups entries by incrementing it.
        /// </summary>
        int m_maxorderid;
        /// <summary>
        /// Set when the API reports no further entries; from then on DBLoad returns at once and
        /// DoWork adds nothing until Reset clears it.
        /// </summary>
        bool m_overviewComplete;
        /// <summary>
        /// Full group list fetched once from the API in the AllGroups mode; DoWork then hands it
        /// out in slices, and null means it has not been fetched yet.
        /// </summary>
        List<JSONAllGroupsElement> m_allgroups;
        /// <summary>
        /// Value of m_maxorderid at the moment m_allgroups was fetched, so m_maxorderid minus this
        /// value is the index of the next unconsumed element.
        /// </summary>
        int m_allgroupsstartpos;
        /// <summary>
        /// Counter shared by all instances, used to give each manager its own m_myid.
        /// </summary>
        static int m_id;
        int m_myid;
        /// <summary>
        /// Set by Stop and cleared by Start; it ends the waiting and paging loops in DBLoad and
        /// makes DoWork skip its work.
        /// </summary>
        bool m_stop;
        /// <summary>
        /// Cancels the delays in DBLoad so Stop does not have to wait out a full pause; Reset
        /// replaces it, because a cancelled token stays cancelled and every later delay on it would
        /// end at once.
        /// </summary>
        CancellationTokenSource m_canceltokensource;
        bool m_controlGroupsExist;
        bool m_overviewShown;
        #endregion members

        #region properties
        public event PropertyChangedEventHandler PropertyChanged;
        public OverView Gruppen { get; set; }
        public OverView SteuerGruppen { get; set; }

        public bool Toggle
        {
            get
            {
                return m_toogle;
            }
            set
            {
                // Events are raised only on a real change; SwitchImageSource is raised as well
                // because its value is derived from Toggle.
                if (m_toogle != value)
                {
                    m_toogle = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Toggle"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SwitchImageSource"));
                }

            }
        }
		/// <summary>
		/// Table of all event infos beneath the table of event infos of the OverView Gruppen
		/// and the table of event infos of the OverView SteuerGruppen.
		/// </summary>
		public List<EventInfo> EventInfoList {
            get
            {
                // A new list is built on every read, with the Gruppen entries first and then the
                // SteuerGruppen entries, so changes to the result do not reach either OverView.
                List<EventInfo> res = new List<EventInfo>();
                res.AddRange(Gruppen.EventInfoList);
                res.AddRange(SteuerGruppen.EventInfoList);
                return res;
            }
        }

        /// <summary>
        /// Reads true while either list is marked running; setting it marks both lists at once,
        /// which is what Stop polls.
        /// </summary>
        private bool Running
        {
            get
            {
                return Gruppen.Running || SteuerGruppen.Running;
            }
            set
            {
                Gruppen.Running = value;
                SteuerGruppen.Running = value;
            }
        }
        #endregion  properties
        public ImageSource SwitchImageSource
        {
            get
            {
                if (Toggle)
                {
                    return App.GetResourceIMG(SwitchPicSteuergruppe);
                }
                else
                {
                    return App.GetResourceIMG(SwitchPicGruppe);
                }
            }
        }

        /// <summary>
        /// True if this OverviewManager contains event infos of OverView SteuerGruppen.
        /// </summary>
        public bool ControlGroupsExist
        {
            get
            {
                return m_controlGroupsExist;
            }
            set
            {
                // Raises SwitchIsVisible rather than this property's own name, since the
                // visibility is derived from this value and OverviewShown.
                if (m_controlGroupsExist!=value)
                {
                    m_controlGroupsExist = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SwitchIsVisible"));
                }
            }
        }
		/// <summary>
		/// True if this OverviewManager is presenting the overview on the display.
		/// </summary>
		public bool OverviewShown {
            get
            {
                return m_overviewShown;
            }
            set
            {
                // Raises SwitchIsVisible for the same reason as ControlGroupsExist.
                if (m_overviewShown != value)
                {
                    m_overviewShown = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SwitchIsVisible"));
                }
            }
        }
		/// <summary>
		/// True if the switch shall be visible in the overview.
		/// </summary>
		public bool SwitchIsVisible {
            get
            {
                // The switch appears only while the overview is on screen and at least one control
                // group has been loaded.
                return OverviewShown && ControlGroupsExist; 
            }
        }

		/// <summary>
		/// The associated IRAS project.
		/// </summary>
		public IrasProject Project {
            get
            {
                return m_proj;
            }
        }
        public event EventHandler OverViewChanged
        {
            add
            {
                // A handler that is already subscribed is not added a second time, so it runs once
                // per change even when it is attached more than once.
                if (_overViewChanged == null || !_overViewChanged.GetInvocationList().Contains(value))
                {
                    _overViewChanged += value;
                }
            }
            remove
            {
                _overViewChanged -= value;
            }
        }
        private EventHandler _overViewChanged;
        private void OnOverViewChanged()
        {
            _overViewChanged?.Invoke(this, EventArgs.Empty);
        }
        public OverViewManager(IrasProject _proj)
        {
            // Takes the current counter value and then increments it, so the first manager gets 0,
            // the next 1, and so on.
            m_myid = m_id++;
            m_proj = _proj;
            Gruppen = new OverView(_proj);
            SteuerGruppen = new OverView(_proj);
            m_canceltokensource = new CancellationTokenSource();
        }
		public void Reset() {
            Gruppen.Reset();
            SteuerGruppen.Reset();
            // Recomputed from SteuerGruppen after its Reset, so the switch visibility follows
            // whatever that list now holds.
            ControlGroupsExist = SteuerGruppen.EventInfoList.Count > 0;
            // Clearing these makes the next DBLoad start over from OrderID 0 and the next
            // AllGroups pass fetch the full list again.
            m_allgroups = null;
            m_dbItemsLoaded = false;
            m_maxorderid = 0;
            m_overviewComplete = false;
            // A fresh token source is needed because a Stop before this may have cancelled the old
            // one.
            m_canceltokensource = new CancellationTokenSource();
        }

        async Task insertServerBoxOverViewList(List<ServerBoxOverviewElement> _ovlist)
        {

            // Every entry from the plain overview request goes into Gruppen; unlike the other
            // paths, nothing here is split out into SteuerGruppen.
            List<EventInfo> infoevents = new List<EventInfo>();            
            foreach (ServerBoxOverviewElement e in _ovlist)
            {
                infoevents.Add(new EventInfoDetail(e));                
            }
            // The entries are written to the local database only when the API reports a non-empty
            // server box identifier, and the in-memory list is filled in either case.
            if (m_proj.Api.ServerBoxIdentifier != string.Empty)
            {
                await Database.InsertOverviewItems(m_proj.Api.ServerBoxIdentifier, infoevents);
            }
            await Gruppen.insertEventInfoList(infoevents);
            
        }
        public async Task Stop()
        {
            m_stop = true;
            // Cancelling wakes DBLoad from its delay at once, and the loop then polls every 100 ms
            // until both lists report they are no longer running.
            m_canceltokensource.Cancel();
            while(Running)
            {
                await Task.Delay(100);
            }
        }
        public void Start()
        {
            // Only the stop flag is cleared here; the token source cancelled by Stop is replaced
            // by Reset.
            m_stop = false;
        }
        public async void DBLoad()
        {

            if (m_overviewComplete)
            {
                return;
            }
            // Marks both lists as running so that Stop waits for this method to finish.
            Running = true;
            // Waits in one-second steps for as long as the project is neither connected nor the
            // active project, and gives up the wait early on Stop.
            while (!m_proj.IsConnected && m_proj != Iras.Instance.ActiveProject && !m_stop)
            {
                // ContinueWith turns a cancelled delay into a task that completes normally, so
                // cancellation only shortens the wait and does not throw.
                await Task.Delay(1000, m_canceltokensource.Token).ContinueWith(t => { });
            }
            while (!m_dbItemsLoaded && !m_stop)
            {
                int step = Settings.OverviewItemsPerStep;
                // Each page holds up to step entries that come after m_maxorderid; for example,
                // with a step of 100 and 250 stored rows, the reads return 100, 100 and then 50
                // items, and that last short page ends the loop.
                List<EventInfo> overviewlist = await Database.GetBoxOverviewAsync(m_proj.BoxIdentifier, m_maxorderid, step);
                // Entries of type DEV_AE go to SteuerGruppen and all others to Gruppen, the same
                // split DoWork uses.
                List<EventInfo> gruppenlist = overviewlist.Where(x => x.TypDB != (int)DeviceType.DEV_AE).ToList();
                List<EventInfo> steuergruppenlist = overviewlist.Where(x => x.TypDB == (int)DeviceType.DEV_AE).ToList();                                    
                await Gruppen.insertEventInfoList(gruppenlist);
                Gruppen.UpdateShownGruppen();
                await SteuerGruppen.insertEventInfoList(steuergruppenlist);
                SteuerGruppen.UpdateShownGruppen();
                ControlGroupsExist = SteuerGruppen.EventInfoList.Count > 0;
                if (overviewlist.Count > 0)
                {
                    m_maxorderid = overviewlist.Max(x => x.OrderID);
                }
                // A page shorter than step means the database holds nothing more, so media files
                // are cached once and the loop ends.
                if (overviewlist.Count < step)
                {
                    m_dbItemsLoaded = true;
                    await m_proj.AlarmModel.CacheMediaFiles();
                }                
                OnOverViewChanged();
                
                // The pause between pages is 1 s while connected and 10 s otherwise; either pause
                // ends early on cancellation.
                if (m_proj.IsConnected)//Da auch die Overviewanzeige aktualisiert wird.
                {
                    await Task.Delay(1000, m_canceltokensource.Token).ContinueWith(t => { });
                }
                else
                {
                    await Task.Delay(10000, m_canceltokensource.Token).ContinueWith(t => { });
                }
            }
            Running = false;
        }

		public async Task DoWork()
        {
            try
            {

                Stopwatch s = new Stopwatch();
                s.Start();
                // After Stop, the call returns at once and leaves Running untouched.
                if (!m_stop)
                {                    
                    Running = true;

                    // API paging starts only after DBLoad has loaded everything from the database,
                    // so that m_maxorderid already points past the stored entries.
                    if (m_dbItemsLoaded && m_proj.IsConnected && !m_overviewComplete)
                    {

                        if (m_proj.Api.BoxFeatures.AllGroups)
                        {
                            // The first call only fetches the full list, starting from the current
                            // m_maxorderid, and adds nothing; later calls consume it.
                            if (m_allgroups == null)
                            {
                                m_allgroups = await m_proj.Api.GetOverviewGroups(m_maxorderid);
                                m_allgroupsstartpos = m_maxorderid;
                            }
                            else
                            {
                                // Example: start position 40, a list of 250 elements and 100 items
                                // per step. The slices begin at indexes 0, 100 and 200 and hold
                                // 100, 100 and 50 items, leaving m_maxorderid at 290. The next
                                // call finds 290 < 290 false and marks the overview complete. An
                                // empty list is marked complete on the call after the fetch.
                                if (m_allgroups.Count > 0 && m_maxorderid < m_allgroups.Count + m_allgroupsstartpos)
                                {
                                    int count = Math.Min(Settings.OverviewItemsPerStep, m_allgroups.Count - (m_maxorderid - m_allgroupsstartpos));
                                    List<JSONAllGroupsElement> allgroupsstep = m_allgroups.GetRange(m_maxorderid - m_allgroupsstartpos, count);
                                    List<EventInfo> eventinfosgruppen = new List<EventInfo>();
                                    List<EventInfo> eventinfossteuergruppen = new List<EventInfo>();
                                    foreach (JSONAllGroupsElement g in allgroupsstep)
                                    {
                                        string summarytext = "";
                                        // The box comment is used as the summary only when the box
                                        // supports comments and the comment is not empty;
                                        // otherwise the text is built from the address fields.
                                        if (m_proj.Api.BoxFeatures.UseComment && g.text != "")
                                        {
                                            summarytext = g.text;
                                        }
                                        else
                                        {
                                            // A melder of 0 marks an entry for a whole group,
                                            // which is labelled by its device type.
                                            if (g.melder == 0) //Bereits die Gruppe ist alarmiert.
                                            {
                                                switch (g.DeviceType)
                                                {
                                                    case (int)DeviceType.DEV_AE: //Steuergruppe
                                                        if (g.bmz != 0)
                                                        {
                                                            summarytext = "Steuergruppe" + " " + g.bmz.ToString() + "-" + (g.gruppe).ToString();
                                                        }
                                                        else
                                                        {
                                                            summarytext = "Steuergruppe" + " " + g.gruppe.ToString();
                                                        }
                                                        break;
                                                    case (int)DeviceType.DEV_PRLTG:
                                                    case (int)DeviceType.DEV_PRLTG_H: //Taster/Hauptlinien-Taster
                                                        // The number is built from three bit fields of
                                                        // gruppe: bits 8 to 13, padded to two digits, then
                                                        // bits 4 to 7, then bits 0 to 3. For example, 0x1234
                                                        // gives 18, 3 and 4, which makes "1834".
                                                        summarytext = Txt.Get(Text.Primaerleitung) + " " + ((g.gruppe >> 8) & 0x3f).ToString("00") + ((g.gruppe >> 4) & 0x0f).ToString() + ((g.gruppe) & 0x0f).ToString();
                                                        break;
                                                    default: //Gruppe
                                                        if (g.bmz != 0)
                                                        {
                                                            summarytext = Txt.Get(Text.Gruppe) + " " + g.bmz.ToString() + "-" + (g.gruppe).ToString();
                                                        }
                                                        else
                                                        {
                                                            summarytext = Txt.Get(Text.Gruppe) + " " + g.gruppe.ToString();
                                                        }
                                                        break;
                                                }
                                            }
                                            else //Erst ein Melder des Gruppentyps ist alarmiert (kein Wandler).
                                            {
                                                if (g.DeviceType == (int)DeviceType.DEV_PRLTG || g.DeviceType == (int)DeviceType.DEV_PRLTG_H) //Taster/Hauptlinien-Taster
                                                {
                                                    summarytext = Txt.Get(Text.Primaerleitung) + " "
                                                        + ((g.gruppe >> 8) & 0x3f).ToString("00") + ((g.gruppe >> 4) & 0x0f).ToString() + ((g.gruppe) & 0x0f).ToString();
                                                }
                                                else
                                                {
                                                    // Melder numbers of 129 and above get no label. For
                                                    // example, with bmz 2, gruppe 15 and melder 3 the
                                                    // text becomes the label followed by " 2-15/3".
                                                    string melderTxt = (g.melder < 129) ? GetMelderTxt(g) : "";
                                                    if (g.bmz != 0)
                                                    {
                                                        summarytext = melderTxt + " " + g.bmz + "-" + g.gruppe + "/" + g.melder;
                                                    }
                                                    else
                                                    {
                                                        summarytext = melderTxt + " " + g.gruppe + "/" + g.melder;
                                                    }
                                                }
                                            }
                                        }
                                        // Each element is given the next OrderID in sequence, so
                                        // the API entries follow on after those loaded from the
                                        // database, and the box comment is always kept in Details.
                                        EventInfo e = new EventInfo()
                                        {
											BMZ = g.bmz,
                                            Gruppe = (uint)g.gruppe,
                                            Melder = g.melder,
                                            MediaKey = g.mapKey,
                                            SummaryText = summarytext,
                                            TypDB = g.DeviceType,
                                            DeviceAddress = g.DeviceAddress,
                                            Loop = g.LoopNumber,
                                            Details = g.text,
                                            NotifierBMZNumber = g.NotifierBMZNumber,
                                            RouteCardPresent = g.RouteCardPresent,
                                            OrderID = ++m_maxorderid
                                        };

										if (g.DeviceType != (int)DeviceType.DEV_AE)
										{
											eventinfosgruppen.Add(e);
										}
										else
										{
											eventinfossteuergruppen.Add(e);
										}
									}
									// As in insertServerBoxOverViewList, the entries are persisted
									// only when a server box identifier is present, with both
									// lists stored under that identifier.
									if (m_proj.Api.ServerBoxIdentifier != string.Empty)
                                    {
                                        await Database.InsertOverviewItems(m_proj.Api.ServerBoxIdentifier, eventinfosgruppen);
                                        await Database.InsertOverviewItems(m_proj.Api.ServerBoxIdentifier, eventinfossteuergruppen);
                                    }
                                    await Gruppen.insertEventInfoList(eventinfosgruppen);
                                    Gruppen.UpdateShownGruppen();
                                    await SteuerGruppen.insertEventInfoList(eventinfossteuergruppen);
                                    SteuerGruppen.UpdateShownGruppen();
                                    ControlGroupsExist = SteuerGruppen.EventInfoList.Count > 0;
                                    OnOverViewChanged();
                                }
                                else
                                {
                                    m_overviewComplete = true;
                                    await m_proj.AlarmModel.CacheMediaFiles();
                                }
                            }
                        }
                        else
                        {
                            List <ServerBoxOverviewElement> items = null;
                            // When both lists are empty, the first 25 entries are requested from
                            // order 0; after that, 100 entries are requested from the highest
                            // OrderID loaded.
                            if (Gruppen.ItemCount + SteuerGruppen.ItemCount == 0)
                            {
                                items = await m_proj.Api.GetOverviewRequest(0, 25);
                            }
                            else
                            {
                                items = await m_proj.Api.GetOverviewRequest(m_maxorderid, 100);
                            }
                            if (items != null)
                            {
                                // A reply made of one element with orderID 0 is taken as the end
                                // of the overview.
                                if (items.Count == 1 && items[0].orderID == 0)
                                {
                                    m_overviewComplete = true;
                                    await m_proj.AlarmModel.CacheMediaFiles();
                                }
                                else
                                {
                                    // m_maxorderid is moved forward before the items are inserted,
                                    // so the next request starts after this page.
                                    if (items.Count > 0)
                                    {
                                        m_maxorderid = items.Max(x => x.orderID);
                                    }
                                    await insertServerBoxOverViewList(items);
                                    Gruppen.UpdateShownGruppen();
                                    OnOverViewChanged();
                                }
                            }
                        }
                    }
                    // Running is cleared only when this block ran to its end, so an exception from
                    // an await above leaves both lists marked running.
                    Running = false;
                }

            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Returns the label that replaces the melder wording for outputs, modules and sensors;
        /// every other device type keeps the localized melder text.
        /// </summary>
        private string GetMelderTxt(JSONAllGroupsElement _item)
        {
            string melder = Txt.Get(Text.Melder);
            if (_item.DeviceType == (int)DeviceType.DEV_AE)
            {
                melder = "Ausgang";
            }
            else if (_item.DeviceType == (int)DeviceType.DEV_MODUL)
            {
                melder = "Modul";
            }
            else if (_item.DeviceType == (int)DeviceType.DEV_SENSOR)
            {
                melder = "Sensor";
            }
            return melder;            
        }
    }
}
