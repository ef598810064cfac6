/*
 * Callbacks for LED, key and text changes, plus ForceClose.
 */
namespace ZenteRen
{
  interface IFbfModelView
  {
    void LedChanged();

    void KeyChanged();
    void TextsChanged();

    void ForceClose();
  }
}
