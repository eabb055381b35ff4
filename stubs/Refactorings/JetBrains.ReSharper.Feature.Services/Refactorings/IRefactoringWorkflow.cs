// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Feature.Services.Refactorings.IRefactoringWorkflow): a
// refactoring: its pages, then the search for conflicts, then the change of the code. Plain: what the executer and the
// UI ask of it.
using JetBrains.Application.DataContext;
using JetBrains.Application.Progress;
using JetBrains.Application.UI.Components;
using JetBrains.ProjectModel;

namespace JetBrains.ReSharper.Feature.Services.Refactorings
{
  public interface IRefactoringWorkflow
  {
    string Title { get; }
    string HelpKeyword { get; }
    bool HasUI { get; }
    bool MightModifyManyDocuments { get; }
    ISolution Solution { get; }
    IUIApplication Environment { get; }

    /// <summary>Lives while an executer runs the workflow; the executer sets it.</summary>
    Lifetime WorkflowExecuterLifetime { get; set; }

    T GetComponent<T>() where T : class;

    /// <summary>Takes the refactoring's context; false stops the refactoring.</summary>
    bool Initialize(IDataContext context);

    IRefactoringPage FirstPendingRefactoringPage { get; }

    /// <summary>Looks for what the refactoring would break, once its pages are committed.</summary>
    ConflictSearchResult SearchConflicts(IProgressIndicator progressIndicator);

    /// <summary>Changes the code; false when it did not.</summary>
    bool Execute(IProgressIndicator progressIndicator);
  }
}
