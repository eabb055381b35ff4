/*
 * Rewrites the action descriptions sent to the Rider frontend so that three call-tree actions get
 * fixed default shortcuts, and leaves every other action to the base transformer. TransformAction
 * compares the incoming id with ids looked up through the action definitions. On a match it builds
 * a new description through Override, which keeps the action's own text, description and icon
 * unless replacements are passed.
 */
using JetBrains.Annotations;
using JetBrains.Application.UI.ActionsRevised.Loader;
using JetBrains.DotTrace.Features.Actions.CallTree;
using JetBrains.DotTrace.Ide.Rider.Helpers.Actions;
using JetBrains.IDE.UI;
using JetBrains.ReSharper.Host.Features.Actions;
using JetBrains.Rider.Model;
using JetBrains.UI.Icons;

namespace JetBrains.DotTrace.Ide.Rider.SolutionComponents.Local
{
  public class DotTraceTransformer : ActionModelTransformer
  {
    private readonly IActionDefs myActionDefs;

    public DotTraceTransformer(IconHostBase iconHost, IActionDefs actionDefs) : base(iconHost)
    {
      myActionDefs = actionDefs;
    }

    /// <summary>
    /// The checks run in order and the first matching id wins. An id that matches none of the three
    /// falls through to base.TransformAction unchanged.
    /// </summary>
    protected override ActionDescriptionModel TransformAction(IActionDefWithId actionWithId)
    {
      var id = actionWithId.ActionId;

      // We override it explicitly because it's assigned to Select In Projects Window and Find Usages functions
      if (id == myActionDefs.GetActionId<CallTreeNavigateBackAction>())
      {
        return Override(actionWithId, null, "Ctrl+Alt+Left");
      }

      if (id == myActionDefs.GetActionId<CallTreeNavigateForwardAction>())
      {
        return Override(actionWithId, null, "Ctrl+Alt+Right");
      }

      if (id == myActionDefs.GetActionId<CallTreeDoubleClickAndEnterAction>())
      {
        return Override(actionWithId, null, "F4");
      }

      return base.TransformAction(actionWithId);
    }

    /// <summary>
    /// Each null argument falls back to the action's own value. For example, Override(a, null,
    /// "F4") keeps a's text, description and icon but replaces its default shortcut with F4. A
    /// given iconId goes through IconHost.Transform; otherwise the icon is created from the
    /// action's IconType.
    /// </summary>
    [NotNull]
    private ActionDescriptionModel Override([NotNull] IActionDefWithId actionWithId, [CanBeNull] string text = null,
      [CanBeNull] string defaultShortcutText = null, [CanBeNull] IconId iconId = null)
    {
      return new ActionDescriptionModel(
        actionWithId.ActionId,
        text ?? actionWithId.Text,
        actionWithId.Description,
        iconId == null ? CreateIcon(actionWithId.IconType) : IconHost.Transform(iconId),
        defaultShortcutText ?? actionWithId.DefaultShortcutText);
    }
  }
}
