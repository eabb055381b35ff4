/*
 * Builds a stack-trace explorer over a new solution by hand, prints the empty content of its tool
 * window class, opens the given trace and then lists every tool window of that class with whether
 * it is shown. Create hands the same options, path resolver cache, action manager and link
 * navigator to both the session factory and the explorer. It returns the tool window class found
 * under the explorer's descriptor.
 */
using System;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.ActionSystem.ActionBar;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.ToolWindowManagement;
using JetBrains.DocumentModel;
using JetBrains.IDE.ResultList;
using JetBrains.IDE.StackTrace;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.Psi.Features.UIInteractive.Core.StackTraces;
using JetBrains.ReSharper.Feature.Services.Navigation.ExecutionHosting;
using JetBrains.ReSharper.Feature.Services.StackTraces.StackTrace;
using JetBrains.ReSharper.Feature.Services.UI.ActiveText;
using JetBrains.ReSharper.Psi.Files;

namespace CompletionAndTemplates
{
  /// <summary>The IDE's part around 034's stack-trace explorer: a solution whose owner has tool windows.</summary>
  public static class StackTraces
  {
    public static void Run(Lifetime lifetime, UIApplication application, string stackTrace)
    {
      var explorer = Create(lifetime, application, out var toolWindowClass);
      // The empty content is cast to a WinForms control, and its text is printed on one line with
      // each newline turned into " / ".
      var empty = (System.Windows.Forms.Control) toolWindowClass.EmptyContent(lifetime).Control;
      Console.WriteLine("Stack Trace window with no trace open: " + empty.Text.Replace(Environment.NewLine, " / "));
      try
      {
        // Only file-not-found and type-load failures are caught here; any other exception from
        // Open leaves Run.
        explorer.Open(stackTrace);
      }
      catch (Exception e) when (e is System.IO.FileNotFoundException || e is TypeLoadException)
      {
        // The window's content is a WPF view with the trace's editor; Mono has no WPF.
        Console.WriteLine("Its content (WPF) can't be made here: " + e.GetType().Name + ": " + e.Message);
      }
      // Runs whether or not Open succeeded, so the windows are listed even when their content
      // could not be made.
      foreach (var window in toolWindowClass.Instances)
        Console.WriteLine("Opened tool window: " + window.Title.Value + (window.IsShown ? " (shown)" : " (not shown)"));
    }

    /// <summary>The explorer as the solution's container makes it, and the class of its tool windows.</summary>
    public static StackTraceManagerInteractive Create(Lifetime lifetime, UIApplication application, out ToolWindowClass toolWindowClass)
    {
      var solution = new Solution("Sample");
      solution.Register(new SolutionOwner(true));
      var actionManager = new ActionManager();
      var toolWindows = new ToolWindowManager();
      var descriptor = new StackTraceToolWindowDescriptor();
      var options = new StackTraceOptions();
      var pathResolverCache = new StackTracePathResolverCache();
      var linkNavigator = new LinkNavigator();
      var factory = new StackTraceSessionFactory(null, application.ShellLocks, null, solution, options, new IdeInMemoryDocumentFactory(),
        new WindowsHookManager(), pathResolverCache, null, actionManager, new CandidatesNavigator(), linkNavigator);
      var explorer = new StackTraceManagerInteractive(application, lifetime, solution, actionManager, toolWindows, new PsiFiles(),
        application.ShellLocks, linkNavigator, factory, descriptor, pathResolverCache, new ResultListManager(), options,
        new ActionBarManager(actionManager));
      // The key is the same descriptor instance given to the explorer, and the lookup happens only
      // after the explorer has been constructed.
      toolWindowClass = toolWindows.Classes[descriptor];
      return explorer;
    }
  }
}
