/*
 * Keys for help texts on screen elements, with implicit values counting up from zero.
 */
using ZenteRen;

namespace ZenteRen
{
  public enum HelpText
  {
    

    /// <summary>
    /// ProjSettingsImgRed is 0, and the last member, GenDocsList, is 16.
    /// </summary>
    ProjSettingsImgRed,
    ProjSettingsImgYellow,
    ProjSettingsImgGreen,
    ProjSettingsImgBox,
    RevisionRightButtons,
    RevisionOverviewButtonExpand,
    RevisionOverviewImgOperator,
    RevisionOverviewImgCheckState,
    RevisionOverviewImgNote,
    RevisionArchiveList,
    StatusBarLabel,
    ContentEventListe,
    LockSymbol,
    FoxImg,
    Rev_itemlist,
    Paged_List_Buttons,
    GenDocsList,
  }

}
