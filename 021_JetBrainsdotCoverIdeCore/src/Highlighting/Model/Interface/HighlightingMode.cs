namespace JetBrains.dotCover.Ide.Core.Highlighting.Model.Interface
{
  /// <summary>
  /// How covered and uncovered statements are shown in the editor.
  /// </summary>
  public enum HighlightingMode
  {
    /// <summary>
    /// A marker beside each statement.
    /// </summary>
    OnlyMarkers,

    /// <summary>
    /// Markers and a coloured background of the statements.
    /// </summary>
    MarkersAndBackground
  }
}
