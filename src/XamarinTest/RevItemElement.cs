/*
 * Wraps one JSONRevisionEvent as a bindable row model for the revision list. The constructor
 * copies the event's fields into plain properties once, and derived properties turn them into
 * display text, row height, background colour and icon sources. Mutable state lives in the m_
 * fields. Each of their setters raises PropertyChanged only when the value differs, and it names
 * the derived properties a bound cell must re-read, so a view refreshes icons and colour without
 * being rebuilt. Marking is driven from outside through SelectBMZGruppeMelder, which toggles the
 * private IsMarked flag and with it BackgroundColor.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using Xamarin.Forms;
using ZenteRen.Api;
using ZenteRen.IrasBasicCommon.Utility;
using ZenteRen;

using ZenteRen.Db;



namespace XamarinTest
{
    /// <summary>
    /// The debugger shows Debdisp: for ID 42, incoming, BMZ 3, Gruppe 5 and Melder 12 it reads
    /// "[42]+3-5/12".
    /// </summary>
    [DebuggerDisplay("{Debdisp}")]
    public class RevItemElement : INotifyPropertyChanged,I_ID

    {
        private bool m_isMarked = false;
        /// <summary>
        /// Kept so later code can reach event fields that are not copied into properties, such as
        /// typ and mapKey.
        /// </summary>
        private JSONRevisionEvent m_baseitem;
        /// <summary>
        /// May be null when the event arrived without flags; HasFlags treats null the same as an
        /// empty array.
        /// </summary>
        private int[] m_settedFlags;
        private bool m_hasNote;
        private string m_foxtagstatus;
        private string m_foxtagErrorText;
        /// <summary>
        /// True for incoming events; it is set once in the constructor from isOutGoing and raises
        /// no change notice.
        /// </summary>
        public bool Comming { get; set; }
        public string Typ { get; set; }
        public string Date { get; set; }
        public string Text { get; set; }
        public bool HasRouteCard { get; set; }
        public int BMZ { get; set; }
        public uint Gruppe { get; set; }
        public int Melder { get; set; }
        public int ID { get; set; }



        public event PropertyChangedEventHandler PropertyChanged;


        public string Debdisp
        {
            get
            {
                return "[" + this.ID.ToString() + "]" + (this.Comming ? "+" : "-") + this.BMZ.ToString() + "-" + this.Gruppe.ToString() + "/" + this.Melder.ToString();
            }
        }

        /// <summary>
        /// The plain properties are snapshots, so changing _item afterwards does not update them.
        /// Typ and Text are never null after construction, while Date and the Fox tag values may
        /// be.
        /// </summary>
        public RevItemElement(JSONRevisionEvent _item)
        {

            m_baseitem = _item;

            // Only the exact string "0" counts as incoming; null or any other value makes the
            // event outgoing.
            this.Comming = _item.isOutGoing == "0";
            this.Date = _item.dateTime;
            this.Typ = _item.eventCodeName == null ? string.Empty : _item.eventCodeName;
            this.Text = _item.text == null ? string.Empty : _item.text.Trim();
            this.m_settedFlags = _item.setedFlags;


            this.Gruppe = _item.gruppe;
            this.Melder = _item.melder;
            this.BMZ = _item.bmzNr;
            this.HasRouteCard = !String.IsNullOrEmpty(_item.mapKey);
            this.ID = _item.id;
            // These assignments go through the setters, but no handler can be subscribed yet
            // inside the constructor, so no event is raised here.
            this.FoxTagStatus = _item.FoxTagState;
            this.FoxTagErrorText = _item.FoxTagErrorText;



        }

        public JSONRevisionEvent Baseitem
        {
            get
            {
                return m_baseitem;
            }
        }
        /// <summary>
        /// Estimated row height, bound by the list cell's RowDefinition: 15 plus 20 for each line
        /// of up to 30 characters and 40 for each longer one. Example: "Alarm\n" followed by a
        /// 35-character line gives 15 + 20 + 40 = 75. Empty text still splits into one empty line,
        /// giving 35.
        /// </summary>
        public double Height
        {
            get
            {
                string[] lines = Text.Split('\n');
                int totalHeight = 15;
                for (int i = 0; i < lines.Length; i++)
                {
                    if (lines[i].Length > 30)
                    {
                        totalHeight += 40;
                    }
                    else
                    {
                        totalHeight += 20;
                    }
                }
                return totalHeight;
            }


        }
        /// <summary>
        /// Recomputed on every read. IsMarked's setter raises the change notice that makes the
        /// bound grid read it again.
        /// </summary>
        public Xamarin.Forms.Color BackgroundColor
        {
            get
            {
                if (this.IsMarked)
                {
                    return IrasColors.ListItemBackgroundHighlight;
                }
                return IrasColors.ListItemBackground;
            }

        }
        /// <summary>
        /// Assigning a different array reference notifies HasFlags and ImgNoteSymbol. Filling the
        /// same array in place raises nothing.
        /// </summary>
        public int[] SettedFlags
        {
            get
            {
                return m_settedFlags;
            }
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


        /// <summary>
        /// Any flag outranks a note in ImgNoteSymbol. An event sent without setedFlags has none.
        /// </summary>
        public bool HasFlags { get { return this.m_settedFlags != null && this.m_settedFlags.Length > 0; } }


        public bool HasNote
        {
            get
            {
                return this.m_hasNote;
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
        /// Compared case-sensitively, both in ImgFoxSymbol and in the cell's Fox tag tap handler.
        /// </summary>
        public string FoxTagStatus
        {
            get
            {
                return this.m_foxtagstatus;
            }
            set
            {
                if (value != m_foxtagstatus)
                {
                    m_foxtagstatus = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ImgFoxSymbol"));
                }

            }
        }
        public string FoxTagErrorText
        {
            get
            {
                return this.m_foxtagErrorText;
            }
            set
            {
                if (value != m_foxtagErrorText)
                {
                    m_foxtagErrorText = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FoxTagErrorText"));
                }
            }
        }
        /// <summary>
        /// Private, so from outside it changes only through SelectBMZGruppeMelder.
        /// </summary>
        private bool IsMarked
        {
            get
            {
                return this.m_isMarked;
            }
            set
            {
                if (value != m_isMarked)
                {
                    m_isMarked = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BackgroundColor"));

                }

            }
        }

        /// <summary>
        /// Marks the row when typ matches, Gruppe matches exactly, and BMZ and Melder each either
        /// match or are passed as 0, which acts as a wildcard. Example: (0, 5, 0, t) marks every
        /// type-t event of group 5 with any BMZ and Melder. Every call also unmarks rows that no
        /// longer fit.
        /// </summary>
        public void SelectBMZGruppeMelder(int _bmz, int _gruppe, int _melder, int _typ)
        {
            this.IsMarked = (_typ == this.m_baseitem.typ && (_bmz == this.BMZ || _bmz == 0) && (_gruppe == this.Gruppe) && (_melder == this.Melder || _melder == 0));

        }

        /// <summary>
        /// BMZ 0 is left out of the text: BMZ 3, Gruppe 5 and Melder 12 give "3-5/12", while BMZ 0
        /// gives "5/12".
        /// </summary>
        public string GruppeMelderText
        {
            get
            {
                return ((this.BMZ != 0) ? this.BMZ.ToString() + "-" : "") + this.Gruppe.ToString() + "/" + this.Melder.ToString();
            }
        }
        public Xamarin.Forms.ImageSource ImgComming
        {
            get
            {
                if (Comming)
                    return App.GetResourceIMG("come.png");
                else
                    return App.GetResourceIMG("go.png");
            }
        }
        /// <summary>
        /// Only DEV_AE events show the control image; every other type shows the detector image.
        /// </summary>
        public Xamarin.Forms.ImageSource ImgType
        {
            get
            {
                if (m_baseitem.typ != (int)DeviceType.DEV_AE)
                    return App.GetResourceIMG("Autom_Melder_grau_.png");
                return App.GetResourceIMG("Steuerungen_grau_.png");
            }
        }

        /// <summary>
        /// Icons that do not apply use a transparent image, which keeps the icon slot in place. The
        /// constructor never sets HasNote, so the note icon appears only after a caller sets it.
        /// </summary>
        public Xamarin.Forms.ImageSource ImgNoteSymbol
        {
            get
            {
                if (HasFlags)
                {
                    return App.GetResourceIMG("ic_action_warning.png");
                }
                else if (HasNote)
                {
                    return App.GetResourceIMG("ic_action_about.png");
                }
                return App.GetResourceIMG("alltransp.png");
            }
        }
        /// <summary>
        /// A null or unrecognised status falls through to the transparent image.
        /// </summary>
        public Xamarin.Forms.ImageSource ImgFoxSymbol
        {
            get
            {
                if (FoxTagStatus == "success")
                {
                    return App.GetResourceIMG("foxtag_check.png");
                }
                else if (FoxTagStatus == "repeat")
                {
                    return App.GetResourceIMG("foxtag.png");
                }
                else if (FoxTagStatus == "errors")
                {
                    return App.GetResourceIMG("foxtag_error.png");
                }
                return App.GetResourceIMG("alltransp.png");
            }
        }
        public Xamarin.Forms.ImageSource RouteCardSymbol
        {
            get
            {
                if (this.HasRouteCard)
                {
                    return App.GetResourceIMG("ic_action_directions.png");
                }
                return App.GetResourceIMG("alltransp.png");
            }
        }

    }
}
