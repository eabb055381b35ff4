/*
 * Copies the issue summary followed by its call stack to the clipboard and is bound to
 * Ctrl+Shift+C. Update asks for the same data as the plain summary copy plus a stack trace.
 * Execute appends the summary, two line breaks, then the formatted stack frames, and sets the
 * result as clipboard text.
 */
using System.Text;
using DORSANEX.Plugin.Actions;
using DORSANEX.Plugin.Model;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Util;

namespace JetBrains.DORSANEX.Ide.Rider.Actions
{
  [Action("Copy Summary With Call Stack", DefaultShortcutText = "Ctrl+Shift+C")]
  public class CopySummaryWithCallStackAction : IExecutableAction
  {
    public bool Update(JetBrains.Application.DataContext.IDataContext context, JetBrains.Application.UI.Actions.ActionPresentation presentation, JetBrains.Application.UI.Actions.DelegateUpdate nextUpdate)
    {
      return context.GetData(DorsanexDataConstants.Payload) != null
             && context.GetData(DorsanexDataConstants.AllocatedTypeName) != null
             && context.GetData(DorsanexDataConstants.MethodNameParts) != null
             && context.GetData(DorsanexDataConstants.PresentableIssueType) != null
             && context.GetData(DorsanexDataConstants.StackTrace) != null
             && context.TryGetComponent<Clipboard>() != null;
    }
    
    public void Execute(JetBrains.Application.DataContext.IDataContext context, JetBrains.Application.UI.Actions.DelegateExecute nextExecute)
    {
      var sb = new StringBuilder();
      sb.AppendIssueSummary(context);
      // The stack trace is fetched and null-checked again, so if it is gone by now the clipboard
      // still gets the summary alone.
      var stackTrace = context.GetData(DorsanexDataConstants.StackTrace);
      if (stackTrace != null)
      {
        sb.AppendLine().AppendLine();
        // Null frames are dropped before formatting. The final flag is true here, while the Show
        // Stacktrace action passes false for the same frames.
        sb.AppendIssueStackFrames(stackTrace.StackFrames.WhereNotNull(), context.GetData(DorsanexDataConstants.ModifiedRangeStorage), true);
      }

      context.GetComponent<Clipboard>().SetText(sb.ToString());
    }
  }
}
