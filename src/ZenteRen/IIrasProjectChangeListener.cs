using System;

namespace ZenteRen
{
  /// <summary>
  /// Listener for change of the selected IrasProject Object
  /// </summary>
  interface IIrasProjectChangeListener
  {
    /// <summary>
    /// Receives the new selection. List edits arrive separately through ProjectListChanged.
    /// </summary>
    void SelectedProjectChanged(IrasProject project);

    /// <summary>
    /// Managing project list by adding or deleting project
    /// </summary>
    void ProjectListChanged();

  }
}
