/*
 * Two-valued enum in which kommend is 0 and gehend is 1.
 */
namespace ZenteRen
{
  public enum EreignisArt
  {
    kommend = 0,
    gehend,
  }
}
