// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Feature.Services.Refactorings.IWorkflowHost): the UI
// that shows a running workflow's pages.
using JetBrains.Application.Progress;

namespace JetBrains.ReSharper.Feature.Services.Refactorings
{
  public interface IWorkflowHost
  {
    void Initialize(WorkflowExecuter executer);
    ITaskExecutor CreateTaskExecutor(string taskName);
    IRefactoringPage CreateConflictsPage(WorkflowExecuter executer, ConflictSearchResult conflicts);
    ITaskExecutor CreateFinalizeTaskExecuter();
    void ShowMessage(string text, string title);
    void DisposePage(IRefactoringPage page);

    /// <summary>Shows the page; false when the host can't (it was closed).</summary>
    bool ShowPage(IRefactoringPage page, bool hasBack);
  }
}
