/*
 * Models one group row of an overview list together with its detector rows, as an observable
 * collection so that bound views see rows appear and disappear. MelderListe holds every known
 * child row, while the collection itself holds only what is shown: a zero-height placeholder row
 * while collapsed, or the placeholder plus every child once expanded. Toggle, Expand and AddItem
 * keep the two in step through the shared m_collapsed flag. Setters raise PropertyChanged for the
 * image and colour properties whose getters derive icons from selection, test mode, check
 * progress, flags and notes.
 */
using ZenteRen;
using ZenteRen.Api;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;
using Rg.Plugins.Popup.Pages;
using SignaturePad.Forms;
using SQLite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using Uri = System.Uri;
using Xamarin.Forms;
using XamarinTest;
using XamarinTest.Controls;

namespace ZenteRen
{
    [System.Diagnostics.DebuggerDisplay("{DebStr}")]
    public class OverviewGruppe : ObservableCollection<OverviewMelder>, IOverViewCell, IRevItem
    {
        /// <summary>
        /// Owner that receives click notifications and supplies Project.Api for OperatorSymbol;
        /// only the first constructor sets it.
        /// </summary>
        OverView m_parent;
        /// <summary>
        /// Placeholder child built from a null event and exposed through ScrollToItem. While
        /// collapsed it is the only row in the collection, so the group is never empty in the view.
        /// </summary>
        OverviewMelder m_scrollToItem;
        bool m_boTestModeAktiv;
        bool m_isSelected;
        bool m_ZoneDet0EventReceived;
        double m_checkPercent;
        bool m_testModeActive;
        int[] m_settedFlags;
        int m_noteID;
        string m_note;
        bool m_hasNote;
        bool m_boRevFeuer;
        bool m_revFeuer;
        bool m_controlActivated;

        public int BMZ { get { return BaseItem.BMZ; } }
        public uint Gruppe { get { return BaseItem.Gruppe; } }
        /// <summary>
        /// A group row has no detector number of its own, so it reports 0.
        /// </summary>
        public int Melder { get { return 0; } }
        /// <summary>
        /// The cast to ushort keeps only the low 16 bits before widening to int; OperatorSymbol
        /// compares this value with DeviceType members.
        /// </summary>
        public int Typ { get { return (ushort)BaseItem.Typ; } }
        public string MediaKey { get { return BaseItem.MediaKey; } }
        public string Text { get; }
        /// <summary>
        /// Every known child row, shown or not; the collection itself holds only the visible
        /// subset.
        /// </summary>
        public List<OverviewMelder> MelderListe { get; set; } // enthält aktuell bekannte Melder

        public EventInfo BaseItem { get; set; }
        public Command<OverviewGruppe> RefreshItemsCommand { get; set; }
        public bool boInTestModeGeschaltetErwarteBestaetigung { get; set; }
        /// <summary>
        /// Groups start collapsed. This flag decides whether AddItem also shows a new child and
        /// which arrow ImgSource returns.
        /// </summary>
        bool m_collapsed = true;
        public OverviewMelder ScrollToItem { get { return m_scrollToItem; } }
        public override String ToString()
        {
            return DebStr;
        }

        /// <summary>
        /// Builds a collapsed group. The command routes to the same toggle logic as Toggle, the
        /// flag array starts empty so HasFlags is false, and the placeholder is added as the only
        /// visible row.
        /// </summary>
        public OverviewGruppe(OverView _parent, EventInfo _ev)
        {
            RefreshItemsCommand = new Command<OverviewGruppe>(item => { ExecuteRefreshItemsCommand(); });
            MelderListe = new List<OverviewMelder>();
            BaseItem = _ev;
            m_parent = _parent;
            m_settedFlags = new int[0];
            m_scrollToItem = new OverviewMelder(null, null);
            Text = _ev.SummaryText;
            Add(m_scrollToItem);
        }

        /// <summary>
        /// Only MelderListe and BaseItem are set here. No parent, command or placeholder row is
        /// created, and the collection starts empty.
        /// </summary>
        public OverviewGruppe(ServerBoxOverviewElement _sve)
        {
            MelderListe = new List<OverviewMelder>();
            BaseItem = new EventInfoDetail(_sve);
        }

        public void Toggle()
        {
            ExecuteRefreshItemsCommand();
        }

