/*
 * Sends four dotTrace action groups to the Rider frontend: the call-tree context menu and three
 * snapshot-list menus. All four go through one shared DotTraceTransformer, so the same shortcut
 * overrides apply in every group.
 */
using JetBrains.Application.UI.ActionsRevised.Loader;
using JetBrains.DotTrace.Features.Actions.CallTree;
using JetBrains.DotTrace.Ide.Rider.Actions;
using JetBrains.DotTrace.Ide.Rider.Helpers.Actions;
using JetBrains.IDE.UI;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Host.Features.Actions;

namespace JetBrains.DotTrace.Ide.Rider.SolutionComponents.Local
{
  [SolutionComponent]
  public class RiderDotTraceActionsSender
  {
    /// <summary>
    /// All of the work happens in the constructor, so the groups are sent as soon as the container
    /// creates this component. No member is needed afterwards.
    /// </summary>
    public RiderDotTraceActionsSender(IActionDefs actionDefs, RiderActionGroupHost riderActionGroupHost, IconHostBase iconHostBase)
    {
      var dotTraceTransformer = new DotTraceTransformer(iconHostBase, actionDefs);
      riderActionGroupHost.SendGroupId(actionDefs.GetActionId<CallTreeContextMenu>(), dotTraceTransformer);
      riderActionGroupHost.SendGroupId(actionDefs.GetActionId<RiderSnapshotListContextMenu>(), dotTraceTransformer);
      riderActionGroupHost.SendGroupId(actionDefs.GetActionId<RiderSnapshotListOpenFromDialog>(), dotTraceTransformer);
      riderActionGroupHost.SendGroupId(actionDefs.GetActionId<RiderControllerSnapshotListContextMenu>(), dotTraceTransformer);
    }
  }
}
