/*
 * A WinForms page that chooses what happens to usages of a deleted type: report a conflict, or
 * replace them with a base type or a derived type. The model is bound for the control's WinForms
 * lifetime, and only then are the designer controls built. The captions are filled with BaseName
 * and InheritorName, and each replacement option is enabled only when its name is non-empty.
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

  public partial class SafeDeletePageReplaceTypeUsages : UserControl
  {
    private readonly SafeDeleteReplaceTypeUsagesModel myModel;

    public SafeDeletePageReplaceTypeUsages(SafeDeleteReplaceTypeUsagesModel model, IRefactoringWorkflow workflow)
    {
      myModel = model;

      var lifetime = this.DefineWinFormsLifetime(workflow.WorkflowExecuterLifetime);
      var protocol = new LocalProtocolStub(workflow.Environment.ShellLocks);
      model.Identify(protocol.Identities);
      model.Bind(lifetime, protocol, "SafeDeletePageReplaceTypeUsages");
      
      InitializeComponent();

      myRadioConflict.Enabled = true;

      myRadionBaseType.Text = String.Format(myRadionBaseType.Text, model.BaseName);
      // An empty BaseName disables this option and leaves the caption "Replace with base type "
      // ending in a space.
      myRadionBaseType.Enabled = model.BaseName != "";

      myRadioInheritor.Text = String.Format(myRadioInheritor.Text, model.InheritorName);
      myRadioInheritor.Enabled = model.InheritorName != "";

      myRadioInheritor.CheckedChanged += RadioOnCheckedChanged;
      myRadioConflict.CheckedChanged += RadioOnCheckedChanged;
      myRadionBaseType.CheckedChanged += RadioOnCheckedChanged;
    }

    private void RadioOnCheckedChanged(object sender, EventArgs eventArgs)
    {
      // Starts from the conflict value and lets a checked inheritor or base button override it.
      // With the conflict button checked, or none checked, the conflict value is stored. Base is
      // tested last, so it wins if both read as checked.
      var enumvalue = SafeDeleteReplaceTypeUsagesEnum.RIPORT_ERROR;
      if (myRadioInheritor.Checked)
        enumvalue = SafeDeleteReplaceTypeUsagesEnum.INHERITOR;
      if (myRadionBaseType.Checked)
        enumvalue = SafeDeleteReplaceTypeUsagesEnum.BASE;

      myModel.ReplaceType.Value = enumvalue;
    }
  }
}
