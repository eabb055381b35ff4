// Stand-in for the IDE's refactoring engine
// (JetBrains.ReSharper.Refactorings.Move.MoveToFolder.Pages.MoveToFolderPage): the page of a move to another folder,
// which checks the target folder as it changes and the types chosen. Plain: the checks ask for a folder and that some
// type is included; their messages go to the model.
using System.Linq;
using JetBrains.Rider.Model.Refactorings;

namespace JetBrains.ReSharper.Refactorings.Move.MoveToFolder.Pages
{
  public class MoveToFolderPage
  {
    private readonly MoveToFolderWorkflow myWorkflow;
    private readonly MoveToFolderModel myModel;

    public MoveToFolderPage(MoveToFolderWorkflow workflow, MoveToFolderModel model)
    {
      myWorkflow = workflow;
      myModel = model;
      model.FolderName.Advise(workflow.WorkflowExecuterLifetime,
        folder => model.TextfieldValidationResult.Value = string.IsNullOrWhiteSpace(folder) ? "Specify the target folder" : "");
    }

    public void UpdateTreeValidation() =>
      myModel.TreeValidationResult.Value = myWorkflow.AllHierarchyItems().Any(item => item is MoveToFolderHierarchyDeclarationItem && item.IncludedProperty.Value)
        ? "" : "Select at least one type to move";
  }
}
