// Stand-in for the IDE platform's action system (JetBrains.Application.UI.ActionsRevised.Loader: IActionDefs,
// IActionDefWithId, ActionDefs; and JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu.IAction): the loaded
// definitions of the actions and action groups, by their class. Working: a definition is read from the class's
// [Action] or [ActionGroup] attribute; its id is the attribute's id, else the class's name.
using System;
using System.Collections.Generic;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;

namespace JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu
{
  /// <summary>An action or action group class.</summary>
  public interface IAction
  {
  }
}

namespace JetBrains.Application.UI.ActionsRevised.Loader
{
  public interface IActionDefWithId
  {
    string ActionId { get; }
    string Text { get; }
    string Description { get; }
    Type IconType { get; }
    string DefaultShortcutText { get; }
  }

  public interface IActionDefs
  {
    IActionDefWithId GetActionDef<TActionClass>();

    /// <summary>The id of the action or action group class.</summary>
    string GetActionId<TActionClass>();
  }

  public class ActionDefs : IActionDefs
  {
    private readonly Dictionary<Type, IActionDefWithId> myDefs = new Dictionary<Type, IActionDefWithId>();

    public IActionDefWithId GetActionDef<TActionClass>()
    {
      lock (myDefs)
      {
        if (!myDefs.TryGetValue(typeof(TActionClass), out var def))
          myDefs[typeof(TActionClass)] = def = Load(typeof(TActionClass));
        return def;
      }
    }

    public string GetActionId<TActionClass>() => GetActionDef<TActionClass>().ActionId;

    private static IActionDefWithId Load(Type type)
    {
      var action = (ActionAttribute) Attribute.GetCustomAttribute(type, typeof(ActionAttribute));
      if (action != null)
        return new ActionDef(string.IsNullOrEmpty(action.ActionId) ? type.Name : action.ActionId, action.Text, action.Icon, action.DefaultShortcutText);
      var group = (ActionGroupAttribute) Attribute.GetCustomAttribute(type, typeof(ActionGroupAttribute));
      if (group != null)
        return new ActionDef(string.IsNullOrEmpty(group.ActionId) ? type.Name : group.ActionId, group.Text, null, null);
      throw new InvalidOperationException($"{type} is not an action");
    }

    private sealed class ActionDef : IActionDefWithId
    {
      public ActionDef(string actionId, string text, Type iconType, string defaultShortcutText)
      {
        ActionId = actionId;
        Text = text;
        IconType = iconType;
        DefaultShortcutText = defaultShortcutText;
      }

      public string ActionId { get; }
      public string Text { get; }
      public string Description => null;
      public Type IconType { get; }
      public string DefaultShortcutText { get; }
    }
  }
}
