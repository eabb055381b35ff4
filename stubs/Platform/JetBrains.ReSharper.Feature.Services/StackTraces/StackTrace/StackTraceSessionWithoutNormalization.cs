// Stand-in for the IDE's stack trace explorer
// (JetBrains.ReSharper.Feature.Services.StackTraces.StackTrace.StackTraceSessionWithoutNormalization): a session on
// the text as pasted.
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.IDE.StackTrace;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.Navigation.ExecutionHosting;
using JetBrains.ReSharper.Feature.Services.UI.ActiveText;
using JetBrains.TextControl;
using JetBrains.TextControl.DocumentMarkup;

namespace JetBrains.ReSharper.Feature.Services.StackTraces.StackTrace
{
  public class StackTraceSessionWithoutNormalization : StackTraceSession
  {
    public StackTraceSessionWithoutNormalization(Lifetime lifetime, IShellLocks locks, ITextControl textControl,
      IDocumentMarkupManager documentMarkupManager, ISolution solution, StackTraceOptions options, object parent,
      IWindowsHookManager hookManager, StackTracePathResolverCache pathResolverCache,
      IMainWindowPopupWindowContext mainWindowPopupWindowContext, IActionManager actionManager, CandidatesNavigator candidatesNavigator,
      LinkNavigator linkNavigator)
      : base(lifetime, locks, textControl, documentMarkupManager, solution, options, parent, hookManager, pathResolverCache,
        mainWindowPopupWindowContext, actionManager, candidatesNavigator, linkNavigator)
    {
    }
  }
}
