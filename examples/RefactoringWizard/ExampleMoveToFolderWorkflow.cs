using System;
using System.Linq;
using JetBrains.Application.Progress;
using JetBrains.Application.UI.Components;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.Refactorings;
using JetBrains.ReSharper.Refactorings.Move.MoveToFolder;
using JetBrains.ReSharper.Refactorings.Move.MoveToFolder.Pages;
using JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows.WinFormsControls;
using JetBrains.Rider.Model.Refactorings;

namespace RefactoringWizardExample
{
  /// <summary>
  /// The move of the example's class to another folder: the folder "Model" holds a file of the class (chosen) and one of
  /// its derived type; one page, 038's MoveToFolderPageControl over the engine's page and the front end's model; when
  /// executed, it says what the page put in the model.
  /// </summary>
  public class ExampleMoveToFolderWorkflow : MoveToFolderWorkflow
  {
    public ExampleMoveToFolderWorkflow(ISolution solution, IUIApplication environment, string className, string derivedType)
      : base(solution, environment, new[] {Folder("Model", className, derivedType)})
    {
      Model = new MoveToFolderModel(Title, $"Move '{className}' to another folder", "Model");
    }

    public MoveToFolderModel Model { get; }

    public bool Executed { get; private set; }

    public override IRefactoringPage FirstPendingRefactoringPage
    {
      get
      {
        var page = new MoveToFolderPage(this, Model);
        return new ExampleWorkflow.Page(Model, () => new MoveToFolderPageControl(this, page, Model), () => null);
      }
    }

    public override bool Execute(IProgressIndicator progressIndicator)
    {
      Executed = true;
      var types = AllHierarchyItems().OfType<MoveToFolderHierarchyDeclarationItem>().Where(item => item.IncludedProperty.Value);
      Console.WriteLine($"executed: move {string.Join(", ", types)} to '{Model.FolderName.Value}' (separate files: {Model.MoveToSeparateFiles.Value}, " +
                        $"fix namespaces: {Model.FixNamespaces.Value}, fix visibility: {Model.FixVisibility.Value}, search in related files: {Model.SearchInRelatedFiles.Value})");
      return true;
    }

    private static MoveToFolderHierarchyItem Folder(string name, params string[] types)
    {
      var folder = new MoveToFolderHierarchyItem(name);
      foreach (var type in types)
      {
        var file = new MoveToFolderHierarchyItem(type + ".cs");
        file.Children.Add(new MoveToFolderHierarchyDeclarationItem(type, null) {IncludedProperty = {Value = type == types[0]}});
        folder.Children.Add(file);
      }
      return folder;
    }
  }
}
