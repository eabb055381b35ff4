// Stand-in for the IDE's stack trace explorer
// (JetBrains.ReSharper.Feature.Services.StackTraces.StackTrace.StackTraceSession): a stack trace open in a read-only
// editor: its lines, and next/previous navigation between its frames as a result list. Plain: a frame is a line that
// starts with "at "; no links are resolved.
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.DataContext;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.ResultList;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.DocumentModel;
using JetBrains.IDE.StackTrace;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.Navigation.ExecutionHosting;
using JetBrains.ReSharper.Feature.Services.UI.ActiveText;
using JetBrains.TextControl;
using JetBrains.TextControl.DocumentMarkup;
using JetBrains.Util;
using JetBrains.Util.dataStructures.TypedIntrinsics;

namespace JetBrains.ReSharper.Feature.Services.StackTraces.StackTrace
{
  public class StackTraceSession : IResultListHandler
  {
    private int myCurrentFrame = -1;

    /// <summary>
    /// Of its arguments, this stub keeps only the text control, the options and the parent, and
    /// ignores the rest, including the lifetime, the markup manager, the solution, the resolver
    /// cache and both navigators. So, unlike the IDE's session, which uses them to mark and follow
    /// a trace's links, it subscribes to nothing and highlights nothing.
    /// </summary>
    public StackTraceSession(Lifetime lifetime, IShellLocks locks, ITextControl textControl, IDocumentMarkupManager documentMarkupManager,
      ISolution solution, StackTraceOptions options, object parent, IWindowsHookManager hookManager,
      StackTracePathResolverCache pathResolverCache, IMainWindowPopupWindowContext mainWindowPopupWindowContext,
      IActionManager actionManager, CandidatesNavigator candidatesNavigator, LinkNavigator linkNavigator)
    {
      TextControl = textControl;
      Options = options;
      Parent = parent;
    }

    public ITextControl TextControl { get; }
    public StackTraceOptions Options { get; }
    public object Parent { get; }

    public string[] Lines => TextControl.Document.GetText().SplitByNewLine();

    /// <summary>The lines that are frames.</summary>
    public IList<int> FrameLines =>
      Lines.Select((line, index) => new { line, index }).Where(x => x.line.TrimStart().StartsWith("at ")).Select(x => x.index).ToList();

    public Action GoToNextLocation(Lifetime lifetimeExec, IDataContext context, ActionPresentation presentation) =>
      myCurrentFrame + 1 < FrameLines.Count ? () => GoTo(myCurrentFrame + 1) : (Action) null;

    public Action GoToPrevLocation(Lifetime lifetimeExec, IDataContext context, ActionPresentation presentation) =>
      myCurrentFrame > 0 ? () => GoTo(myCurrentFrame - 1) : (Action) null;

    private void GoTo(int frame)
    {
      myCurrentFrame = frame;
      TextControl.Caret.MoveTo(TextControl.Document.GetLineStartOffset((Int32<DocLine>) FrameLines[frame]));
    }
  }
}
