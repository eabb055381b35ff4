/*
 * Runs the example wizard end to end by clicking its buttons. It checks the order of its pages,
 * that each page's choices reach the workflow's Results, that the conflicts page can be left with
 * Back, that Next follows name validation, and that Cancel executes nothing. It also checks that
 * the window position is saved and restored.
 */
using System.Linq;
using System.Windows.Forms;
using JetBrains.Application.Settings;
using JetBrains.ReSharper.Feature.Services.Refactorings;
using JetBrains.ReSharper.Feature.Services.UI.CompletionPicker;
using JetBrains.ReSharper.Refactorings.UI.CommonUI;
using JetBrains.ReSharper.Resources.Shell;
using Xunit;

namespace JetBrains.ReSharper.Refactorings.UI.Tests
{
  public class WizardTests
  {
    [Fact]
    public void WizardWalksTheWorkflowsPagesToTheConflictsPageAndEnds()
    {
      var wizard = new Wizard("Shape", "Area", "Perimeter");
      wizard.Find<NameCompletionEdit>().Text.Value = "Figure";
      var titles = new[] {wizard.Title}.ToList();
      // Next is clicked until the wizard disposes its form, and a title is recorded only while the
      // form still exists, since the last click disposes it.
      while (!wizard.Form.IsDisposed)
      {
        wizard.Next.PerformClick();
        if (!wizard.Form.IsDisposed) titles.Add(wizard.Title);
      }

      // The conflicts page is the last page, so the final Next both executes the workflow and
      // closes the form.
      Assert.Equal(new[] {"Rename", "Rename", "Safe Delete", "Safe Delete", "Safe Delete", "Safe Delete", "Safe Delete", "Conflicts were found"}, titles);
      Assert.True(wizard.Workflow.Executed);
      // Ending the wizard also terminates the workflow's executer lifetime.
      Assert.True(wizard.Workflow.WorkflowExecuterLifetime.IsNotAlive);
    }

    [Fact]
    public void PageInputReachesTheWorkflow()
    {
      var wizard = new Wizard();
      wizard.Find<NameCompletionEdit>().Text.Value = "Figure";
      wizard.Find<CheckBox>("mySearchTextCheckbox").Checked = true;
      wizard.Next.PerformClick();
      wizard.Find<RadioButton>("myNoRename").Checked = true;
      wizard.Next.PerformClick();
      wizard.Find<RadioButton>("myRemoveHierarchtButton").Checked = true;
      wizard.Next.PerformClick();
      wizard.Find<RadioButton>("myRemoveSingle").Checked = true;
      wizard.NextUntil(null);

      // The first four Results lines follow the order of the pages whose choices were set above.
      Assert.Equal("rename 'Shape' to 'Figure' (file too: False, text too: True)", wizard.Workflow.Results[0]);
      Assert.Equal("rename overloads too: False", wizard.Workflow.Results[1]);
      Assert.Equal("delete derived types too: True", wizard.Workflow.Results[2]);
      Assert.Equal("delete of 'Area': SINGLE", wizard.Workflow.Results[3]);
    }

    [Fact]
    public void ConflictsPageListsTheWorkflowsConflictsAndBackLeavesIt()
    {
      var wizard = new Wizard();
      wizard.Find<NameCompletionEdit>().Text.Value = "Figure";
      wizard.NextUntil("Conflicts were found");

      var page = Assert.IsType<ConflictsRefactoringPage>(wizard.Form.Content.Value);
      Assert.Equal(new[] {"WARNING: 'Circle.Area' overrides a member of class 'Figure'"}, page.Model.Conflicts.Select(c => c.Text));
      // While the conflicts page is shown, its model must be bound.
      Assert.True(page.Model.IsBound);

      wizard.Find<Button>("myBtnBack").PerformClick();
      Assert.Equal("Safe Delete", wizard.Title);
      // Back from the conflicts page returns to the last Safe Delete page without executing
      // anything.
      Assert.False(wizard.Workflow.Executed);
    }

    [Fact]
    public void NextIsOffForTheOldNameAnEmptyNameAndANameThatIsNoIdentifier()
    {
      var wizard = new Wizard();
      var edit = wizard.Find<NameCompletionEdit>();

      // Next starts disabled before any name is typed.
      Assert.False(wizard.Next.Enabled);
      foreach (var name in new[] {"", "1Figure", "Fig ure"})
      {
        edit.Text.Value = name;
        // The name is passed as the assertion message, so a failure shows which name enabled Next.
        Assert.False(wizard.Next.Enabled, name);
      }
      edit.Text.Value = "Figure";
      Assert.True(wizard.Next.Enabled);
      edit.Text.Value = "Shape";
      // Typing the old name back disables Next again, so a rename to the same name cannot proceed.
      Assert.False(wizard.Next.Enabled);
    }

    [Fact]
    public void CancelClosesTheWizardWithoutChangingTheCode()
    {
      var wizard = new Wizard();
      wizard.Find<NameCompletionEdit>().Text.Value = "Figure";
      wizard.Next.PerformClick();

      wizard.Find<Button>("myBtnCancel").PerformClick();

      Assert.True(wizard.Form.IsDisposed);
      Assert.False(wizard.Workflow.Executed);
      // Only the first page's result was recorded, and Cancel added none.
      Assert.Single(wizard.Workflow.Results);
      Assert.True(wizard.Workflow.WorkflowExecuterLifetime.IsNotAlive);
    }

    [Fact]
    public void WizardReopensWhereItWasOverTheMainWindow()
    {
      var first = new Wizard();
      first.Form.Location = new System.Drawing.Point(110, 70);
      first.Find<Button>("myBtnCancel").PerformClick();

      // Settings are read application-wide, so the second wizard sees what the first one saved
      // when it was cancelled.
      var saved = Wizard.Settings.BindToContextTransient(ContextRange.ApplicationWide)
        .GetValue((RefactoringWizardWindowSettings s) => s.Location);
      // The form stood at 110,70 but 100,50 is saved, which is 10,20 less, and the second wizard
      // is placed back at 110,70, so the position is kept relative to the main window.
      Assert.Equal((100.0, 50.0), (saved.X, saved.Y));

      var second = new Wizard();
      Assert.Equal(new System.Drawing.Point(110, 70), second.Form.Location);
      second.Find<Button>("myBtnCancel").PerformClick();
    }
  }
}
