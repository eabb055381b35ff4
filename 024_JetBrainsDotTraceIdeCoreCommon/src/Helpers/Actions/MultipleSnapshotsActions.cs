using JetBrains.Util;

namespace JetBrains.DotTrace.Ide.Core.Common.Helpers.Actions
{
  public static class MultipleSnapshotsActions
  {
    /// <summary>How many snapshots are opened at once at most.</summary>
    public const int MaxSnapshotsToOpen = 10;

    /// <summary>True, after telling the user so, when that many snapshots are too many to open at once.</summary>
    public static bool TooManyToOpen(int count)
    {
      if (count <= MaxSnapshotsToOpen)
        return false;
      MessageBox.ShowError($"Too many snapshots selected: {count}. Select at most {MaxSnapshotsToOpen} snapshots to open them.", "Open Snapshots");
      return true;
    }
  }
}
