// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.Rename.RenameWorkflow): a rename: its
// data model; its pages and the change of the code are the subclass's. Plain.
using JetBrains.Application.UI.Components;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.Refactorings;

namespace JetBrains.ReSharper.Refactorings.Rename
{
  public abstract class RenameWorkflow : RefactoringWorkflowBase
  {
    protected RenameWorkflow(ISolution solution, IUIApplication environment, RenameDataModel dataModel) : base(solution, environment)
    {
      DataModel = dataModel;
    }

    public RenameDataModel DataModel { get; }

    public override string Title => "Rename";
    public override string HelpKeyword => "Refactorings__Rename";
    public override bool MightModifyManyDocuments => true;
  }
}
