// Stand-in for the IDE platform's action system (JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu.IInsertLast,
// IInsertFirst): an action that implements one of them is placed last or first in the group it names. Plain markers.
namespace JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu
{
  public interface IInsertLast<TActionGroup>
  {
  }

  public interface IInsertFirst<TActionGroup>
  {
  }
}
