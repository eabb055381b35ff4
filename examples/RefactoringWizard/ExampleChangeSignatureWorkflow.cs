using System;
using JetBrains.Application.Progress;
using JetBrains.Application.UI.Components;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.Refactorings;
using JetBrains.ReSharper.Psi.CSharp;
using JetBrains.ReSharper.Refactorings.ChangeSignature;
using JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows.WinFormsControls;

namespace RefactoringWizardExample
{
  /// <summary>
  /// The change of the signature of a member of the example's class, <c>double member(double scale, int precision)</c>:
  /// one page, 038's ChangeSignatureWindow over the engine's model; when executed, it says what the page put in the model.
  /// </summary>
  public class ExampleChangeSignatureWorkflow : ChangeSignatureWorkflow
  {
    private readonly string myDescription;

    public ExampleChangeSignatureWorkflow(ISolution solution, IUIApplication environment, string className, string member)
      : base(solution, environment, CSharpLanguage.Instance)
    {
      myDescription = $"Change the signature of '{className}.{member}'";
      Model = new ChangeSignatureModel(member, "double", new[] {new ChangeSignatureParameter("double", "scale"), new ChangeSignatureParameter("int", "precision")});
    }

    public ChangeSignatureModel Model { get; }

    public bool Executed { get; private set; }

    public override IRefactoringPage FirstPendingRefactoringPage =>
      new ExampleWorkflow.Page(Title, myDescription, () => new ChangeSignatureWindow(new ChangeSignatureViewModel(this, Model)), () => null);

    public override bool Execute(IProgressIndicator progressIndicator)
    {
      Executed = true;
      Console.WriteLine($"executed: change the signature to '{Model.GetPreview()}' (delegate via overloading: {Model.CreateProxy})");
      return true;
    }
  }
}
