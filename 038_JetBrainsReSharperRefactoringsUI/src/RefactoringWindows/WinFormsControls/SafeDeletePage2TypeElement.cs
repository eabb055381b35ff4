/*
 * A WinForms page that asks whether to delete only the type or the type and all its derived types.
 * Its model is bound through a local protocol stub for the control's WinForms lifetime before the
 * designer controls are built. The {0} placeholders in the captions are then filled with the
 * element kind. Either radio button's change stores whether the hierarchy option is checked.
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
  using JetBrains.Util;

  public partial class SafeDeletePage2TypeElement : UserControl
  {
    private readonly SafeDeleteInheritorsPageModel myModel;

    public SafeDeletePage2TypeElement(SafeDeleteInheritorsPageModel model, string elementKind, IRefactoringWorkflow workflow)
    {
      myModel = model;

      var protocol = new LocalProtocolStub(workflow.Environment.ShellLocks);
      model.Identify(protocol.Identities);
      model.Bind(this.DefineWinFormsLifetime(workflow.WorkflowExecuterLifetime), protocol, "SafeDeletePage2TypeElement");

      InitializeComponent();

      myRemoveSingleButton.Text = String.Format(myRemoveSingleButton.Text, elementKind);
      myRemoveHierarchtButton.Text = String.Format(myRemoveHierarchtButton.Text, elementKind);
      // Only the label is capitalized, because the kind starts its sentence.
      myLableText.Text = StringUtil.Capitalize(String.Format(myLableText.Text, elementKind));

      myRemoveHierarchtButton.CheckedChanged += RadioButtonCheckedChange;
      myRemoveSingleButton.CheckedChanged += RadioButtonCheckedChange;
    }

    void RadioButtonCheckedChange(object sender, EventArgs eventArgs)
    {
      // Only the hierarchy button is read, so choosing the single option stores false. Neither
      // button starts checked, so DeleteInheritors keeps the model's value until the user picks
      // one.
      myModel.DeleteInheritors.Value = myRemoveHierarchtButton.Checked;
    }
  }
}
