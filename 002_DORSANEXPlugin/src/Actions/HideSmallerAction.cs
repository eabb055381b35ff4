/*
 * Provides a menu action that sets the allocation threshold of the current issue type to the
 * current issue's total, rounded up to whole megabytes. Update shows the action only when the
 * context carries the total, the issue type and its display name, and a ThresholdSettings
 * component is present. Execute reads the same values again and writes the threshold, doing
 * nothing if any of them is missing.
 */
using JetBrains.Application.DataContext;
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.SolutionComponents;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.Help;
using JetBrains.Common.Util;
using JetBrains.Util.dataStructures;

namespace DORSANEX.Plugin.Actions
{
  [Action("Hide X Issues Allocated Less Than Y")]
  public class HideSmallerAction : IExecutableAction
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var presentableIssueType = context.GetData(DorsanexDataConstants.PresentableIssueType);
      var totalAmount = context.GetData(DorsanexDataConstants.TotalAmount)?.Value;

      if (Are.AnyNull(totalAmount, presentableIssueType, context.GetData(DorsanexDataConstants.IssueType), context.TryGetComponent<ThresholdSettings>()))
        return false;

      // Example: a total of 1,500,000 bytes rounds up under either megabyte definition, so the
      // label reads 2 MB.
      presentation.Text = $"Hide '{presentableIssueType}' Issues Allocated Less Than {ThresholdSettings.BytesToMBCeiling(totalAmount.Value)} MB";
      return true;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var totalAmount = context.GetData(DorsanexDataConstants.TotalAmount)?.Value;
      var issueType = context.GetData(DorsanexDataConstants.IssueType)?.Value;

      var thresholdSettings = context.TryGetComponent<ThresholdSettings>();

      if (thresholdSettings == null || issueType == null || totalAmount == null)
        return;

      // The stored threshold is the rounded megabyte figure converted back to bytes, not the exact
      // total, so it matches the number shown in the menu text.
      thresholdSettings.SetThreshold(issueType.Value, ThresholdSettings.MBToBytes(ThresholdSettings.BytesToMBCeiling(totalAmount.Value)));
    }
  }
}
