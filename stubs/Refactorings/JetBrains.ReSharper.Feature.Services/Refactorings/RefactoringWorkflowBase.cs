// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Feature.Services.Refactorings): what the workflows
// have in common: the solution, the UI application, the executer's lifetime and the components they look up (the
// solution's, else the shell's). Plain.
using JetBrains.Application.Components;
using JetBrains.Application.DataContext;
using JetBrains.Application.Progress;
using JetBrains.Application.UI.Components;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Resources.Shell;

namespace JetBrains.ReSharper.Feature.Services.Refactorings
{
  public abstract class RefactoringWorkflowBase : IRefactoringWorkflow
  {
    protected RefactoringWorkflowBase(ISolution solution, IUIApplication environment)
    {
      Solution = solution;
      Environment = environment;
    }

    public abstract string Title { get; }
    public virtual string HelpKeyword => null;
    public virtual bool HasUI => true;
    public virtual bool MightModifyManyDocuments => false;
    public ISolution Solution { get; }
    public IUIApplication Environment { get; }
    public Lifetime WorkflowExecuterLifetime { get; set; } = Lifetime.Eternal;

    public T GetComponent<T>() where T : class =>
      (Solution as ComponentContainer)?.TryGetComponent<T>() ?? Shell.Instance.GetComponent<T>();

    public virtual bool Initialize(IDataContext context) => true;
    public abstract IRefactoringPage FirstPendingRefactoringPage { get; }
    public virtual ConflictSearchResult SearchConflicts(IProgressIndicator progressIndicator) => null;
    public abstract bool Execute(IProgressIndicator progressIndicator);
  }
}
