/*
 * Interface with one method, CloseForm, which takes a bool.
 */
using ZenteRen;

namespace ZenteRen
{
  public interface IFilterLauncher
  {

    void CloseForm(bool _OKClicked);

  }
}
