/*
 * Ushort codes from FDAP_TYP_NULL = 0 upward with no gaps, so each member's value is its position.
 */
namespace ZenteRen
{
  public enum FDAP_EV_TYPEN : ushort
  {
    FDAP_TYP_NULL = 0,
    FDAP_TYP_MELDER,
    FDAP_TYP_HFM,
    FDAP_TYP_ATM,
    FDAP_TYP_OPT,
    FDAP_TYP_THERM,
    FDAP_TYP_TH_DIFF,
    FDAP_TYP_ION,
    FDAP_TYP_MULTMELD,
    FDAP_TYP_SPRK,
    /// <summary>
    /// Hex-named placeholders equal their own value, e.g. FDAP_TYP_0A is 10.
    /// </summary>
    FDAP_TYP_0A,
    FDAP_TYP_0B,
    FDAP_TYP_0C,
    FDAP_TYP_0D,
    FDAP_TYP_0E,
    FDAP_TYP_0F,
    /// <summary>
    /// FDAP_TYP_MODUL is 0x10 (16), FDAP_TYP_GRUPPE 0x18 (24) and FDAP_TYP_IO 0x20 (32).
    /// </summary>
    FDAP_TYP_MODUL,
    FDAP_TYP_M_IN,
    FDAP_TYP_M_OUT,
    FDAP_TYP_13,
    FDAP_TYP_14,
    FDAP_TYP_15,
    FDAP_TYP_16,
    FDAP_TYP_17,
    FDAP_TYP_GRUPPE,
    FDAP_TYP_19,
    FDAP_TYP_1A,
    FDAP_TYP_1B,
    FDAP_TYP_1C,
    FDAP_TYP_1D,
    FDAP_TYP_1E,
    FDAP_TYP_1F,
    FDAP_TYP_IO,
    FDAP_TYP_SYS,
    FDAP_TYP_COM,
    FDAP_TYP_DUAL,
  }
}
