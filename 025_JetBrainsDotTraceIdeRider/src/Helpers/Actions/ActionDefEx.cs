/*
 * Adds an extension that looks up the registered action definition for an action type and returns
 * its string id.
 */
using JetBrains.Application.UI.ActionsRevised.Loader;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.ReSharper.Feature.Services.Plugins;
using JetBrains.Util.Reflection;

namespace JetBrains.DotTrace.Ide.Rider.Helpers.Actions
{
  public static class ActionDefEx
  {
    /// <summary>
    /// The type argument alone selects the action, so no action instance is needed.
    /// </summary>
    public static string GetActionId<TActionNodeClass>(this IActionDefs @this) where TActionNodeClass : IAction
    {
      return @this.GetActionDef<TActionNodeClass>().ActionId;
    }
  }
}
