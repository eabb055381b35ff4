// Stand-in for the IDE's refactoring engine
// (JetBrains.ReSharper.Refactorings.ChangeSignature.ChangeSignatureViewModel): the automation of the change-signature
// page: the workflow and the signature being changed. Plain: it keeps what it is given.
using JetBrains.Application.UI.UIAutomation;

namespace JetBrains.ReSharper.Refactorings.ChangeSignature
{
  public class ChangeSignatureViewModel : AAutomation
  {
    public ChangeSignatureViewModel(ChangeSignatureWorkflow workflow, ChangeSignatureModel model)
    {
      Workflow = workflow;
      Model = model;
    }

    public ChangeSignatureWorkflow Workflow { get; }
    public ChangeSignatureModel Model { get; }
  }
}
