using System.Windows.Forms;
using JetBrains.Application.Threading;
using JetBrains.ReSharper.Refactorings.ChangeSignature;
using JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows.WinFormsControls;
using JetBrains.Rider.Model.Refactorings;
using Xunit;

namespace JetBrains.ReSharper.Refactorings.UI.Tests
{
  public class PageTests
  {
    [Fact]
    public void DefaultParameterValuePageHidesTheChoicesItHasNotAndKeepsTheChosenValue()
    {
      var model = new DefaultParameterValueModel("Change Signature", "A value for the new parameter", "0", false, null, true, true);
      var page = new DefaultParameterValueWindow(model, new ShellLocks(), Lifetime.Eternal,
        new ChangeSignatureModel("Area", "double", new ChangeSignatureParameter[0]));

      // The choices below the hidden one move up into its place.
      var unique = Wizard.Find<RadioButton>(page, "myUniqueValueRb");
      Assert.False(unique.Visible);
      Assert.Equal(unique.Top, Wizard.Find<RadioButton>(page, "myCreateNewLocalRb").Top);
      Assert.True(Wizard.Find<RadioButton>(page, "myNonCompilableRb").Checked);
      Assert.False(Wizard.Find<TextBox>(page, "mySpecifyValueTextBox").Enabled);

      Wizard.Find<RadioButton>(page, "mySpecifyValueRb").Checked = true;
      Wizard.Find<TextBox>(page, "mySpecifyValueTextBox").Text = "42";

      Assert.Equal(DefaultParameterSelection.SpecifyValue, model.Selection.Value);
      Assert.Equal("42", model.SpecifyValueText.Value);
      Assert.True(Wizard.Find<TextBox>(page, "mySpecifyValueTextBox").Enabled);
    }
  }
}
