/*
 * Models one detector row inside an overview group or, when built from a null event, the
 * zero-height placeholder row that the group keeps while collapsed. Identity properties read
 * through to BaseItem. Setters raise PropertyChanged both for themselves and for the icon and
 * colour properties computed from them, so a bound cell redraws when flags, notes, selection or
 * check state change. A tap runs ItemSelectedCommand, which hands the row to the parent overview.
 */
using ZenteRen;
using ZenteRen.Api;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Uri = System.Uri;
using Xamarin.Forms;
using XamarinTest;
using XamarinTest.Controls;

namespace ZenteRen
{
    [System.Diagnostics.DebuggerDisplay("{DebStr}")]
    public class OverviewMelder : INotifyPropertyChanged, IOverViewCell, IRevItem
    {
        /// <summary>
        /// True only for the placeholder created from a null event; it gates Height, IsSelected,
        /// BackgroundColor and DebStr.
        /// </summary>
        bool m_isscrolltoitem;
        OverView m_parent;
        bool m_isSelected;
        bool m_boTestModeAktiv;
        int[] m_settedFlags;
        int m_noteID;
        string m_note;
        bool m_hasNote;
        bool m_boRevFeuer;
        bool m_revFeuer;
        bool m_controlActivated;
        double m_checkPercent;

        public int Nr { get; set; }
        public int BMZ { get { return BaseItem.BMZ; } }
        public uint Gruppe { get { return BaseItem.Gruppe; } }
        public int Melder { get { return BaseItem.Melder; } }
        /// <summary>
        /// Same 16-bit truncation as in the group: the ushort cast happens before widening to int.
        /// </summary>
        public int Typ { get { return (ushort)BaseItem.Typ; } }
        public string MediaKey { get { return BaseItem.MediaKey; } }
        public EventInfo BaseItem { get; set; }

        public Command<OverviewMelder> ItemSelectedCommand { get; set; }

        public string Text { get; set; }

        public bool boInTestModeGeschaltetErwarteBestaetigung { get; set; }
        /// <summary>
        /// Plain auto-properties: changing them raises no PropertyChanged, unlike the notifying
        /// setters below.
        /// </summary>
        public bool ZoneDet0EventReceived { get; set; }
        public bool TestModeActive { get; set; }


        /// <summary>
        /// A null event yields the placeholder, which gets no parent, command or BaseItem, so only
        /// members that check m_isscrolltoitem or m_parent give a result on it. The flag array is
        /// created first for both kinds, so HasFlags can always read it.
        /// </summary>
        public OverviewMelder(OverView _parent, EventInfo _ev)
        {
            m_settedFlags = new int[0];
            if (_ev == null)
            {
                m_isscrolltoitem = true;
                Text = "scrollto";
            }
            else
            {
                m_isscrolltoitem = false;
                ItemSelectedCommand = new Command<OverviewMelder>(item =>
                {
                    ExecuteItemSelectedCommand();
                });
                m_parent = _parent;
                Text = _ev.SummaryText;
                BaseItem = _ev;
            }
        }

        /// <summary>
        /// The placeholder's zero height keeps it invisible in the list while it still holds a
        /// position; ordinary rows use the shared cell height.
        /// </summary>
        public GridLength Height
        {
            get
            {
                if (m_isscrolltoitem) return new GridLength(0, GridUnitType.Absolute);
                return new GridLength(Sizes.EventListCellHeight, GridUnitType.Absolute);
            }
        }

        public override String ToString()
        {
            return DebStr;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Unlike the group, this setter does not mirror the value into TestModeActive.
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
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("boTestModeAktiv"));
                }
            }
        }

        /// <summary>
        /// Compared by reference, as in the group: a new array notifies even with equal contents,
        /// and in-place edits do not.
        /// </summary>
        public int[] SettedFlags
        {
            get { return m_settedFlags; }
            set
            {
                if (value != m_settedFlags)
                {
                    m_settedFlags = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HasFlags"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ImgNoteSymbol"));
                }
            }
        }

        public bool HasFlags
        {
            get { return m_settedFlags.Length > 0; }
        }

        public bool NoteIsCached { get; set; }

        /// <summary>
        /// A changed ID marks the note as cached; the flag is never cleared in this class.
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
        /// Null or empty text clears HasNote, and any other string sets it.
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
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HasNote"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ImgNoteSymbol"));
                }
            }
        }

        /// <summary>
        /// Selection is ignored on the placeholder, so it keeps its white background.
        /// </summary>
        public bool IsSelected
        {
            get { return m_isSelected; }
            set
            {
                if (!m_isscrolltoitem)
                {
                    if (m_isSelected != value)
                    {
                        m_isSelected = value;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BackgroundColor"));
                    }
                }
            }
        }

        /// <summary>
        /// Setting this also sets RevFeuer, which in turn notifies ImgCheckSymbol.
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
                    RevFeuer = boRevFeuer;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("boRevFeuer"));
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
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RevFeuer"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ImgCheckSymbol"));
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
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ControlActivated"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("OperatorSymbol"));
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
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ImgCheckSymbol"));
                }
            }
        }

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
        /// RevFeuer outranks progress. Any nonzero CheckPercent, even a negative one, shows the
        /// accept icon, and exactly 0 shows nothing.
        /// </summary>
        public ImageSource ImgCheckSymbol
        {
            get
            {
                if (RevFeuer) return App.GetResourceIMG("firewall.png");
                if (CheckPercent != 0) return App.GetResourceIMG("ic_action_accept.png");
                return App.GetResourceIMG("alltransp.png");
            }
        }

        /// <summary>
        /// The null-parent check makes the placeholder return the transparent image. Otherwise only
        /// a DEV_AE row with ControlActivated set, on a project whose Api has _boIsWartungsBox set,
        /// shows the control icon.
        /// </summary>
        public ImageSource OperatorSymbol
        {
            get
            {
                if ((m_parent != null) && m_parent.Project.Api._boIsWartungsBox && (Typ == (int)DeviceType.DEV_AE) && ControlActivated)
                {
                    return App.GetResourceIMG("Steuerungen_gelb_.png");
                }
                return App.GetResourceIMG("alltransp.png");
            }
        }

        /// <summary>
        /// The placeholder is checked first, so its colour stays white whatever IsSelected holds.
        /// </summary>
        public Color BackgroundColor
        {
            get
            {
                if (m_isscrolltoitem) return Color.White;
                if (IsSelected) return IrasColors.AktivesListElement;
                return IrasColors.InaktivesListElementNonHeader;
            }
        }

        /// <summary>
        /// Forwards the row to the parent. The command exists only on non-placeholder rows, whose
        /// m_parent comes from the constructor argument.
        /// </summary>
        void ExecuteItemSelectedCommand()
        {
            m_parent.ElementClicked(this);
        }

        /// <summary>
        /// Gives "Scrollto" for the placeholder and otherwise the group and detector numbers, for
        /// example "3/12".
        /// </summary>
        public string DebStr
        {
            get
            {
                if (m_isscrolltoitem) return "Scrollto";
                return Gruppe.ToString() + "/" + Melder.ToString();
            }

        }
    }

}
