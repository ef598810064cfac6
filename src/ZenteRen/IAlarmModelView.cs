namespace ZenteRen
{
  /// <summary>
  /// No access modifier, so internal: only usable within this assembly.
  /// </summary>
  interface IAlarmModelView
  {
    void ConfigurationChanged();

    void RevisionStateChanged();

    /// <summary>
    /// for change rev_ready, rev_action or rev_hz_ausgeloest
    /// </summary>
    void UiChanged();

    void TextUpdate();
  }
}
