/*
 * A WinForms page that offers three ways to delete an overridable member. It is bound to its model
 * through a local protocol stub for the given lifetime. After the designer builds the three radio
 * buttons, the inheritors option is captioned with the model's BaseName and enabled only when
 * EnableInheritor is set. Any change maps the checked button to a ReplaceType value.
 */
namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows.WinFormsControls
{
  using System;
  using System.Windows.Forms;
  using JetBrains.Application.UI.Components;
  using JetBrains.DataFlow;
  using JetBrains.Platform.RdFramework;
  using JetBrains.Rider.Model.Refactorings;

  public partial class SafeDeletePageOverridableMember : UserControl
  {
    private readonly SafeDeleteOverridableMemberModel myModel;

    public SafeDeletePageOverridableMember(SafeDeleteOverridableMemberModel model, Lifetime lifetime, IUIApplication application)
    {
      myModel = model;
      
      var protocol = new LocalProtocolStub(application.ShellLocks);
      model.Identify(protocol.Identities);
      model.Bind(lifetime, protocol, "SafeDeletePageOverridableMember.LocalProtocolStub");

      InitializeComponent();

      // The caption is formatted once, so a later change to BaseName does not update it.
      myRemoveAllInheritors.Text = String.Format(myRemoveAllInheritors.Text, myModel.BaseName);
      myRemoveAllInheritors.Enabled = myModel.EnableInheritor;

      myRemoveAllInheritors.CheckedChanged += OnCheckedChanged;
      myRemoveAllRadio.CheckedChanged += OnCheckedChanged;
      myRemoveSingle.CheckedChanged += OnCheckedChanged;
    }

    private void OnCheckedChanged(object sender, EventArgs eventArgs)
    {
      // The buttons are tested in a fixed order. If none is checked, as before the first pick,
      // ReplaceType keeps its current value.
      if (myRemoveAllInheritors.Checked)
        myModel.ReplaceType.Value = SafeDeleteOverridableMemberEnum.WHOLE_HEIRARCHY;
      else if (myRemoveAllRadio.Checked)
        myModel.ReplaceType.Value = SafeDeleteOverridableMemberEnum.ALL;
      else if (myRemoveSingle.Checked) 
        myModel.ReplaceType.Value = SafeDeleteOverridableMemberEnum.SINGLE;
    }
  }
}
