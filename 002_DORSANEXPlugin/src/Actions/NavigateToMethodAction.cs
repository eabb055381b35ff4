/*
 * Provides an F4 action that jumps to the first user frame of the selected call stack. Update
 * enables it only when both an FqnNavigator component and a stack trace are present in the
 * context. Execute formats that single frame with AppendIssueStackFrames and passes the resulting
 * text to the navigator as a member element.
 */
#nullable enable
using System.Text;
using DORSANEX.Plugin.Dal.Storage.Impl;
using DORSANEX.Plugin.Model;
using JetBrains.Annotations;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.Actions;
using JetBrains.Common.Util;
using JetBrains.ReSharper.Feature.Services.Navigation.FqnNavigation;
using StackFrame = DORSANEX.Plugin.Model.StackFrame;

namespace DORSANEX.Plugin.Actions
{
  [Action("Navigate to Method", DefaultShortcutText = "F4")]
  public class NavigateToMethodAction : IExecutableAction
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      return Are.AllNotNull(
        context.TryGetComponent<FqnNavigator>(),
        context.GetData(DorsanexDataConstants.StackTrace)
      );
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var stackTrace = context.GetData(DorsanexDataConstants.StackTrace);
      var navigator = context.TryGetComponent<FqnNavigator>();

      if (stackTrace == null || navigator == null)
        return;

      var sb = new StringBuilder();

      // Only FirstUserFrame is formatted, with namespaces shown by default. The text is one "at
      // <fqn>" line, with path, line and column appended when the frame carries them.
      sb.AppendIssueStackFrames(new[] {stackTrace.FirstUserFrame},
        context.GetData(DorsanexDataConstants.ModifiedRangeStorage));
      
      var frameLocation = sb.ToString();
      const ElementKind fqnLocationElementKind = ElementKind.Member;

      // The element kind is fixed to Member, so the navigator always treats the formatted line as
      // a member location.
      navigator.NavigateTo(new Element(fqnLocationElementKind, frameLocation));
    }
  }
}
