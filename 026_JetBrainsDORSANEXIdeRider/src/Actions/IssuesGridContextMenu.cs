using DORSANEX.Plugin.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;

namespace JetBrains.DORSANEX.Ide.Rider.Actions
{
  /// <summary>
  /// The constructor parameters set the menu items and their order; the separators divide them into
  /// groups.
  /// </summary>
  [ActionGroup(ActionGroupInsertStyles.None)]
  public class IssuesGridContextMenu : IAction
  {
    public IssuesGridContextMenu(ShowStacktraceAction a1, NavigateToMethodAction n, FindIssuesAction f, Separator s0, HideSmallerAction h, Separator s1, CopySummaryAction copy, CopySummaryWithCallStackAction copyWithCs)
    {
    }
  }
}
