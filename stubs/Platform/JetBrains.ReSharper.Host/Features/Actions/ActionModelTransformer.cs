// Stand-in for the IDE back end's action bridge (JetBrains.ReSharper.Host.Features.Actions.ActionModelTransformer):
// turns an action's definition into the front end's description of it. Working.
using System;
using JetBrains.Application.UI.ActionsRevised.Loader;
using JetBrains.IDE.UI;
using JetBrains.Rider.Model;

namespace JetBrains.ReSharper.Host.Features.Actions
{
  public class ActionModelTransformer
  {
    public ActionModelTransformer(IconHostBase iconHost)
    {
      IconHost = iconHost;
    }

    protected IconHostBase IconHost { get; }

    public ActionDescriptionModel Transform(IActionDefWithId action) => TransformAction(action);

    protected virtual ActionDescriptionModel TransformAction(IActionDefWithId actionWithId) =>
      new ActionDescriptionModel(actionWithId.ActionId, actionWithId.Text, actionWithId.Description, CreateIcon(actionWithId.IconType),
        actionWithId.DefaultShortcutText);

    /// <summary>Null for an action without an icon.</summary>
    protected IconModel CreateIcon(Type iconType) => iconType == null ? null : new IconModel(iconType.Name);
  }
}
