/*
 * Moves keyboard focus into the issues search field on Ctrl+F by invoking a callback placed in the
 * data context. The action is enabled only while that callback is present.
 */
using DORSANEX.Plugin.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;

namespace JetBrains.DORSANEX.Ide.Rider.Actions
{
  [Action("Find Issues...", DefaultShortcutText = "Ctrl+F")]
  public class FindIssuesAction : IExecutableAction
  {
    public bool Update(JetBrains.Application.DataContext.IDataContext context, JetBrains.Application.UI.Actions.ActionPresentation presentation, JetBrains.Application.UI.Actions.DelegateUpdate nextUpdate)
    {
      return context.GetData(DorsanexDataConstants.RequestFocusInSearch) != null;
    }
    
    public void Execute(JetBrains.Application.DataContext.IDataContext context, JetBrains.Application.UI.Actions.DelegateExecute nextExecute)
    {
      var requestFocus = context.GetData(DorsanexDataConstants.RequestFocusInSearch);
      // The null-conditional call covers the callback vanishing between Update and Execute.
      requestFocus?.Invoke();
    }
  }
}
