/*
 * Builds an overview of groups and their Melder entries from event infos, shows the groups ten per
 * page, and applies revision flags and notes to them. insertEventInfoList turns each info into a
 * group, or into a Melder under the group with the same Gruppe and BMZ, creating a labelled
 * placeholder group when none exists. Groups go into Gruppen, groups and Melder entries into
 * RevItemList under LockRevItems, and every info into EventInfoList. RefreshNodes clears all notes
 * and flags, then reloads them from the notes request or from pages of the revision overview,
 * depending on BoxFeatures.SepaFlags. ElementClicked moves the selection, restarts the alarm
 * countdown and forwards the selection to the revision items.
 */
using ZenteRen.Api;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using XamarinTest;
using Xamarin.Forms;

using System.Linq;

namespace ZenteRen
{
    public class OverView : INotifyPropertyChanged
    {
        /// <summary>
        /// Number of groups per shown page.
        /// </summary>
        private const int ITEMS_PER_PAGE = 10;

        private int m_page = 0;
        private int m_showcount = 0;

        /// <summary>
        /// Counts entries added to EventInfoList, placeholder groups included; exposed as
        /// ItemCount.
        /// </summary>
        private int m_itemcount = 0;
        /// <summary>
        /// Highest orderID received so far; it is the start point of the next revision overview
        /// request and is reset to 0 by Reset.
        /// </summary>
        private int m_maxrevid = 0;
        private bool m_revinfoComplete = false;


        private IrasProject m_proj;

        private String m_pageText;
        private double m_pageTextFontSize;
        private int m_lastpage;

        /// <summary>
        /// Currently selected cell; ElementClicked moves the IsSelected flag from it to the new
        /// one.
        /// </summary>
        private IOverViewCell m_selectedItem;

        public event PropertyChangedEventHandler PropertyChanged;

        public List<EventInfo> EventInfoList { get; }
        public List<IRevItem> RevItemList { get; }
        public bool Running { get; set; }
        public TestObservableCollection<OverviewGruppe> ShownGruppen { get; set; }
        public ObservableCollection<OverviewGruppe> Gruppen { get; set; }

        public int ItemCount
        {
            get
            {
                return m_itemcount;
            }
        }

        /// <summary>
        /// Guards every add to and clear of RevItemList made in this class.
        /// </summary>
        public object LockRevItems = new object();

        public OverView(IrasProject _proj)
        {
            m_proj = _proj;
            ShownGruppen = new TestObservableCollection<OverviewGruppe>();
            Gruppen = new ObservableCollection<OverviewGruppe>();
            EventInfoList = new List<EventInfo>();
            lock (LockRevItems)
            {
                RevItemList = new List<IRevItem>();
            }

            m_showcount = ITEMS_PER_PAGE;

        }

        public void Reset()
        {
            Gruppen.Clear();
            EventInfoList.Clear();
            ShownGruppen.Clear();
            lock (LockRevItems)
            {
                RevItemList.Clear();
            }
            m_itemcount = 0;

            m_maxrevid = 0;
            m_revinfoComplete = false;

            m_page = 0;
        }

        #region ---------- paging ----------

