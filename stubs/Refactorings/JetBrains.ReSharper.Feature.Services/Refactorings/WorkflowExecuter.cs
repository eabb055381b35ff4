// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Feature.Services.Refactorings.WorkflowExecuter): runs
// a workflow in a host: it shows the workflow's pages one by one (each page's commit gives the next), then the
// conflicts page when the workflow finds conflicts, then changes the code and closes the host. Plain: each step runs at
// once through the host's task executor.
using System;
using System.Collections.Generic;
using JetBrains.Application.DataContext;
using JetBrains.Application.Progress;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;

namespace JetBrains.ReSharper.Feature.Services.Refactorings
{
  public class WorkflowExecuter : IDisposable
  {
    private readonly IDataContext myContext;
    private readonly IWorkflowHost myHost;
    private readonly LifetimeDefinition myLifetime = new LifetimeDefinition();
    private readonly Stack<IRefactoringPage> myPreviousPages = new Stack<IRefactoringPage>();
    private IRefactoringPage myCurrentPage;
    private IRefactoringPage myConflictsPage;

    public WorkflowExecuter(IDataContext context, IRefactoringWorkflow workflow, IWorkflowHost host)
    {
      myContext = context;
      Workflow = workflow;
      myHost = host;
    }

    public IRefactoringWorkflow Workflow { get; }
    public Lifetime Lifetime => myLifetime.Lifetime;
    public ISolution Solution => Workflow.Solution;

    public static void ExecuteWithCustomHost(IDataContext context, IRefactoringWorkflow workflow, IWorkflowHost host)
    {
      new WorkflowExecuter(context, workflow, host).Start();
    }

    private void Start()
    {
      Workflow.WorkflowExecuterLifetime = Lifetime;
      if (!Workflow.Initialize(myContext))
      {
        Dispose();
        return;
      }
      myHost.Initialize(this);
      var first = Workflow.FirstPendingRefactoringPage;
      if (first == null) Finish();
      else ShowPage(first);
    }

    public void MoveToNextPage()
    {
      var page = myCurrentPage;
      if (page == null || Lifetime.IsNotAlive) return;
      IRefactoringPage next = null;
      if (!Run("Commit " + page.Title, pi => next = page.Commit(pi))) return;
      myPreviousPages.Push(page);
      if (next != null)
      {
        ShowPage(next);
        return;
      }
      if (myConflictsPage == null)
      {
        ConflictSearchResult conflicts = null;
        if (!Run("Search conflicts", pi => conflicts = Workflow.SearchConflicts(pi))) return;
        if (conflicts != null && conflicts.Conflicts.Count > 0)
        {
          ShowPage(myConflictsPage = myHost.CreateConflictsPage(this, conflicts));
          return;
        }
      }
      Finish();
    }

    public void MoveToPreviousPage()
    {
      if (myPreviousPages.Count == 0 || Lifetime.IsNotAlive) return;
      var page = myCurrentPage;
      var previous = myPreviousPages.Pop();
      if (page == myConflictsPage) myConflictsPage = null;
      myHost.DisposePage(page);
      ShowPage(previous);
    }

    /// <summary>Searches the conflicts again (the conflicts page's refresh).</summary>
    public ConflictSearchResult RefreshConflicts()
    {
      ConflictSearchResult conflicts = null;
      Run("Search conflicts", pi => conflicts = Workflow.SearchConflicts(pi));
      return conflicts;
    }

    public void UpdateOnActivation()
    {
      var page = myCurrentPage;
      if (page != null) Run("Refresh " + page.Title, pi => page.RefreshContents(pi));
    }

    /// <summary>The text control the refactoring started in may be edited again.</summary>
    public void UnlockTextControl()
    {
    }

    private void ShowPage(IRefactoringPage page)
    {
      myCurrentPage = page;
      if (!Run("Initialize " + page.Title, pi => page.Initialize(pi))) return;
      if (page.DoNotShow)
      {
        MoveToNextPage();
        return;
      }
      if (!myHost.ShowPage(page, myPreviousPages.Count > 0))
        Dispose();
    }

    private void Finish()
    {
      myHost.CreateFinalizeTaskExecuter().ExecuteTask("Execute " + Workflow.Title, pi => Workflow.Execute(pi));
      Dispose();
    }

    private bool Run(string name, Action<IProgressIndicator> task) => myHost.CreateTaskExecutor(name).ExecuteTask(name, task);

    public void Dispose()
    {
      if (Lifetime.IsNotAlive) return;
      myCurrentPage = null;
      myLifetime.Terminate();
      (myHost as IDisposable)?.Dispose();
    }
  }
}
