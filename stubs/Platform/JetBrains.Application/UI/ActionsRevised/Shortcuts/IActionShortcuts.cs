// Stand-in for the IDE platform's actions (JetBrains.Application.UI.ActionsRevised.Shortcuts.IActionShortcuts): the
// keyboard shortcuts of actions.
namespace JetBrains.Application.UI.ActionsRevised.Shortcuts
{
  public interface IActionShortcuts
  {
  }
}
