/*
 * Turns event data from a fire-alarm server API into display objects and text. A server event, an
 * overview entry or a JSON detail record becomes an EventInfo or an EventInfoDetail.
 * EventInfoDetail then builds a multi-line Details text and three display lines of at most 21
 * characters from the address fields, the device type and the server-supplied text lines.
 * Assigning its Text property rebuilds Details, so the constructors set every field that text
 * reads before they assign Text. Smaller helpers map device types to German labels, format unit
 * names and hold JSON-mapped export and logo records and layer constants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Diagnostics;
using ZenteRen.Api;
using SQLite;
using Newtonsoft.Json;

namespace ZenteRen
{
    /// <summary>
    /// Maps each DeviceType to a German display label; several types share one label.
    /// </summary>
    public static class DeviceTypeToString
    {
        public static string Get(DeviceType typ)
        {
            // Many diagnostic and interface types collapse to the generic label "System". The
            // default branch also returns "System", so any value not listed, including an integer
            // cast to DeviceType that is not a defined member, still gets a label instead of an
            // exception.
            switch (typ)
            {
                case DeviceType.DEV_UE:return "ÜE";
                case DeviceType.DEV_AK: return "Akustik";
                case DeviceType.DEV_LOOP: return "Ring";
                case DeviceType.DEV_EARTH: return "Erdschluss";
                case DeviceType.DEV_NETZ: return "Netzteil";
                case DeviceType.DEV_AKKU:return "Akku";
                case DeviceType.DEV_COM: return "Kommunikation";
                case DeviceType.DEV_SYS: return "System";
                case DeviceType.DEV_UE_F: return "ÜE";
                case DeviceType.DEV_AK_F: return "Akustik";
                case DeviceType.DEV_IN: return "Eingang";
                case DeviceType.DEV_OUT: return "Ausgang";
                case DeviceType.DEV_AE: return "Steuergruppe";
                case DeviceType.DEV_NETW: return "Netzwerk";
                case DeviceType.DEV_FSD: return "Schlüsseldepot";
                case DeviceType.DEV_UE_T: return "ÜE / Tür";
                case DeviceType.DEV_BFST: return "Brandfallsteuerung";
                case DeviceType.DEV_LOESCH: return "Löschmittelsteuerung";
                case DeviceType.DEV_LINE: return "Linie";
                case DeviceType.DEV_EXT: return "Extern";
                case DeviceType.DEV_ABF: return "Anzeige/Bedienfeld";
                case DeviceType.DEV_FBF: return "FBF";
                case DeviceType.DEV_UZ: return "Unterzentrale";
                case DeviceType.DEV_FSE: return "Freischalteinrichtung";
                case DeviceType.DEV_FSD_EN: return "Schlüsseldepot";
                case DeviceType.DEV_DECKEL: return "Deckel";
                case DeviceType.DEV_OUT_A: return "Ausgang";
                case DeviceType.DEV_BLITZL: return "Blitzleuchte";
                case DeviceType.DEV_SUMMER: return "Summer";
                case DeviceType.DEV_LPT: return "Drucker";
                case DeviceType.DEV_LB: return "Löschbereich";
                case DeviceType.DEV_TUER: return "Tür";
                case DeviceType.DEV_USER: return "Benutzer";
                case DeviceType.DEV_MEM: return "Datenspeicher";
                case DeviceType.DEV_SPRK: return "Sprinkler";
                case DeviceType.DEV_MODUL: return "Modul";
                case DeviceType.DEV_MELD: return "Melder";
                case DeviceType.DEV_GRP: return "Gruppe";
                case DeviceType.DEV_BEREICH: return "Bereich";
                case DeviceType.DEV_GRPMELD: return "Gruppe";
                case DeviceType.DEV_NETZAKKU: return "Netz / Akku";
                case DeviceType.DEV_PAGER: return "Pager";
                case DeviceType.DEV_RTC: return "RTC";
                case DeviceType.DEV_HZ: return "Hauptzentrale";
                case DeviceType.DEV_ZR: return "Zentralrechner";
                case DeviceType.DEV_PRLTG: return "Primärleitung";
                case DeviceType.DEV_BMZ: return "BMZ";
                case DeviceType.DEV_NETZ_ESSER: return "Allg. Netz / BMA";
                case DeviceType.DEV_UE_ESSER: return "ÜE";
                case DeviceType.DEV_DUAL: return "Dualer Ring";
                case DeviceType.DEV_RELAY: return "Relais";
                case DeviceType.DEV_SST: return "SST";

                case DeviceType.DEV_VERZ: return "Verzögerung";
                case DeviceType.DEV_NULL: return "System";
                case DeviceType.DEV_HM: return "System";
                case DeviceType.DEV_MODBUS: return "System";
                case DeviceType.DEV_TEL: return "System";
                case DeviceType.DEV_WEB: return "System";
                case DeviceType.DEV_ADC: return "System";
                case DeviceType.DEV_SOFTWARE: return "System";
                case DeviceType.DEV_HARDWARE: return "System";
                case DeviceType.DEV_CPU: return "System";
                case DeviceType.DEV_ESPA: return "System";
                case DeviceType.DEV_SIEMENS_SYS: return "System";
                case DeviceType.DEV_SIEMENS_GRP: return "System";
                case DeviceType.DEV_MELDERBEREICH: return "System";
                case DeviceType.DEV_PBUS: return "System";
                case DeviceType.DEV_MBUS: return "System";
                case DeviceType.DEV_IBUS: return "System";
                case DeviceType.DEV_UE_NF: return "System";
                case DeviceType.DEV_RS232: return "System";
                case DeviceType.DEV_AK_DBM: return "System";
                case DeviceType.DEV_REV: return "System";
                case DeviceType.DEV_COM_EDP: return "System";
                case DeviceType.DEV_FBFTAST: return "System";
                case DeviceType.DEV_RAUCH: return "System";
                case DeviceType.DEV_DISPLAY: return "System";
                case DeviceType.DEV_MONITOR: return "System";
                case DeviceType.DEV_AREA: return "System";
                case DeviceType.DEV_RS_OUT: return "System";
                case DeviceType.DEV_SE: return "System";
                case DeviceType.DEV_BPA: return "System";
                case DeviceType.DEV_BSE: return "System";
                case DeviceType.DEV_RAL: return "System";
                case DeviceType.DEV_FM: return "System";
                case DeviceType.DEV_UEF: return "System";
                case DeviceType.DEV_PSB: return "System";
                case DeviceType.DEV_LI: return "System";
                case DeviceType.DEV_MB: return "System";
                case DeviceType.DEV_MB_OUT: return "System";
                case DeviceType.DEV_MB_IN: return "System";
                case DeviceType.DEV_PROTOCOL: return "System";
                case DeviceType.DEV_LOGO: return "System";
                case DeviceType.DEV_ADR16: return "System";
                case DeviceType.DEV_ADR32: return "System";
                case DeviceType.DEV_HOTSPOT: return "System";
                case DeviceType.DEV_P_IN: return "System";
                case DeviceType.DEV_ALORG: return "System";
                case DeviceType.DEV_CTRL: return "System";
                case DeviceType.DEV_OV: return "System";
                case DeviceType.DEV_FUSE: return "System";
                case DeviceType.DEV_SYLELIA: return "System";
                case DeviceType.DEV_COPRO: return "System";
                case DeviceType.DEV_NETD: return "System";
                case DeviceType.DEV_PARIF: return "System";
                case DeviceType.DEV_SERIF: return "System";
                case DeviceType.DEV_SI: return "System";
                case DeviceType.DEV_ERKUND: return "System";
                case DeviceType.DEV_LICENSE: return "Lizenz";
                default: return "System";
            }
        }
    }


    /// <summary>
    /// Hilffunktionen zur Ereignisbehandlung
    /// </summary>
    public class Eventutils
    {
        /// <summary>
        /// Gibt den Namen der Anlagungseinheit zurück
        /// </summary>
        internal static String GetName(int _bmz, long _zone, int _det, String _buttonname, int _typ)
        {
            // Control-group units (DEV_AE) get fixed German labels; every other type uses the
            // localized group and detector labels from Txt.
            string groupName;
            string detectorName;
            if (_typ == (int)DeviceType.DEV_AE)
            {
                groupName = "Steuergruppe";
                detectorName = "Ausgang";
            }
            else
            {
                groupName = Txt.Get(Text.Gruppe);
                detectorName = Txt.Get(Text.Melder);
            }


            // The zero tests pick the most specific level that is set. With bmz 3, zone 0 and det
            // 0 the result is the localized unit label plus " 3".
            if (_det == 0 && _zone == 0 && _bmz != 0) //Nur die BMZ ist beteiligt
                return Txt.Get(Text.BMZ) + " " + _bmz;
            
            else if (_det == 0 && _zone != 0) // Nur die Gruppe ist beteiligt
            {
                // Example: bmz 2, zone 15, det 0 gives the group label plus " 2-15"; with bmz 0 it
                // gives the group label plus " 15".
                if (_bmz != 0) 
                    return groupName  + " " + _bmz + "-" + _zone;
                else 
                    return groupName + " " + _zone;
            }

            else if (_det != 0 && _zone != 0) //Gruppe und Melder sind beteiligt
            {
                // Addresses of 128 and above use the supplied button name when there is one.
                // Otherwise they fall through to the numeric form, e.g. bmz 3, zone 12, det 5
                // gives the detector label plus " 3-12/5".
                if (_det>=128 && _buttonname!=null && _buttonname!=string.Empty)
                    return _buttonname;
                if (_bmz != 0)  // Mit BMZ: bmz-zone/det
                    return detectorName + " " + _bmz + "-" + _zone + "/" + _det;
                else            // ohne BMZ 
                    return detectorName + " " + _zone + "/" + _det;

            }
            else 
                return Txt.Get(Text.Ungueltig);
        }
    }

    /// <summary>
    /// Export format description deserialized from JSON through the JsonProperty names. The
    /// constructor fills empty defaults so a partial JSON object still yields non-null strings,
    /// apart from prefix, which stays null unless the JSON sets it.
    /// </summary>
    public class ExportOption
    {
        [JsonProperty(PropertyName = "type")]
        public string type;
        [JsonProperty(PropertyName = "extension")]
        public string extension;
        [JsonProperty(PropertyName = "description")]
        public string description;
        [JsonProperty(PropertyName = "mime")]
        public string mime;
        [JsonProperty(PropertyName = "prefix")]
        public string prefix;
        [JsonProperty(PropertyName = "filter")]
        public bool filter;

        /// <summary>
        /// Filled from the JSON key "sign"; starts as an empty list so callers can enumerate it
        /// without a null check.
        /// </summary>
        [JsonProperty(PropertyName = "sign")]
        public List<String> Signers;

        public ExportOption()
        {
            type = string.Empty;
            extension = string.Empty;
            description = string.Empty;
            mime = string.Empty;
            filter = false;
            Signers = new List<String>();
        }

        /// <summary>
        /// Only type, extension, description and mime appear; prefix, filter and the signer list
        /// are left out of this text.
        /// </summary>
        public override string ToString()
        {
            return "Type = [" + type + "], extension = [" + extension + "], description = [" + description + "], mime = [" + mime + "]";
        }
    }

    /// <summary>
    /// JSON-mapped logo record; the constructor gives empty strings and version 0 when keys are
    /// absent.
    /// </summary>
    class LogoData
    {
        [JsonProperty(PropertyName = "name")]
        public string name;
        [JsonProperty(PropertyName = "version")]
        public int version;
        [JsonProperty(PropertyName = "url")]
        public string url;
        [JsonProperty(PropertyName = "chksum")]
        public string chksum;

        public LogoData()
        {
            name = string.Empty;
            version = 0;
            url = string.Empty;
            chksum = "";
        }
    }
    class Constants
    {
        /// <summary>
        /// Layer ids 1 to 255 form the range bounded by the MIN and MAX constants; fire, fault and
        /// disable sit at its low end.
        /// </summary>
        public const int LAYER_MIN_FAT_LAYER = 1;
        public const int LAYER_FIRE = 1;
        public const int LAYER_FAULT = 2;
        public const int LAYER_DISABLE = 3;
        public const int LAYER_MAX_FAT_LAYER = 255;
        // no eventlayers in next interval:
        public const int LAYER_OVERVIEW = 2000;
        /// <summary>
        /// The 2000-series ids continue the run that starts with LAYER_OVERVIEW, and the
        /// 4096-series values sit above both ranges.
        /// </summary>
        public const int LAYER_HISTORY = 2001;
        public const int LAYER_REVISION = 2002;
        public const int LAYER_COMMON = 2003;
        public const int LAYER_DETECTOR_POLLUTION = 2004;
        public const int LAYER_UNKNOWN = 4096;
        public const int LAYER_FAT = 4097;
        public const int LAYER_FBF = 4098;
        public const int LAYER_NORA = 4099;

        public const int CONNECTION_ERROR_THRESHOLD = 3;

        public const string ERRORMESSAGE = "ErrorMessage";

    }

    //Dies ist eine Hilfsklasse
    public class helper
    {
        /// <summary>
        /// Counter shared by every caller in the process.
        /// </summary>
        public static int id = 0;
        /// <summary>
        /// Returns the current counter and then increments it, so the first call yields 0 and the
        /// next yields 1.
        /// </summary>
        public static int NextId()
        {
            return id++;
        }
    }

    /// <summary>
    /// Basisklasse für alle Ereignisse.
    /// </summary>
    [DebuggerDisplay("{EventId} {Gruppe} \\ {Melder} {SummaryText} ")]
    public class EventInfo : INotifyPropertyChanged, ICloneable
    {
        /// <summary>
        /// Backing field for SummaryText, so the setter can compare before raising PropertyChanged.
        /// </summary>
        string m_summaryText;
        private int m_DeviceAddress;
        private int m_LoopNumber;

        /// <summary>
        /// Raw event code, cast without a range check in the ServerBoxIsNewEvent constructor; Code
        /// further down is only taken from a defined value.
        /// </summary>
        public Codes eventcode;

        /// <summary>
        /// Wird beim anschauen der Ereignisdetails gesetzt
        /// </summary>
        public bool RouteCardPresent { get; set; }

        public int EventId { get; set; }
        /// <summary>
        /// Settable only inside the class hierarchy; the constructors fill it from the server event
        /// or from a source event.
        /// </summary>
        public int LayerId { get; protected set; }
        public String FirstLine { get; set; }
        
        public string SummaryText {
            get { return m_summaryText; }
            set { 
                // The event fires only when the value really changes. During construction no
                // handler is attached yet, so setting the text there raises nothing.
                if (m_summaryText != value)
                {
                    m_summaryText = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("SummaryText"));
                }
            }
        }
        
        /// <summary>
        /// Gibt den Key für die Laufkarte zurück
        /// </summary>
        public string MediaKey { get; set; }

        public string CamLink { get; set; }

        /// <summary>
        /// Gruppennummer
        /// </summary>
        public uint Gruppe { get; set; }

        /// <summary>
        /// Melderadresse 
        /// </summary>
        public int Melder { get; set; }
        /// <summary>
        /// Anlagenummer
        /// </summary>
        public int BMZ { get; set; }

        public int OrderID { get; set; }

        /// <summary>
        /// Persisted as the SQLite column "Typ". The Typ property is marked Ignore and reads and
        /// writes this integer through a UInt16 cast, so in the default unchecked context only the
        /// low 16 bits count: a stored value of 0x10005 reads back as type 5.
        /// </summary>
        [Column("Typ")]
        public int TypDB { get; set; }

        public bool DBCachedDetails { get; set; }

        /// <summary>
        /// Gibt den Meldertyp aus 
        /// </summary>
        [Ignore]
        public DeviceType Typ { get { return (DeviceType)(UInt16)TypDB; } set { TypDB = (UInt16)value; } }

        /// <summary>
        /// Gibt den Pfad der Anlagenstruktur wenn vorhanden. Wird beim einfügen in die Liste aufgefüllt
        /// </summary>
        public string PathName { get; protected set; }
        /// <summary>
        /// Notifiy is an alias with the same value as Allways. The members are numbered 0, 1 and 2,
        /// which matches the integer mapping in the private constructor.
        /// </summary>
        public enum Notificationstate_e { Allways, RevisionFilterd, Never, Notifiy = Allways};
        public Notificationstate_e Notificationstate { get; protected set; }
      
        //Baubeschreibung
        public int Loop
        {
            get
            {
                return m_LoopNumber;
            }
            set
            {
                m_LoopNumber = value;
            }
        }


        //Baubeschreibung
        public int DeviceAddress
        {
            get
            {
                return m_DeviceAddress;
            }
            set
            {
                m_DeviceAddress = value;
            }
        }

        public int NotifierBMZNumber { get; set; }

        public string AdditionalDocumentsStr { get; set; }

        public string RelDocumentsStr { get; set; }

        public string Details { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Stays code_anzahl unless the ServerBoxIsNewEvent constructor finds a defined Codes
        /// value.
        /// </summary>
        public Codes Code = Codes.code_anzahl;

        /// <summary>
        /// The copy gets a fresh id from helper.NextId instead of the source id. Notificationstate,
        /// FirstLine and the codes are not copied.
        /// </summary>
        public EventInfo(EventInfo _baseobj)
        {
            // Typ goes through its property, so the copy stores the source type in TypDB again.
            EventId = _baseobj.EventId;
            LayerId = _baseobj.LayerId;
            SummaryText = _baseobj.SummaryText;
            MediaKey = _baseobj.MediaKey;
            CamLink = _baseobj.CamLink;
            Gruppe = _baseobj.Gruppe;
            Melder = _baseobj.Melder;
            BMZ = _baseobj.BMZ;
            this.Typ = _baseobj.Typ;
            OrderID = _baseobj.OrderID;
            PathName = _baseobj.PathName;
            DeviceAddress = _baseobj.DeviceAddress;
            Loop = _baseobj.Loop;
            AdditionalDocumentsStr = _baseobj.AdditionalDocumentsStr;
            RelDocumentsStr = _baseobj.RelDocumentsStr;
            boIsCollapsed = _baseobj.boIsCollapsed;
            DBCachedDetails = _baseobj.DBCachedDetails;
            Details = _baseobj.Details;
            NotifierBMZNumber = _baseobj.NotifierBMZNumber;
            RouteCardPresent = _baseobj.RouteCardPresent;
            id= helper.NextId();
        }



        /// <summary>
        /// Passes null map key and path; the private constructor turns both into empty strings.
        /// </summary>
        public EventInfo(int eventId, int layerId, string summaryText, int notificate)
            : this(eventId, layerId, summaryText, notificate, null, null)
        {
            boIsCollapsed = true;
        }

        /// <summary>
        /// Base state for every other constructor: an any-type device, collapsed, route card
        /// present. On its own it leaves id at 0, because only the private and copy constructors
        /// draw from helper.NextId.
        /// </summary>
        public EventInfo():base()
        {
            this.Typ = DeviceType.DEV_ANYTYPE;
            this.boIsCollapsed = true;
            RouteCardPresent = true;
        }

/// <summary>
/// Konstruktor beim Element in der Übersichtsliste
/// </summary>
        public EventInfo(string buttonName, string mapKey, string pathName, int notificate, int _bmz, uint _zone, int _det) : this(0, 0, buttonName, notificate, mapKey, pathName)
        {
            // Overview entries carry no event or layer id (both 0); the button name becomes the
            // summary text and the address is set afterwards.
            BMZ = _bmz;
            Gruppe = _zone;
            Melder = _det;
            boIsCollapsed = true;
        }

        /// <summary>
        /// Every public constructor except the copy constructor reaches this one, so all of them
        /// normalize nulls and draw a new id from the shared counter.
        /// </summary>
        private EventInfo(int eventId, int layerId, string summaryText, int notificate, string mapKey, string pathName) : this()
        {
            EventId = eventId;
            LayerId = layerId;
            // Null keys and paths become empty strings, so display code can concatenate them
            // without null checks.
            MediaKey = (mapKey == null ? string.Empty : mapKey);
            PathName = (pathName == null ? string.Empty : pathName);
            SummaryText = summaryText ?? string.Empty;
            // Integer mapping: 1 gives RevisionFilterd, 2 gives Never, and 0 or any other value
            // gives Allways. Casting a Notificationstate_e back to int therefore gives the same
            // state again.
            switch (notificate)
            {
                case 1: Notificationstate = Notificationstate_e.RevisionFilterd; break;
                case 2: Notificationstate = Notificationstate_e.Never; break;
                default: Notificationstate = Notificationstate_e.Allways; break;
            }
            boIsCollapsed = true;
            id = helper.NextId();
        }

        /// <summary>
        /// The chained constructor receives the id, level, name and notification flag. The address
        /// and type are then copied from the server event.
        /// </summary>
        public EventInfo(ServerBoxIsNewEvent e):this(e.id, e.EbeneInt, e.name, e.notificate)
        {
            BMZ = e.bmz;
            Gruppe = e.gruppe;
            Melder = e.melder;
            Typ = (DeviceType)e.typ;
            // eventcode keeps the raw cast; Code is only set when the value is a defined Codes
            // member.
            eventcode = (Codes)e.eventcode;
            boIsCollapsed = true;
            // Typ is set again only for a defined device type.
            if (Enum.IsDefined(typeof(DeviceType), e.typ) == true)
            {
                Typ = (DeviceType)e.typ;
            }
            if (Enum.IsDefined(typeof(Codes), e.eventcode) == true)
            {
                Code = (Codes)e.eventcode;
            }
        }


        /// <summary>
        /// Exakte Kopie des Ereignisses
        /// </summary>
        public Object Clone()
        {
            // MemberwiseClone makes a shallow copy. Unlike the copy constructor it keeps the same
            // id and copies the PropertyChanged delegate, so handlers attached to the source also
            // see changes on the clone.
            return this.MemberwiseClone();
        }

        protected string FatObjectNrText
        {
            get
            {
                // Builds the fixed-width address shown in front of the display line; the padding
                // keeps columns aligned across events.
                StringBuilder adressStr=new StringBuilder();

                if (BMZ != 0) // Mit BMZ: bmz-zone/det
                {
                    // With a unit number, a group-only address is unpadded, e.g. "3-12". Every
                    // other case, including group 0 and detector 0, uses the padded form: unit 3,
                    // group 7, detector 5 gives " 3- 7/5 ".
                    if (Melder == 0 && Gruppe != 0)
                        adressStr.Append(BMZ.ToString() + "-" + Gruppe.ToString());
                    else
                    {
                        adressStr.Append(String.Format("{0,2}", BMZ) + "-" + String.Format("{0,2}", Gruppe) + "/" + Melder.ToString().PadRight(2));
                    }

                }
                else
                {
                    // ohne BMZ 
                    if (Melder == 0 && Gruppe != 0)
                    {
                        // Group-only without unit number: group 12 gives "   12" plus three
                        // spaces, so it is as wide as the "/nn" form.
                        adressStr.Append(String.Format("{0,5}",Gruppe) + "   ");
                    }
                    if (Melder != 0 && Gruppe != 0)
                    {
                        // Detector addresses 174 and 263 mark a line, shown as the localized line
                        // label and a four-digit group, e.g. group 42 gives ": 0042" after the
                        // label.
                        if (Melder == 174 || Melder == 263)
                        {
                            adressStr.Append(Txt.Get(Text.Ltg) + ": " + String.Format("{0:0000}", Gruppe));
                        }
                        else
                        {
                            adressStr.Append(String.Format("{0,5}", Gruppe) + "/" + Melder.ToString().PadRight(2));
                        }
                    }
                }

                // Without a unit number and with group 0 no branch appends anything, so the result
                // is empty.
                return adressStr.ToString();
            }
        }

        /// <summary>
        /// Appends the name of the first layer definition whose LayerId matches; with no match only
        /// the address and a trailing space remain. Each call queries the project API for the
        /// definitions again.
        /// </summary>
        public string FatText(IrasProject _proj)
        {
            string layertxt = string.Empty;
            foreach (EventLayer l in _proj.Api.GetEventLayerDefinitions())
            {
                if (l.LayerId == LayerId)
                {
                    layertxt = l.Name;
                    break;
                }
            }

            return FatObjectNrText + " " + layertxt;
        }

        public override String ToString()
        {
            return SummaryText;
        }

        //Fremdzugriff vermeiden für SQLData binding
        public bool boIsCollapsed;
        /// <summary>
        /// Filled from helper.NextId by the private and copy constructors; Clone keeps the source
        /// value.
        /// </summary>
        public int id;
    }


    /// <summary>
    /// Händlung der Ereignisdetails für die Detailanzeige
    /// </summary>
    public class EventInfoDetail : EventInfo
    {
        /// <summary>
        /// Date and Time stay as the server sent them; they appear in Details and feed the parsed
        /// time for the bottom display line.
        /// </summary>
        public string Date { get; private set; }
        public string Time { get; private set; }
        /// <summary>
        /// Each assignment calls updateText, which rebuilds Details from the current fields. Fields
        /// set after Text therefore do not reach Details until Text is assigned again.
        /// </summary>
        public string Text { 
            get {
                return m_text;
            }
            set 
            {
                m_text = value;
                updateText();
            }
        }

        public string FreeText { get; private set; }
        public string Category { get; private set; }
        /// <summary>
        /// Only meaningful when m_fattimeparsed is true, which the JSON constructor sets after a
        /// successful parse on API versions below 12.
        /// </summary>
        private DateTime Fattime { get; set; }

        bool m_fattimeparsed = false;

        private string m_text;
        /// <summary>
        /// Top, middle and bottom display lines taken from the server. While they are null, the
        /// FatZeile properties build their text from the address and type fields.
        /// </summary>
        private string m_fatzeileOben;
        private string m_fatzeileMitte;
        private string m_fatzeileUnten;

        public List<AddDocument> AddDocuments
        {
            get
            {
                // Parses the JSON string on each access and returns null, not an empty list, when
                // there is no string.
                List<AddDocument> Adds = null;

                if (AdditionalDocumentsStr != null && AdditionalDocumentsStr != "")
                {
                    Adds = Json.ConvertAndValidate<List<AddDocument>>(AdditionalDocumentsStr);
                }
               return Adds;
            }
        }

        public AddDocument RelDocument
        {
            get
            {
                AddDocument rel = null;

                // Same rule as AddDocuments: null or empty source text yields null, otherwise a
                // newly parsed object on each access.
                if (RelDocumentsStr != null && RelDocumentsStr != "")
                {
                    rel = Json.ConvertAndValidate<AddDocument>(RelDocumentsStr);
                }
                return rel;
            }          
        }

        /// <summary>
        /// Notification value 0 puts overview entries in the Allways state.
        /// </summary>
        public EventInfoDetail(ServerBoxOverviewElement ove):base(ove.buttonName,ove.mapKey,ove.pathName,0, ove.bmz,ove.gruppe,ove.melder)
        {
            OrderID = ove.orderID;
            Details = string.Empty;
            Loop = ove.loopnumber;
            NotifierBMZNumber = ove.NotifierBMZNumber;
            DeviceAddress = ove.deviceaddress;
            AdditionalDocumentsStr = ove.AddDocuments;
            RelDocumentsStr = ove.RelDocuments;
            // A route card counts as present whenever a map key is sent, even an empty one.
            RouteCardPresent = ove.mapKey != null;
            // The range check keeps the UInt16 cast from wrapping. Typ changes only for a defined
            // member and otherwise keeps DEV_ANYTYPE from the base constructor.
            if (ove.devicetype >= 0 && ove.devicetype <= 0xffff)
            {
                if (Enum.IsDefined(typeof(DeviceType), (UInt16)ove.devicetype))
                    Typ = (DeviceType)(UInt16)ove.devicetype;
            }
            CamLink = ove.webCamID;
            // Assigning Text here runs updateText. Date and Time are still null and FreeText is
            // not yet set, so Details holds the label line but not the link text.
            Text = " ";
            FreeText = ove.link ?? string.Empty;
        }

        public List<string> AddDocumentsStringList
        {
            get
            {
                // Collects the DocGroup of each document; when there are none the list is empty
                // rather than null.
                List<string> alist = new List<string>();
                if (AddDocuments != null)
                {
                    alist = AddDocuments.Select(x => x.DocGroup).ToList();
                }

                return alist;
            }

        }

        /// <summary>
        /// Konstruktor zum Konvertiren in eine Detailansicht
        /// </summary>
        public EventInfoDetail(EventInfo ev)
            : base(ev.EventId,ev.LayerId,ev.SummaryText, (int)ev.Notificationstate)
        {
            // The base constructor gets the state as an integer, and the mapping there restores
            // it: Never is 2 and comes back as Never. Date, Time, Category and FirstLine are not
            // taken over, and Text is never assigned, so Details stays the copied value.
            Details = ev.Details;          
            CamLink = ev.CamLink;
            MediaKey = ev.MediaKey;
            Gruppe = ev.Gruppe;
            Melder = ev.Melder;
            BMZ = ev.BMZ;
            OrderID = ev.OrderID;
            AdditionalDocumentsStr = ev.AdditionalDocumentsStr;
            RelDocumentsStr = ev.RelDocumentsStr;
            PathName = ev.PathName;
            DBCachedDetails = ev.DBCachedDetails;
            Typ = ev.Typ;
            DeviceAddress = ev.DeviceAddress;
            Loop = ev.Loop;
            NotifierBMZNumber= ev.NotifierBMZNumber;
            RouteCardPresent = ev.RouteCardPresent;
        }
    
        /// <summary>
        /// Konstruktor zum abstrahieren des Json Objektes
        /// </summary>
        public EventInfoDetail(JSONEventDetails details, ServerBoxApi _api, EventInfo _EventInfo)
            : base(0, 0, details.systemText, 0) // Die Eventliste stellt die fehlenden Werte bereit
        {
            // Records whether Text was assigned below. If it never was, updateText is called at
            // the end so Details is still built.
            bool textAssigned = false;
            EventId = _EventInfo.EventId;
            SummaryText = details.systemText;
            BMZ = _EventInfo.BMZ;
            Gruppe=_EventInfo.Gruppe;
            Melder=_EventInfo.Melder;
            Typ=_EventInfo.Typ;
            LayerId = _EventInfo.LayerId;
            // Here RouteCardPresent is first taken from the list event; it is later replaced by
            // the map-key test.
            RouteCardPresent = _EventInfo.RouteCardPresent;
      
            // Category, FirstLine, Date, Time and FreeText are set before any Text assignment
            // because updateText reads them each time Text changes.
            Category = details.eventCodeName ?? string.Empty;
            MediaKey = details.mapKey ?? string.Empty;
            PathName = details.pathName ?? string.Empty;
            FreeText = details.freeText ?? string.Empty;
            FirstLine = details.firstLine;
            CamLink = details.camLink;
            Time = details.time;
            Date = details.date;
            RelDocumentsStr = details.RelDocuments;
            AdditionalDocumentsStr = details.AddDocuments;
            Loop = details.LoopNumber;
            DeviceAddress = details.DeviceAddress;
            NotifierBMZNumber = details.NotifierBMZNumber;
            RouteCardPresent = details.mapKey != null; 

            // For API versions below 12 the address and type come as strings in the detail record
            // and replace the values taken from the list event.
            if (_api.ApiVersion < 12) // Bei neueren Boxen wird Details als fertig eingefuegter Text uebergeben
            {
                DateTime fattime;
                // Date and Time are joined with a space and parsed with the current culture. On
                // success the bottom display line can use a formatted time instead of the raw
                // strings.
                if (DateTime.TryParse(Date + " " + Time, out fattime))
                {
                    Fattime = fattime;
                    m_fattimeparsed = true;
                }
 
                uint grp;
                // Each numeric field falls back to 0 when its string does not parse.
                uint.TryParse(details.gruppe, out grp);
                Gruppe = grp;

                int det;
                int.TryParse(details.melder, out det);
                Melder = det;

                int bmz_nr;
                int.TryParse(details.bmzNr, out bmz_nr);
                BMZ = bmz_nr;

                DeviceType detTyp = DeviceType.DEV_GRPMELD;
                Enum.TryParse<DeviceType>(details.typ, out detTyp);
                Typ = detTyp;

            }

            //Codierung in Fatdisplays
            if (details.text != null && details.text.Length >= 1)
            {
                // Only the first entry is checked for null; if it is null every server line is
                // dropped and Text becomes empty.
                if (details.text[0] != null)
                {
                    for (int i = 0; i < details.text.Length; i++)
                    {
                        //Nicht abdruckbare Zeichen entfernen
                        string text = string.Empty;
                        // Characters below 32 (control characters) are removed one by one before
                        // the line is used.
                        for (int j = 0; j < details.text[i].Length; j++)
                        {
                            if (details.text[i][j] >= 32)
                            {
                                text += details.text[i][j];
                            }
                        }

                        //trim nach wie vor wichtig. EsserApi makes this.
                        if (text.Trim() != string.Empty)
                        {
                            // From API version 11 the line's position in the array picks the
                            // display field. Blank lines are skipped but keep their index, so ["",
                            // "ABC", "DEF"] leaves the top line null, the middle "ABC" and the
                            // bottom "DEF".
                            if (_api.ApiVersion >= 11)
                            {
                                switch (i)
                                {
                                    case 0: m_fatzeileOben = text.Trim(); break;
                                    case 1: m_fatzeileMitte = text.Trim(); break;
                                    case 2: m_fatzeileUnten = text.Trim(); break;
                                }
                            }

                            //für die Anzeige im Iras System 
                            if (Text != null && Text.Length > 0)
                                Text += " ";

                            // Lines are joined with single spaces, and each += reruns updateText,
                            // so Details always reflects the text gathered so far.
                            Text += text;
                            textAssigned = true;
                        }
                    }
                }
                else
                {
                    // A missing or null-headed text array still goes through the Text setter, so
                    // Details is built with an empty text part.
                    Text = string.Empty;
                    textAssigned = true;
                }
            }
            else
            {
                Text = string.Empty;
                textAssigned = true;
            }
            if (textAssigned== false)
            {
                // Covers the case where every server line was blank.
                updateText();
            }
        }

        /// <summary>
        /// Gibt die oberste Zeile im FAT zurück
        /// </summary>
        public String FatZeileOben
        {
            // Types DUAL and COM skip the stored top line here; FatZeileMitte shows it instead,
            // and this line shows their SummaryText.
            get
            {

                if (m_fatzeileOben != null && this.Typ != DeviceType.DEV_DUAL && this.Typ != DeviceType.DEV_COM)
                {
                    //Wenn es einen Text gibt, und wenn die mitgeschickten strings in die Felder passen, und wenn es keine IRAS-Systemmeldung von IRAS oder WINMAG ist
                    if (m_fatzeileOben.Length <= 11 && (this.Typ != DeviceType.DEV_IRASSYS && this.Typ != DeviceType.DEV_WBSYS))
                    {
                        // A short server text (11 characters or fewer) gets the padded address in
                        // front. Address " 3- 7/5 " plus a space plus "ALARM" gives 14 characters;
                        // anything longer is cut to the 21-character display width.
                        String line = FatObjectNrText;
                        if (! string.IsNullOrEmpty(line))
                        {
                            line += " ";
                        }

                        line += m_fatzeileOben;
                        line = line.Substring(0, Math.Min(line.Length, 21));
                        return line;
                    }
                    else
                        return m_fatzeileOben;
                }
                else
                {
                    // No usable top line: system types show their summary text, all others show
                    // address plus category cut to 21 characters.
                    StringBuilder line = new StringBuilder();

                    if (this.Typ == DeviceType.DEV_DUAL || this.Typ == DeviceType.DEV_COM
                        || this.Typ == DeviceType.DEV_IRASSYS || this.Typ == DeviceType.DEV_WBSYS)
                    {
                        line.Append(SummaryText);
                    }
                    else
                    {
                        string aboveRow = FatObjectNrText;
                        if (!string.IsNullOrEmpty(aboveRow))
                            aboveRow += " ";
                        aboveRow += Category;

                        if (aboveRow.Length > 21)
                        {
                            line.Append(aboveRow.Substring(0, 21));
                        }
                        else
                        {
                            line.Append(aboveRow);
                        }
                    }

                    return line.ToString();
                }
            }
        }


        /// <summary>
        /// Gibt die mittlere Zeile im FAT zurück
        /// </summary>

        public String FatZeileMitte
        {
            // A line sent by the server is returned as is. Otherwise the first matching branch
            // decides, and with no match the line is empty.
            get
            {
                if (m_fatzeileMitte != null)
                    return m_fatzeileMitte;

                StringBuilder line = new StringBuilder();

                if (Typ == DeviceType.DEV_PRLTG)
                {
                    line.Append(Txt.Get(ZenteRen.Text.Primaerleitung));
                    // The group is shown as three upper-case hex digits: group 26 gives " 01A".
                    line.Append(string.Format(" {0:X3}", Gruppe));
                }
                // ab V12 kommen die Systemmeldungen per Text aus dem Server
                else if ((this.Typ == DeviceType.DEV_DUAL || this.Typ == DeviceType.DEV_COM) && m_fatzeileOben != null)
                {
                    // For DUAL and COM this shows the top line from the server, cut to 21
                    // characters, since FatZeileOben shows their summary text instead.
                    if (m_fatzeileOben.Length > 21)
                    {
                        line.Append(m_fatzeileOben.Substring(0, 21));
                    }
                    else
                    {
                        line.Append(m_fatzeileOben);
                    }
                }
                // ab V12 wird die Primärleitung per FatZeile geliefert
                else if (Iras.Instance.ModelProject.Api.ApiVersion < 12 && this.Text != null && this.Text != string.Empty) 
                {
                    // For API versions below 12 the middle line is the first 21 characters of the
                    // joined Text; FatZeileUnten continues from character 21.
                    if (this.Text.Length > 21)
                    {
                        line.Append(this.Text.Substring(0, 21));
                    }
                    else
                    {
                        line.Append(this.Text);
                    }
                }

                return line.ToString();
            }
        }

        public String FatZeileUnten
        {
            get
            {
                // A server-sent bottom line takes precedence over every computed form.
                if (m_fatzeileUnten != null)
                    return m_fatzeileUnten;

                StringBuilder line = new StringBuilder();

                // With more than 21 characters of Text the bottom line shows the next chunk:
                // characters from index 21 on, trimmed and cut to 21. Text beyond 42 characters
                // does not appear.
                if (!string.IsNullOrEmpty(this.Text) && Text.Length > 21)
                {
                    String text = Text.Substring(21, Text.Length - 21).Trim();
                    line.Append(text.Substring(0, Math.Min(text.Length, 21)));
                }
                else
                {
                    if (m_fattimeparsed)
                    {
                        // Short texts leave this line for the time: day and month with dots, two
                        // spaces, then hours and minutes.
                        line.Append(Fattime.ToString("dd.MM.  HH:mm"));
                    }
                    else
                    {
                        //Der Text war nur einzeilig
                        line.Append(Date + "  " + Time);
                    }
                }

                return line.ToString();
            }
        }
        /// <summary>
        /// Rebuilds Details: a label line, then Date and Time on the same line, then Text and
        /// FreeText on their own lines if they hold anything but whitespace.
        /// </summary>
        private void updateText()
        {
            StringBuilder text = new StringBuilder();
            // A first line from the server replaces all computed labels below.
            if (FirstLine != "" && FirstLine != null)
            {
                text.Append(FirstLine); 
            }
            else
            {
                // The category, when known, leads the label line, followed by a space.
                if (!string.IsNullOrEmpty(Category))
                    text.Append(Category + " ");

                //gruppe
                if (this.Typ == DeviceType.DEV_DUAL)
                {
                    text.Append("Dual");
                }

                //Bei einer ü-Systemmeldung soll keine Systemmeldung mehr angezeigt werden
                else if (this.Typ == DeviceType.DEV_IRASSYS || this.Typ == DeviceType.DEV_WBSYS)
                {
                    text.Append("System");
                }

                else if (this.Typ == DeviceType.DEV_AE)
                {
                    if (!string.IsNullOrEmpty(SummaryText))
                        text.Append(SummaryText);
                }

                else if (this.Typ == DeviceType.DEV_PRLTG || this.Typ == DeviceType.DEV_PRLTG_H)
                {
                    // The group is split into bit fields: bits 8 to 13 as two digits, bits 4 to 7
                    // and bits 0 to 3 as one digit each. Group 0x123 gives "0123"; a field value
                    // of 10 to 15 prints two digits.
                    text.Append(Txt.Get(ZenteRen.Text.Primaerleitung) + " " + ((Gruppe >> 8) & 0x3f).ToString("00") + ((Gruppe >> 4) & 0xf).ToString("0") + ((Gruppe) & 0xf).ToString("0"));
                }

                //Anzeige der Systemtexte im Gruppenfeld
                else if (this.Typ == DeviceType.DEV_COM)
                {
                    // A COM event names itself through SummaryText only for group 0xffffffff with
                    // detector 1; otherwise only the category shows.
                    if (Gruppe == 0xffffffff && Melder==1 && !string.IsNullOrEmpty(SummaryText) )
                    {
                        text.Append(SummaryText);
                    }
                }

                //Gruppentext aus eventliste ausgeben (Brandverriegelung / Summer)
                else if (Melder == 0 && Gruppe == 0 && BMZ != 0)
                {
                    // Unit-only events prefer the list text and fall back to the localized unit
                    // label and number.
                    if (!string.IsNullOrEmpty(SummaryText))
                        text.Append(SummaryText);
                    else
                        text.Append(Txt.Get(ZenteRen.Text.BMZ) + " " + BMZ);
                }
                else if (Melder == 0 && Gruppe != 0)
                {
                    if (!string.IsNullOrEmpty(SummaryText))
                        text.Append(SummaryText);
                    else
                        text.Append(Txt.Get(ZenteRen.Text.Gruppe) + " " + Gruppe);
                }
                //Melder im Text anzeigen
                else if (Melder != 0 && Gruppe != 0)
                {
                    //die 10 ist eine spezielle für den Update Server
                    if (Gruppe == 0xffffffff && Melder == 10)
                    {
                        // Group 0xffffffff with detector 10 is labelled "Update Server" before the
                        // address check.
                        text.Append("Update Server");
                    }
                    else if (Melder <= 127) // Melderadresse vorhanden
                    {
                        //Mit BMZ, da BMZ in der SPS verwendet wird.
                        if (BMZ != 0)
                        {
                            // Detector addresses up to 127 show the numeric address. When a unit
                            // number is set the numeric form wins over SummaryText, e.g. unit 3,
                            // group 12, detector 5 gives "3-12/5" after the label.
                            text.Append(Txt.Get(ZenteRen.Text.Melder) + " " + BMZ + "-" + Gruppe + "/" + Melder);
                        }
                        else if (!string.IsNullOrEmpty(SummaryText))
                            text.Append(SummaryText);
                        else
                        {
                            text.Append(Txt.Get(ZenteRen.Text.Melder) + " " + Gruppe + "/" + Melder);
                        }
                    }
                    // Ltg
                    else
                    {
                        // Addresses above 127 are not detectors. 174 and 263 show the localized
                        // line label and the group number; every other value shows SummaryText,
                        // and a null there adds nothing.
                        if (Melder == 174 || Melder == 263) //Linie als Master P Lösch / 32692 Linie
                            text.Append(Txt.Get(ZenteRen.Text.Primaerleitung) + " " + Gruppe);
                        else
                        {   //z.B. Bereich
                            text.Append(SummaryText);
                        }
                    }
                }

                else if (!string.IsNullOrEmpty(SummaryText))
                {
                    text.Append(SummaryText);
                }
            }


            // The space and the date/time line are always added, so even an event with no label
            // starts with " " and the date and time.
            text.Append(" ");
            text.AppendLine(Date + " " + Time);

            if (!string.IsNullOrWhiteSpace(Text))
            {
                text.AppendLine(Text);
            }

            if (!string.IsNullOrWhiteSpace(FreeText))
            {
                text.AppendLine(FreeText);
            }

            // Details is replaced as a whole, so every call drops the previous text.
            Details = text.ToString();
        }

        public String DetailedSummaryText
        {
            get
            {
                // Falls back to the plain summary until a Details text has been built or copied.
                if (string.IsNullOrEmpty(Details))
                {
                    return SummaryText;
                }
                return Details;
            }


        }

        public override String ToString()
        {
            // Lists and debug views therefore show the multi-line detail text whenever one exists.
            return DetailedSummaryText;
        }
    }
}
