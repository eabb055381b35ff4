/*
 * Declares the issues grid context menu as an action group. Its constructor parameters list its
 * entries in menu order, with two separators splitting them into three sections, and the body is
 * empty.
 */
using DORSANEX.Plugin.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;

namespace JetBrains.DORSANEX.Ide.Rider.Actions
{
  [ActionGroup(ActionGroupInsertStyles.None)]
  public class IssuesGridContextMenu : IAction
  {
    public IssuesGridContextMenu(ShowStacktraceAction showStacktrace, NavigateToMethodAction navigateToMethod, FindIssuesAction findIssues, Separator firstSeparator, HideSmallerAction hideSmaller, Separator secondSeparator, CopySummaryAction copy, CopySummaryWithCallStackAction copyWithCs)
    {
    }
  }
}
