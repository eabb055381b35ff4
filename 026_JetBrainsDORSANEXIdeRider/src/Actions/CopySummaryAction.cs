/*
 * Copies a text summary of the selected issue to the clipboard and is bound to Ctrl+C. Update
 * enables it only when the data context holds the payload, allocated type name, method name parts
 * and presentable issue type, and a clipboard component exists. Execute then builds the text with
 * AppendIssueSummary.
 */
using System.Text;
using DORSANEX.Plugin.Actions;
using DORSANEX.Plugin.Model;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.Components;

namespace JetBrains.DORSANEX.Ide.Rider.Actions
{
  [Action("Copy Summary", DefaultShortcutText = "Ctrl+C")]
  public class CopySummaryAction : IExecutableAction
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      // Execute does not recheck any of these items, so this test is what keeps it from running
      // without them.
      return context.GetData(DorsanexDataConstants.Payload) != null
             && context.GetData(DorsanexDataConstants.AllocatedTypeName) != null
             && context.GetData(DorsanexDataConstants.MethodNameParts) != null
             && context.GetData(DorsanexDataConstants.PresentableIssueType) != null
             && context.TryGetComponent<Clipboard>() != null;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      context.GetComponent<Clipboard>().SetText(
        new StringBuilder().AppendIssueSummary(context).ToString());
    }
  }
}