        /// <summary>
        /// Expanding or collapsing happens only when the group is already selected, so a tap on an
        /// unselected group leaves m_collapsed unchanged. The parent is told of the click in both
        /// cases, after the collection has changed.
        /// </summary>
        void ExecuteRefreshItemsCommand()
        {
            if (IsSelected)
            {
                m_collapsed = !m_collapsed;
                if (m_collapsed)
                {
                    // Clear removes every visible row including the placeholder, so the
                    // placeholder is added back to stay the single row.
                    Clear();
                    Add(m_scrollToItem);
                }
                else if (MelderListe != null)
                {
                    // The placeholder is still in the collection, so the children are appended
                    // after it.
                    foreach (OverviewMelder _om in MelderListe)
                    {
                        Add(_om);
                    }
                }
            }
            m_parent.ElementClicked(this);
            // ImgSource depends on m_collapsed, so the arrow icon is refreshed after every click.
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("ImgSource"));
        }

        /// <summary>
        /// The child is always recorded, but it enters the visible collection only while the group
        /// is expanded; a later expand adds it from MelderListe. ImgSource is notified because the
        /// first child turns the transparent image into an arrow.
        /// </summary>
        public void AddItem(OverviewMelder _newitem)
        {
            MelderListe.Add(_newitem);
            if (!m_collapsed)
                Add(_newitem);
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("ImgSource"));
        }

        /// <summary>
        /// Opens the group without toggling and without notifying the parent. Calling it on an
        /// already expanded group does nothing, so children are not added twice.
        /// </summary>
        public void Expand()
        {
            if (m_collapsed)
            {
                m_collapsed = false;
                if (MelderListe != null)
                {
                    foreach (OverviewMelder _om in MelderListe)
                    {
                        Add(_om);
                    }
                }
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("ImgSource"));
            }
        }

        /// <summary>
        /// Finds a child by BMZ, group and detector number, ignoring type and text, and returns
        /// null when none matches. Only MelderListe is searched, so the placeholder, which has no
        /// BaseItem, is never read.
        /// </summary>
        public OverviewMelder getSubItem(EventInfo _baseinfo)
        {
            return MelderListe.FirstOrDefault(x => (x.BaseItem.BMZ == _baseinfo.BMZ) && (x.BaseItem.Gruppe == _baseinfo.Gruppe) && (x.BaseItem.Melder == _baseinfo.Melder));
        }

        /// <summary>
        /// Setting this also sets TestModeActive, whose change notifies OperatorSymbol. The two
        /// stay equal as long as TestModeActive is not set directly.
        /// </summary>
        public bool boTestModeAktiv
        {
            get
            {
                return m_boTestModeAktiv;
            }
            set
            {
                if (m_boTestModeAktiv != value)
                {
                    m_boTestModeAktiv = value;
                    TestModeActive = m_boTestModeAktiv;
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("boTestModeAktiv"));
                }
            }
        }

        /// <summary>
        /// No children gives a transparent image; otherwise the arrow shows the collapsed or
        /// expanded state.
        /// </summary>
        public ImageSource ImgSource
        {
            get
            {
                if (MelderListe.Count == 0) return App.GetResourceIMG("alltransp.png");
                if (m_collapsed) return App.GetResourceIMG("arrowhead_up.png");
                return App.GetResourceIMG("arrowhead_down.png");
            }
        }

        /// <summary>
        /// Only BackgroundColor is notified, since it is the derived value that reads this flag.
        /// </summary>
        public bool IsSelected
        {
            get { return m_isSelected; }
            set
            {
                if (m_isSelected != value)
                {
                    m_isSelected = value;
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("BackgroundColor"));
                }
            }
        }

        public Xamarin.Forms.Color BackgroundColor
        {
            get
            {
                if (IsSelected) return IrasColors.AktivesListElement;
                return IrasColors.InaktivesListElementHeader;
            }
        }

        public bool ZoneDet0EventReceived
        {
            get { return m_ZoneDet0EventReceived; }
            set
            {
                if (value != m_ZoneDet0EventReceived)
                {
                    m_ZoneDet0EventReceived = value;
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(ImgCheckSymbol)));
                }
            }
        }

        public double CheckPercent
        {
            get { return m_checkPercent; }
            set
            {
                if (value != m_checkPercent)
                {
                    m_checkPercent = value;
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(ImgCheckSymbol)));
                }
            }
        }

        /// <summary>
        /// The bands are checked in order and the first match wins: ZoneDet0EventReceived or
        /// exactly 100 gives storage_5, then strictly greater than 75, 50, 25 and 0. For example,
        /// 60 gives storage_3, 25 gives storage_1, and 0 or a negative value gives the transparent
        /// image.
        /// </summary>
        public ImageSource ImgCheckSymbol
        {
            get
            {
                if (ZoneDet0EventReceived || CheckPercent == 100) return App.GetResourceIMG("storage_5.png");
                if (CheckPercent > 75) return App.GetResourceIMG("storage_4.png");
                if (CheckPercent > 50) return App.GetResourceIMG("storage_3.png");
                if (CheckPercent > 25) return App.GetResourceIMG("storage_2.png");
                if (CheckPercent > 0) return App.GetResourceIMG("storage_1.png");
                return App.GetResourceIMG("alltransp.png");
            }
        }

        public bool TestModeActive
        {
            get { return m_testModeActive; }
            set
            {
                if (value != m_testModeActive)
                {
                    m_testModeActive = value;
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(OperatorSymbol)));
                }
            }
        }

        /// <summary>
        /// Applies only when the project's Api has _boIsWartungsBox set. Device types other than
        /// DEV_AE and DEV_ANYTYPE show an operator icon, dimmed while TestModeActive is set, and
        /// DEV_AE shows the control icon while ControlActivated is set; everything else is
        /// transparent. Reading this property requires m_parent.
        /// </summary>
        public ImageSource OperatorSymbol
        {
            get
            {
                if (m_parent.Project.Api._boIsWartungsBox && (Typ != (int)DeviceType.DEV_AE) && (Typ != (int)DeviceType.DEV_ANYTYPE))
                {
                    if (TestModeActive) return App.GetResourceIMG("operatorDis2.png");
                    return App.GetResourceIMG("operator2.png");
                }
                else if (m_parent.Project.Api._boIsWartungsBox && (Typ == (int)DeviceType.DEV_AE) && ControlActivated)
                {
                    return App.GetResourceIMG("Steuerungen_gelb_.png");
                }
                return App.GetResourceIMG("alltransp.png");

            }
        }

        /// <summary>
        /// The comparison is by reference: assigning a new array with the same contents still
        /// notifies, while changing elements of the current array raises nothing.
        /// </summary>
        public int[] SettedFlags
        {
            get { return m_settedFlags; }
            set
            {
                if (value != m_settedFlags)
                {
                    m_settedFlags = value;
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(HasFlags)));
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(ImgNoteSymbol)));
                }
            }
        }

        public bool HasFlags
        {
            get { return m_settedFlags.Length > 0; }
        }

        /// <summary>
        /// A changed ID marks the note as cached, and nothing in this class resets NoteIsCached to
        /// false. Setting the same ID again leaves the flag as it is.
        /// </summary>
        public int NoteID
        {
            get
            {
                return m_noteID;
            }
            set
            {
                if (value != m_noteID)
                {
                    m_noteID = value;
                    NoteIsCached = true;
                }
            }
        }

        /// <summary>
        /// HasNote follows the text: null or empty means no note, while any other string, even
        /// whitespace, counts as one.
        /// </summary>
        public string Note
        {
            get
            {
                return m_note;
            }
            set
            {
                if (value != m_note)
                {
                    m_note = value;
                    HasNote = (m_note != "") && (m_note != null);
                }
            }
        }

        public bool NoteIsCached { get; set; }

        public bool HasNote
        {
            get
            {
                return m_hasNote;
            }
            set
            {
                if (value != m_hasNote)
                {
                    m_hasNote = value;
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(HasNote)));
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(ImgNoteSymbol)));
                }
            }
        }

        /// <summary>
        /// Flags take precedence over a note, and the overflow icon is the fallback when neither is
        /// present.
        /// </summary>
        public ImageSource ImgNoteSymbol
        {
            get
            {
                if (HasFlags) return App.GetResourceIMG("ic_action_warning_dark.png");
                if (HasNote) return App.GetResourceIMG("ic_action_about_dark.png");
                return App.GetResourceIMG("ic_action_overflow.png");
            }
        }

        /// <summary>
        /// Mirrors the value into RevFeuer, so setting this raises notifications for both
        /// properties.
        /// </summary>
        public bool boRevFeuer
        {
            get
            {
                return m_boRevFeuer;
            }
            set
            {
                if (m_boRevFeuer != value)
                {
                    m_boRevFeuer = value;
                    RevFeuer = m_boRevFeuer;
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(boRevFeuer)));
                }
            }
        }

        public bool RevFeuer
        {
            get { return m_revFeuer; }
            set
            {
                if (value != m_revFeuer)
                {
                    m_revFeuer = value;
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(RevFeuer)));
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(ImgCheckSymbol)));
                }
            }
        }

        public bool ControlActivated
        {
            get { return m_controlActivated; }
            set
            {
                if (value != m_controlActivated)
                {
                    m_controlActivated = value;
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(ControlActivated)));
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(OperatorSymbol)));
                }
            }
        }

        /// <summary>
        /// Used by DebuggerDisplay and ToString. A collapsed group 3 with five known children gives
        /// "Gruppe 3 [5]-", and the same group expanded ends in "+".
        /// </summary>
        public string DebStr
        {
            get
            {
                return "Gruppe " + Gruppe.ToString() + " [" + MelderListe.Count.ToString() + "]" + (m_collapsed ? "-" : "+");
            }
        }
    }
}