        public String PageText
        {
            get { return m_pageText; }
            set
            {
                if (m_pageText != value)
                {
                    m_pageText = value;

                    if (Device.Idiom == TargetIdiom.Phone)
                    {
                        if (m_pageText.Length <= 4)
                        {
                            PageTextFontSize = 12;
                        }
                        else if (m_pageText.Length <= 6)
                        {
                            PageTextFontSize = 10;
                        }
                        else
                        {
                            PageTextFontSize = 8;
                        }
                    }
                    else
                    {
                        if (m_pageText.Length <= 4)
                        {
                            PageTextFontSize = 20;
                        }
                        else if (m_pageText.Length <= 6)
                        {
                            PageTextFontSize = 18;
                        }
                        else
                        {
                            PageTextFontSize = 16;
                        }
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PageText"));
                }
            }
        }

        public double PageTextFontSize
        {
            get { return m_pageTextFontSize; }
            set
            {
                if (m_pageTextFontSize != value)
                {
                    m_pageTextFontSize = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PageTextFontSize"));
                }
            }
        }

        /// <summary>
        /// Order of the input matters: an info with Melder 0 always becomes a new group, while a
        /// Melder info joins the first group with equal Gruppe and BMZ. Each info is also copied
        /// into EventInfoList and counted in m_itemcount.
        /// </summary>
        internal async Task insertEventInfoList(List<EventInfo> _infolist)
        {
            foreach (EventInfo ev in _infolist)
            {
                if (ev.Melder == 0)
                {
                    OverviewGruppe _gruppe = new OverviewGruppe(this, ev);
                    Gruppen.Add(_gruppe);


                    lock (LockRevItems)
                    {
                        RevItemList.Add(_gruppe);
                    }

                }
                else
                {
                    // The group search runs on the thread pool; the method continues after the
                    // await with the found group or null.
                    OverviewGruppe _gruppe = await Task.Run(() =>
                    {
                        return Gruppen.FirstOrDefault(x => x.Gruppe == ev.Gruppe && x.BMZ == ev.BMZ);
                    });

                    if (_gruppe == null)
                    {
                        EventInfo _groupInfo;
                        // The label is "Steuergruppe" for DEV_AE entries and the localized group
                        // text otherwise; BMZ 0 gives a label such as "… 5", while BMZ 2 with
                        // group 5 gives "… 2-5".
                        if (ev.BMZ == 0)
                        {
                            _groupInfo = new EventInfoDetail(new EventInfo(0, 0, (ev.TypDB == (int)DeviceType.DEV_AE ? "Steuergruppe" : Txt.Get(Text.Gruppe)) + " " + ev.Gruppe.ToString(), 0)
                            {
                                Melder = 0,
                                Gruppe = ev.Gruppe,
                                TypDB = 0xFFFF
                            });
                        }
                        else
                        {
                            _groupInfo = new EventInfoDetail(new EventInfo(0, 0,   (ev.TypDB == (int)DeviceType.DEV_AE ? "Steuergruppe" : Txt.Get(Text.Gruppe)) + " " + ev.BMZ.ToString() + "-" + ev.Gruppe.ToString(), 0)
                            {
                                Melder = 0,
                                Gruppe = ev.Gruppe,
                                BMZ = ev.BMZ,
                                TypDB = 0xFFFF
                            });
                        }

                        // The placeholder is counted and stored too, so three Melder infos of a
                        // group not yet present raise ItemCount by 4.
                        m_itemcount++;
                        EventInfoList.Add(new EventInfoDetail(_groupInfo));

                        _gruppe = new OverviewGruppe(this, _groupInfo);
                        Gruppen.Add(_gruppe);
                        lock (LockRevItems)
                        {
                            RevItemList.Add(_gruppe);
                        }

                    }

                    OverviewMelder _mItem = new OverviewMelder(this, ev);
                    _gruppe.AddItem(_mItem);
                    lock (LockRevItems)
                    {
                        RevItemList.Add(_mItem);
                    }
                }

                // Every input info, group or Melder, is counted once here.
                m_itemcount++;
                EventInfoList.Add(new EventInfoDetail(ev));
            }
        }

        public IrasProject Project
        {
            get
            {
                return m_proj;
            }
        }

        public void ShowFirst()
        {
            if (m_page != 0)
            {
                m_page = 0;
                UpdateShownGruppen();
            }
        }

        public void ShowLast()
        {
            if (((Gruppen.Count + ITEMS_PER_PAGE - 1) / ITEMS_PER_PAGE) - 1 > m_page)
            {
                m_page = ((Gruppen.Count + ITEMS_PER_PAGE - 1) / ITEMS_PER_PAGE) - 1;
                UpdateShownGruppen();
            }
        }

        public void ShowNext()
        {
            if (((Gruppen.Count + ITEMS_PER_PAGE - 1) / ITEMS_PER_PAGE) - 1 > m_page)
            {
                m_page++;
                UpdateShownGruppen();
            }
        }

        public void ShowPrev()
        {
            if (m_page > 0)
            {
                m_page--;
                UpdateShownGruppen();
            }
        }

        /// <summary>
        /// All with a lambda that returns true visits every item in RevItemList, clearing note,
        /// note id, cache flag and flags before new values are applied. async void, so callers
        /// cannot await the refresh; Running is set to false only on the revision overview path
        /// when it reports completion.
        /// </summary>
        public async void RefreshNodes(int _id)
        {
            //init
            RevItemList.All((a) =>
            {
                a.Note = "";
                a.NoteID = 0;
                a.NoteIsCached = false;
                a.SettedFlags = new int[] { };
                return true;

            });


            // Notes path: an entry with gruppe, melder and bmz all 0 marks completion; others are
            // matched on gruppe, bmz and DeviceType, and melder 0 targets the group itself,
            // otherwise the Melder with that number and type.
            if (m_proj.Api.BoxFeatures.SepaFlags)
            {
                //sepa
                var notes = await m_proj.Api.GetNotesRequest(_id);
                if (notes != null)
                {
                    foreach (var ovele in notes)
                    {
                        if (ovele.gruppe == 0 && ovele.melder == 0 && ovele.bmz == 0)
                        {
                            m_revinfoComplete = true;
                        }
                        else
                        {
                            OverviewGruppe _gruppe = Gruppen.Where(x => ovele.gruppe == x.Gruppe && ovele.bmz == x.BMZ && ovele.DeviceType == x.Typ).FirstOrDefault();
                            if (_gruppe != null)
                            {
                                if (ovele.melder == 0)
                                {
                                    // Flags accumulate through getNewSettedFlags across several
                                    // notes for the same item, while text and note id keep the
                                    // last entry's values.
                                    _gruppe.SettedFlags = getNewSettedFlags(_gruppe.SettedFlags, ovele.FlagID);
                                    _gruppe.Note = ovele.text;
                                    _gruppe.NoteID = ovele.id;
                                }
                                else
                                {
                                    OverviewMelder _mItem = _gruppe.MelderListe.Where(x => x.Melder == ovele.melder && x.Typ == ovele.DeviceType).FirstOrDefault();
                                    if (_mItem != null)
                                    {
                                        _mItem.SettedFlags = getNewSettedFlags(_mItem.SettedFlags, ovele.FlagID);
                                        _mItem.Note = ovele.text;
                                        _mItem.NoteID = ovele.id;
                                    }
                                }
                            }
                        }
                    }
                }

            }
            else
            {
                List<JSONRevisionOverviewElement> overview = new List<JSONRevisionOverviewElement>();
                // Requests up to 100 overview entries, using m_maxrevid as the start point for the
                // given id.
                Tuple<bool, List<JSONRevisionOverviewElement>> result = await m_proj.Api.GetRevOverviewRequestAsync(m_maxrevid, 100, _id);


                // A failed request ends loading: completion is marked, Running cleared and nothing
                // is applied.
                if (!result.Item1)
                {
                    m_revinfoComplete = true;
                    if (Running)
                    {
                        Running = false;
                    }

                    return;
                }
                else
                {
                    overview = result.Item2;
                }


                if (overview != null && overview.Count >= 1)
                {
                    // m_maxrevid advances to the largest orderID in the batch; a single entry with
                    // orderID 0 means no more data.
                    m_maxrevid = overview.Max(x => x.orderID);
                    if (overview.Count == 1 && overview[0].orderID == 0)
                    {
                        m_revinfoComplete = true;
                        if (Running)
                        {
                            Running = false;
                        }
                        return;
                    }

                    // Only entries with flags or notes are applied, matched on gruppe and bmz
                    // alone; their flags replace the item's flags rather than being appended.
                    foreach (JSONRevisionOverviewElement ovele in overview.Where(x => (x.Flags.Length > 0) || x.Notes).ToList())
                    {
                        OverviewGruppe _gruppe = Gruppen.Where(x => ovele.gruppe == x.Gruppe && ovele.bmz == x.BMZ).FirstOrDefault();
                        if (_gruppe != null)
                        {
                            if (ovele.melder == 0)
                            {
                                _gruppe.SettedFlags = ovele.Flags;
                                _gruppe.HasNote = ovele.Notes;
                            }
                            else
                            {
                                OverviewMelder _mItem = _gruppe.MelderListe.Where(x => x.Melder == ovele.melder).FirstOrDefault();
                                if (_mItem != null)
                                {
                                    _mItem.SettedFlags = ovele.Flags;
                                    _mItem.HasNote = ovele.Notes;
                                }
                            }
                        }
                    }

                    // A batch under the 100 requested is the last one, for example 37 entries; a
                    // full batch leaves Running unchanged so a later call continues from
                    // m_maxrevid.
                    if (overview.Count < 100)
                    {
                        m_revinfoComplete = true;
                        if (Running)
                        {
                            Running = false;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Returns the same array when addflag is 0; otherwise a new array one longer with addflag
        /// at the end, so [3,5] plus 7 gives [3,5,7]. BlockCopy counts bytes, hence the
        /// multiplication by sizeof(int).
        /// </summary>
        private int[] getNewSettedFlags(int[] _old, int addflag)
        {
            if (addflag == 0)
            {
                return _old;
            }

            int[] _newflags = new int[_old.Length + 1];
            Buffer.BlockCopy(_old, 0, _newflags, 0, _old.Length * sizeof(int));
            _newflags[_newflags.Length - 1] = addflag;
            return _newflags;
        }

        public bool IsLoading { get; set; }

        /// <summary>
        /// Same ceiling division as for paging: 25 groups give (25+9)/10 = 3 pages, and page index
        /// 2 shows groups 20 to 24. PageText is refreshed before the check that skips rebuilding an
        /// unchanged full page of 10 or 11 groups.
        /// </summary>
        public void UpdateShownGruppen()
        {
            IsLoading = true;
            this.PageText = (m_page + 1) + "/" + ((Gruppen.Count + ITEMS_PER_PAGE - 1) / ITEMS_PER_PAGE);

            if (m_lastpage == m_page && (ShownGruppen.Count == ITEMS_PER_PAGE || ShownGruppen.Count == ITEMS_PER_PAGE + 1))
            {
                return;
            }
            else
            {
                ShownGruppen.Clear();
                for (int i = m_page * ITEMS_PER_PAGE; i < Math.Min(Gruppen.Count, ((m_page + 1) * ITEMS_PER_PAGE)); i++)
                {
                    ShownGruppen.Add(Gruppen[i]);
                }
            }

            m_lastpage = m_page;
            IsLoading = false;
        }

        /// <summary>
        /// The page comes from the group's index; index 23 gives page 2. Nothing changes when no
        /// group has the item's BMZ and Gruppe.
        /// </summary>
        public void ShowItemPage(EventInfo _item)
        {
            OverviewGruppe _group = Gruppen.FirstOrDefault(x => (x.BMZ == _item.BMZ && x.Gruppe == _item.Gruppe));
            if (_group != null)
            {
                int _index = Gruppen.IndexOf(_group);
                m_page = (_index / ITEMS_PER_PAGE);
                UpdateShownGruppen();
            }
        }

        /// <summary>
        /// Searches only ShownGruppen, so without _setpage a group on another page yields an empty
        /// container. A Melder info expands the group and selects the Melder, with Child set to it,
        /// or to null if the group lacks it; otherwise the group is selected and Child is the
        /// group's ScrollToItem.
        /// </summary>
        public OverViewScrollToContainer SelectItem(EventInfo _info, bool _setpage)
        {
            if (_setpage)
            {
                ShowItemPage(_info);
            }

            OverViewScrollToContainer _result = new OverViewScrollToContainer();
            OverviewGruppe _group = ShownGruppen.FirstOrDefault(x => (x.BaseItem.Gruppe == _info.Gruppe && x.BaseItem.BMZ == _info.BMZ));
            if (_group != null)
            {
                _result.Group = _group;
                _result.Child = _group.ScrollToItem;

                if (_info.Melder != 0)
                {
                    OverviewMelder _melder = _group.getSubItem(_info);
                    if (_melder != null)
                    {
                        _group.Expand();
                        this.ElementClicked(_melder);
                    }

                    _result.Child = _melder;
                }
                else
                {
                    this.ElementClicked(_group);
                }
            }

            return _result;
        }

        public IOverViewCell SelectedItem
        {
            get
            {
                return m_selectedItem;
            }
        }

        /// <summary>
        /// Clicking the current selection does nothing. _element must not be null, since it becomes
        /// the selection and its IsSelected is set. Every item in OberservableRevisionItems is cast
        /// to RevItemElement and given the clicked BMZ, group, Melder and TypDB.
        /// </summary>
        public void ElementClicked(IOverViewCell _element)
        {
            if (m_selectedItem != _element)
            {
                if (m_selectedItem != null)
                {
                    m_selectedItem.IsSelected = false;
                }

                m_selectedItem = _element;
                m_selectedItem.IsSelected = true;

                m_proj.AlarmModel.RestartCountdown();
                m_proj.AlarmModel.SelectEvent(m_selectedItem.BaseItem);

                this.m_proj.Api.OberservableRevisionItems.Items.All(c =>
                {
                    ((c as RevItemElement)).SelectBMZGruppeMelder(_element.BMZ, (int)_element.Gruppe, _element.Melder, _element.BaseItem.TypDB);
                    return true;
                });

            }
        }

        #endregion

    }

    /// <summary>
    /// Returned by SelectItem to tell the view which group and which child to scroll to; both stay
    /// null when the group is not on the shown page.
    /// </summary>
    public class OverViewScrollToContainer
    {
        public IOverViewCell Group { get; set; }
        public IOverViewCell Child { get; set; }



    }



}
