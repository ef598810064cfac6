/*
 * A cell with its EventInfo, a settable selection flag, and BMZ, Gruppe and Melder numbers.
 */
using ZenteRen.Api;

namespace ZenteRen
{
  public interface IOverViewCell
  {
    EventInfo BaseItem { get; }
    bool IsSelected { get; set; }

    int BMZ { get; }
    uint Gruppe { get; }
    int Melder { get; }

  }
}
