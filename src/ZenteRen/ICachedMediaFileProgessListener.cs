/*
 * Callback interface whose only member is CachedMediaItemsProgessChanged.
 */
namespace ZenteRen
{
  interface ICachedMediaFileProgessListener
  {
    void CachedMediaItemsProgessChanged();
  }
}
