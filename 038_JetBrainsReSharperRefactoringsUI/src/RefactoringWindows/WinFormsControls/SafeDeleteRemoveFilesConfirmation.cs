/*
 * A WinForms check box that asks whether empty files are removed, kept in step with the model's
 * DeleteFiles value. The model is bound for the control's WinForms lifetime before the designer
 * builds the box. The box starts from the current DeleteFiles value, and every toggle writes back
 * to it.
 */
namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows.WinFormsControls
{
  using System;
  using System.Windows.Forms;
  using JetBrains.Application.UI.Automation;
  using JetBrains.DataFlow;
  using JetBrains.Platform.RdFramework;
  using JetBrains.ReSharper.Feature.Services.Refactorings;
  using JetBrains.Rider.Model.Refactorings;

  public partial class SafeDeleteRemoveFilesConfirmation : UserControl
  {
    public SafeDeleteRemoveFilesConfirmation(SafeDeleteDeleteFilesModel model, IRefactoringWorkflow workflow)
    {
      var lifetime = this.DefineWinFormsLifetime(workflow.WorkflowExecuterLifetime);
      var protocol = new LocalProtocolStub(workflow.Environment.ShellLocks);
      model.Identify(protocol.Identities);
      model.Bind(lifetime, protocol, "SafeDeletePage2TypeElement");
      
      InitializeComponent();

      // Checked is set before the handler is attached, so loading the initial value is never
      // written back to the model.
      myRemoveFilesCheck.Checked = model.DeleteFiles.Value;
      myRemoveFilesCheck.CheckedChanged += (sender, args) => model.DeleteFiles.Value = myRemoveFilesCheck.Checked;
    }
  }
}
