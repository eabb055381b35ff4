/*
 * Opens the selected issue's call stack in the frontend. Update enables the action only when a
 * stack trace is in the data context. Execute formats the non-null frames into text, pairs that
 * text with the allocated type name, and sends both as a stacktrace request over the current
 * solution's Dorsanex model.
 */
using System.Text;
using DORSANEX.Plugin.Actions;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.ActionsRevised.Menu;
using DORSANEX.Plugin.Model;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.Rider.Model;
using JetBrains.ReSharper.Host.Features;
using JetBrains.IDE.UI;
using JetBrains.IDE.UI.Extensions.Properties;
using System;
using DORSANEX.Plugin.Model.Id;
using JetBrains.Rider.Model.UIAutomation;
using JetBrains.Util;

namespace JetBrains.DORSANEX.Ide.Rider.Actions
{
  [Action("Show Stacktrace")]
  public class ShowStacktraceAction : IExecutableAction
  {
    public bool Update(JetBrains.Application.DataContext.IDataContext context, JetBrains.Application.UI.Actions.ActionPresentation presentation, JetBrains.Application.UI.Actions.DelegateUpdate nextUpdate)
    {
      return context.GetData(DorsanexDataConstants.StackTrace) != null;
    }
    
    public void Execute(JetBrains.Application.DataContext.IDataContext context, JetBrains.Application.UI.Actions.DelegateExecute nextExecute)
    {
      var stackTrace = context.GetData(DorsanexDataConstants.StackTrace);
      if (stackTrace == null)
        return;
      var sb = new StringBuilder();
      // Passes false as the final flag, where the copy-with-call-stack action passes true for the
      // same frames.
      sb.AppendIssueStackFrames(stackTrace.StackFrames.WhereNotNull(), context.GetData(DorsanexDataConstants.ModifiedRangeStorage), false);

      var shortTypeName = context.GetData(DorsanexDataConstants.AllocatedTypeName);

      // The model is resolved from the current solution each time the action runs instead of being
      // kept in the action.
      var dorsanexModel = context.GetComponent<SolutionModel>().GetCurrentSolution().GetDorsanexModel();

      dorsanexModel.ShowStacktrace(new StacktraceRequest(shortTypeName, sb.ToString()));
    }
  }
}
