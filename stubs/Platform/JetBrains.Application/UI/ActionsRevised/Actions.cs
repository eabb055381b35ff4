// Stand-in for the IDE platform's action system (JetBrains.Application.UI.ActionsRevised.Menu, .Actions): actions,
// their presentation and the delegates passed to them.
using System;
using JetBrains.Application.DataContext;

namespace JetBrains.Application.UI.ActionsRevised.Menu
{
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class ActionAttribute : Attribute
  {
    public ActionAttribute(string text)
    {
      Text = text;
    }

    public ActionAttribute(string actionId, string text)
    {
      ActionId = actionId;
      Text = text;
    }

    public string ActionId { get; }
    public string Text { get; }
    public string DefaultShortcutText { get; set; }
    public int Id { get; set; }

    /// <summary>The class of the action's compiled icon.</summary>
    public Type Icon { get; set; }
  }

  public interface IExecutableAction
  {
    /// <summary>Whether the action is available in the context; it may change the presentation.</summary>
    bool Update(IDataContext context, JetBrains.Application.UI.Actions.ActionPresentation presentation,
      JetBrains.Application.UI.Actions.DelegateUpdate nextUpdate);

    void Execute(IDataContext context, JetBrains.Application.UI.Actions.DelegateExecute nextExecute);
  }

  /// <summary>An action that shows a checked state.</summary>
  public interface ICheckableAction
  {
    bool Update(IDataContext context, JetBrains.Application.UI.Actions.CheckedActionPresentation presentation);
    void Execute(IDataContext context);
  }
}

namespace JetBrains.Application.UI.Actions
{
  public class ActionPresentation
  {
    public string Text { get; set; }
    public string Description { get; set; }
    public bool Visible { get; set; } = true;
    public JetBrains.UI.Icons.IconId Image { get; set; }
  }

  public class CheckedActionPresentation : ActionPresentation
  {
    public bool Checked { get; set; }
  }

  public delegate bool DelegateUpdate();

  public delegate void DelegateExecute();
}
