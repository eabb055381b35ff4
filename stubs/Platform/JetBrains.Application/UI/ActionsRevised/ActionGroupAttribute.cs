// Stand-in for the IDE platform's action system (JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu.ActionGroupAttribute,
// ActionGroupInsertStyles): marks a group of actions in a menu. Plain: it keeps what it is given.
using System;

namespace JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu
{
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class ActionGroupAttribute : Attribute
  {
    public ActionGroupAttribute(string actionId, ActionGroupInsertStyles insertStyles)
    {
      ActionId = actionId;
    }

    public ActionGroupAttribute(ActionGroupInsertStyles insertStyles)
    {
    }

    public string ActionId { get; }
    public int Id { get; set; }
    public string Text { get; set; }
    public string Description { get; set; }
    public Type Icon { get; set; }
  }

  public enum ActionGroupInsertStyles
  {
    None,
    Embedded,
    Submenu,
    Separated,
    Adjoined,
  }
}
