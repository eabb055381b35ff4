using JetBrains.Application.DataContext;
using JetBrains.DotTrace.DataStructures.CallTree;
using JetBrains.DotTrace.DataStructures.CallTree.Actions;

namespace JetBrains.DotTrace.Ide.Core.Common.Helpers.Actions
{
  public static class CallTreeCommandsExecutorHelpers
  {
    /// <summary>
    /// The call-tree selection that the view put into the data context.
    /// </summary>
    public static CurrentSelection GetCurrentCallTreeSelection(IDataContext context) =>
      new CurrentSelection(context.GetData(CallTreeDataConstants.SelectedFuid)?.Value);
  }
}
