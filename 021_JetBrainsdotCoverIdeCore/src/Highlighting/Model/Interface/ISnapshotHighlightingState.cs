using JetBrains.DataFlow;

namespace JetBrains.dotCover.Ide.Core.Highlighting.Model.Interface
{
  /// <summary>
  /// Whether the code is highlighted with the coverage of the snapshot.
  /// </summary>
  public interface ISnapshotHighlightingState
  {
    IProperty<bool> HighlightingEnabled { get; }
  }
}
