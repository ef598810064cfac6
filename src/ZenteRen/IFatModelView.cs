namespace ZenteRen
{
  #region enum section
  public enum FatKey
  {
    SummerAb,
  };
  enum FatButton
  {
    /// <summary>
    /// Ebene is pinned to 0. Later buttons follow as 1, 2, 3.
    /// </summary>
    Ebene = 0,
    SummerAb,
    NachOben,
    NachUnten,

  };
  enum ButtonTyp_e
  {
    KeinButton,
    Schalter,
    Taster,
    /// <summary>
    /// Supervised button: a press is ignored.
    /// </summary>
    Ueberwacht
  };

  #endregion
  interface IFatModelView
  {
    void LedChanged();

    void DisplayChanged();
  }
}
