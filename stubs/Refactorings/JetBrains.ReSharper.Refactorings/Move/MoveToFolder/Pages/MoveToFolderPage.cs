// Stand-in for the IDE's refactoring engine
// (JetBrains.ReSharper.Refactorings.Move.MoveToFolder.Pages.MoveToFolderPage): the page of a move to another folder,
// which checks the types chosen. Plain: the check asks that some type is included; its message goes to the model.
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
    }

    public void UpdateTreeValidation() =>
      myModel.TreeValidationResult.Value = myWorkflow.AllHierarchyItems().Any(item => item is MoveToFolderHierarchyDeclarationItem && item.IncludedProperty.Value)
        ? "" : "Select at least one type to move";
  }
}
