using System;
using ZenteRen;
using SQLite;

namespace ZenteRen
{
  #region enum section

  // definition of alarm device types
  public enum DeviceType : ushort
  {
    // begin of EAI – Device – Type
    DEV_ANYTYPE = 0xffff,
    /// <summary>
    /// These sit just below DEV_ANYTYPE at the top of the ushort range, far above all other codes.
    /// </summary>
    DEV_BMZSYSTEM = 0xfffe,   // typed pointer
    DEV_INTERNAL = 0xfffd,   // typed pointer
    DEV_LICENSE = 0xfffc,   // typed pointer
    /// <summary>
    /// Codes above 0xff need the ushort base. A byte-backed enum could not hold 0x10f.
    /// </summary>
    DEV_WBSYS = 0x10f,   // 271: dev_alarm  ==> better sort devices
    DEV_IRASSYS = 0x10e,   // 270: dev_alarm
    DEV_SENSOR = 0x10c,    // 268: dev_alarm  ==> parent pointer for all sensors
    DEV_PRLTG_H = 0x107,    // 263: dev_alarm   H - hidden device
    SYS_INFO = 0xff,    // dev_alarm
    DEV_UE = 0xfe,    // dev_alarm  ==> funct sort
    DEV_AK = 0xfd,    // dev_alarm
    DEV_LOOP = 0xfc,    // dev_alarm  AK-Detektor
    DEV_EARTH = 0xfb,
    DEV_NETZ = 0xfa,
    DEV_AKKU = 0xf9,
    DEV_COM = 0xf8,
    DEV_SYS = 0xf7,
    DEV_UE_F = 0xf6,
    DEV_AK_F = 0xf5,
    DEV_IN = 0xf4,
    DEV_OUT = 0xf3,
    DEV_AE = 0xf2,
    DEV_NETW = 0xf1,
    DEV_FSD = 0xf0,    // 240: dev_alarm  ==> funct sort
    DEV_UE_T = 0xef,    // dev_alarm
    DEV_ERKUND = 0xee,    // dev_alarm
    DEV_SI = 0xed,    // dev_alarm
    DEV_SERIF = 0xec,
    DEV_PARIF = 0xeb,
    DEV_BFST = 0xea,
    DEV_LOESCH = 0xe9,
    DEV_NETD = 0xe8,
    DEV_COPRO = 0xe7,
    DEV_SYLELIA = 0xe6,
    DEV_FUSE = 0xe5,
    DEV_LINE = 0xe4,
    DEV_OV = 0xe3,
    DEV_EXT = 0xe2,
    DEV_ABF = 0xe1,
    DEV_FBF = 0xe0,    // 224: dev_alarm  ==> funct sort
    DEV_UZ = 0xdf,    // dev_alarm
    DEV_FSE = 0xde,
    DEV_FSD_EN = 0xdd,
    DEV_DECKEL = 0xdc,
    DEV_OUT_A = 0xdb,
    DEV_BLITZL = 0xda,
    DEV_SUMMER = 0xd9,
    DEV_CTRL = 0xd8,
    DEV_ALORG = 0xd7,
    DEV_LPT = 0xd6,
    DEV_LB = 0xd5,
    DEV_TUER = 0xd4,
    DEV_USER = 0xd3,
    DEV_MEM = 0xd2,
    DEV_SPRK = 0xd1,
    DEV_MODUL = 0xd0,    // 208: dev_alarm ==> funct sort
    DEV_MELD = 0xcf,
    DEV_GRP = 0xce,
    DEV_P_IN = 0xcd,
    DEV_BEREICH = 0xcc,
    /// <summary>
    /// 0xcb is the type of an object whose type is not known. DEV_UNKNOWN - 100 (103) is the
    /// threshold from which a detector number is read as a device type (EreignisObject.GetTyp).
    /// </summary>
    DEV_UNKNOWN = 0xcb,
    DEV_ADR32 = 0xca,
    DEV_ADR16 = 0xc9,
    DEV_LOGO = 0xc8,
    DEV_GRPMELD = 0xc7,
    DEV_PROTOCOL = 0xc6,
    DEV_MB_IN = 0xc5,
    DEV_MB_OUT = 0xc4,
    DEV_MB = 0xc3,
    DEV_LI = 0xc2,
    DEV_PSB = 0xc1,
    DEV_UEF = 0xc0,
    DEV_FM = 0xbf,
    DEV_RAL = 0xbe,
    DEV_NETZAKKU = 0xbd,
    DEV_BSE = 0xbc,
    DEV_BPA = 0xbb,
    DEV_SE = 0xba,
    DEV_RS_OUT = 0xb9,
    DEV_AREA = 0xb8,
    DEV_PAGER = 0xb7,
    DEV_RTC = 0xb6,
    DEV_HZ = 0xb5,
    DEV_ZR = 0xb4,
    DEV_MONITOR = 0xb3,
    DEV_DISPLAY = 0xb2,
    DEV_RAUCH = 0xb1,
    DEV_FBFTAST = 0xb0,
    DEV_COM_EDP = 0xaf,
    DEV_PRLTG = 0xae,
    DEV_REV = 0xad,    // 173
    DEV_BMZ = 0xac,    // 172
    DEV_AK_DBM = 0xab,    // 171
    DEV_RS232 = 0xaa,    // 170
    DEV_NETZ_ESSER = 0xa9,
    DEV_UE_ESSER = 0xa8,
    DEV_UE_NF = 0xa7,
    DEV_IBUS = 0xa6,
    DEV_MBUS = 0xa5,
    DEV_PBUS = 0xa4,
    DEV_MELDERBEREICH = 0xa3,
    DEV_SIEMENS_GRP = 0xa2,
    DEV_SIEMENS_SYS = 0xa1,
    DEV_ESPA = 0xa0,    // 160
    DEV_CPU = 0x9f,
    DEV_DUAL = 0x9e,
    DEV_RELAY = 0x9d,
    DEV_HARDWARE = 0x9c,
    DEV_SOFTWARE = 0x9b,
    DEV_ADC = 0x9a,
    DEV_WEB = 0x99,
    DEV_TEL = 0x98,
    DEV_MODBUS = 0x97,
    /// <summary>
    /// Written in decimal. 150 is 0x96, so the descending hex run stays unbroken.
    /// </summary>
    DEV_SST = 150,
    DEV_HM = 0x95,
    DEV_VERZ = 0x94,
    /// <summary>
    /// Every member has an explicit value, so declaration order never changes any code. Only the
    /// numbers matter.
    /// </summary>
    DEV_NULL = 0x93,
    // end of EAI – Device – Type

    /// <summary>
    /// Types at or below this code are no device types; lists show them as DEV_GRPMELD.
    /// </summary>
    DEV_EVENT_CODE_MIN = 0x92,
    DEV_HOTSPOT = 0x10d,
    /// <summary>
    /// Names the panel app's commands use for existing codes: acoustics, transmission, group, group
    /// input (detector group) and output (loop + address).
    /// </summary>
    DEV_AKUSTIK = DEV_AK,
    DEV_UEBERTr = DEV_UE,
    DEV_GRUPPE = DEV_GRP,
    DEV_RSK_SUMMER = DEV_GRPMELD,
    DEV_SIREN = DEV_OUT,
  };
  #endregion

}
