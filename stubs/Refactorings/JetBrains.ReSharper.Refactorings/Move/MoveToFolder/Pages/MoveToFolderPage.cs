// Stand-in for the IDE's refactoring engine
// (JetBrains.ReSharper.Refactorings.Move.MoveToFolder.Pages.MoveToFolderPage): the page of a move to another folder,
// which checks the target folder as it changes and the types chosen, and creates the folder when asked. Plain: the
// checks ask for a folder and that some type is included; their messages go to the model; the folder can be created
// while the workflow has none of that name, and creating it adds it to the workflow's folders.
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
      model.FolderName.Advise(workflow.WorkflowExecuterLifetime, folder =>
      {
        model.TextfieldValidationResult.Value = string.IsNullOrWhiteSpace(folder) ? "Specify the target folder" : "";
        UpdateCreateFolderEnabled();
      });
      model.CreateClicked.Advise(workflow.WorkflowExecuterLifetime, () =>
      {
        workflow.Folders.Add(model.FolderName.Value);
        UpdateCreateFolderEnabled();
      });
    }

    private void UpdateCreateFolderEnabled() =>
      myModel.CreateFolderEnabled.Value = myModel.TextfieldValidationResult.Value == "" && !myWorkflow.Folders.Contains(myModel.FolderName.Value);

    public void UpdateTreeValidation() =>
      myModel.TreeValidationResult.Value = myWorkflow.AllHierarchyItems().Any(item => item is MoveToFolderHierarchyDeclarationItem && item.IncludedProperty.Value)
        ? "" : "Select at least one type to move";
  }
}
