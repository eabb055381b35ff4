using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;

namespace JetBrains.DotTrace.Ide.Rider.Actions
{
  /// <summary>The context menu of the snapshot list: open the selected snapshots.</summary>
  [ActionGroup("RiderSnapshotListContextMenu", ActionGroupInsertStyles.Separated, Text = "Snapshots")]
  public class RiderSnapshotListContextMenu : IAction
  {
    public RiderSnapshotListContextMenu(RiderOpenSnapshotFromList open)
    {
    }
  }

  /// <summary>The snapshot list's menu of opening snapshot files.</summary>
  [ActionGroup("RiderSnapshotListOpenFromDialog", ActionGroupInsertStyles.Separated, Text = "Open Snapshot")]
  public class RiderSnapshotListOpenFromDialog : IAction
  {
    public RiderSnapshotListOpenFromDialog(RiderOpenSnapshotFromDialog open)
    {
    }
  }

  /// <summary>The context menu of the active session's snapshots: open the selected snapshots.</summary>
  [ActionGroup("RiderControllerSnapshotListContextMenu", ActionGroupInsertStyles.Separated, Text = "Session Snapshots")]
  public class RiderControllerSnapshotListContextMenu : IAction
  {
    public RiderControllerSnapshotListContextMenu(RiderOpenSnapshotFromList open)
    {
    }
  }
}

namespace JetBrains.DotTrace.Ide.Rider.Actions
{
  using JetBrains.DotTrace.Ide.Core.Common.Helpers.Actions;
  using JetBrains.DotTrace.Ide.Rider.Helpers.Actions;

  /// <summary>Opens snapshot files chosen in a file dialog.</summary>
  [Action("RiderOpenSnapshotFromDialog", "Open Snapshot File...")]
  public class RiderOpenSnapshotFromDialog : RiderOpenSnapshotFromDialogBase
  {
    protected override SnapshotOpeningScenario Scenario => SnapshotOpeningScenario.Dialog;
  }
}
