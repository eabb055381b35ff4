/*
 * Drives single wizard pages, and whole wizards of the example workflows, through their WinForms
 * controls found by name. The tests check that what the user sets reaches the page models and
 * workflows, and that Next is enabled only for valid input. The default parameter value and rename
 * overloads pages are built directly on a model. The change signature and move to folder tests
 * build a Wizard whose factory stores the workflow it creates, so the test can inspect that
 * workflow afterwards.
 */
using System.Linq;
using System.Windows.Forms;
using JetBrains.Application.Threading;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.UI.CompletionPicker;
using JetBrains.ReSharper.Refactorings.ChangeSignature;
using JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows.WinFormsControls;
using JetBrains.Rider.Model.Refactorings;
using RefactoringWizardExample;
using Xunit;

namespace JetBrains.ReSharper.Refactorings.UI.Tests
{
  public class PageTests
  {
    [Fact]
    public void DefaultParameterValuePageHidesTheChoicesItHasNotAndKeepsTheChosenValue()
    {
      // With this model the page must start with the unique value choice hidden, the
      // non-compilable choice checked and the value box disabled, as asserted below.
      var model = new DefaultParameterValueModel("Change Signature", "A value for the new parameter", "0", false, null, true, true);
      var page = new DefaultParameterValueWindow(model, new ShellLocks(), Lifetime.Eternal,
        new ChangeSignatureModel("Area", "double", new ChangeSignatureParameter[0]));

      // The choices below the hidden one move up into its place.
      var unique = Wizard.Find<RadioButton>(page, "myUniqueValueRb");
      Assert.False(unique.Visible);
      Assert.Equal(unique.Top, Wizard.Find<RadioButton>(page, "myCreateNewLocalRb").Top);
      Assert.True(Wizard.Find<RadioButton>(page, "myNonCompilableRb").Checked);
      // The value box is enabled only while its own choice is selected: it is disabled now and
      // enabled once the specify-value choice is checked below.
      Assert.False(Wizard.Find<TextBox>(page, "mySpecifyValueTextBox").Enabled);

      Wizard.Find<RadioButton>(page, "mySpecifyValueRb").Checked = true;
      Wizard.Find<TextBox>(page, "mySpecifyValueTextBox").Text = "42";

      // Checking the radio button and typing the text must update the model's Selection and
      // SpecifyValueText, so the binding runs from the controls to the model and not only the
      // other way.
      Assert.Equal(DefaultParameterSelection.SpecifyValue, model.Selection.Value);
      Assert.Equal("42", model.SpecifyValueText.Value);
      Assert.True(Wizard.Find<TextBox>(page, "mySpecifyValueTextBox").Enabled);
    }

    [Fact]
    public void RenameOverloadsPageShowsTheModelsChoice()
    {
      var model = new RenameOverloadsPage("Rename", "'Shape' has overloaded constructors");
      // The value is set to false before the window is built, so the check below shows that the
      // window takes its initial state from the model.
      model.RenameOverloads.Value = false;
      var page = new RenameOverloadsWindow(new ExampleWorkflow(new Solution("Tests"), null, "Shape", "Circle", new[] {"Area"}), model);

      Assert.True(Wizard.Find<RadioButton>(page, "myNoRename").Checked);
      Assert.False(Wizard.Find<RadioButton>(page, "myYesRename").Checked);
    }

    [Fact]
    public void ChangeSignaturePageKeepsNextOffForANameThatIsNoIdentifierAndWritesTheUsersChoicesIntoItsModel()
    {
      ExampleChangeSignatureWorkflow workflow = null;
      // The workflow is captured inside the factory the Wizard calls, because the wizard builds it
      // internally with its own environment.
      var wizard = new Wizard(environment => workflow = new ExampleChangeSignatureWorkflow(Program.CreateSolution("Tests"), environment, "Shape", "Area"));
      var parameters = wizard.Find<ParametersListControl>();

      // A name containing a space is not an identifier, so Next stays disabled until the space is
      // removed.
      wizard.Find<TextBox>("myNameTextBox").Text = "Measure it";
      Assert.False(wizard.Next.Enabled);
      wizard.Find<TextBox>("myNameTextBox").Text = "Measure";
      Assert.True(wizard.Next.Enabled);
      wizard.Find<CompletionPickerEdit>("myReturnTypeTextBox").Text.Value = "float";
      // The sequence add, move up, then remove the focused first node must leave exactly the two
      // parameters shown in the preview below, in that order.
      wizard.Find<Button>("myAddButton").PerformClick();
      wizard.Find<Button>("myMoveUpButton").PerformClick();
      parameters.FocusedNode = parameters.Nodes[0];
      wizard.Find<Button>("myRemoveButton").PerformClick();
      wizard.Find<RadioButton>("myCreateProxyRadio").Checked = true;

      // The preview already reflects the new return type, the name and the parameter edits before
      // Next is clicked.
      Assert.Equal("float Measure(object parameter3, int precision)", wizard.Find<TextBox>("mySignaturePreviewTextBox").Text);
      wizard.Next.PerformClick();
      Assert.True(workflow.Executed);
      // Clicking Next executes the workflow, and the name, return type and proxy choice must be
      // copied into its model.
      Assert.Equal(("Measure", "float", true), (workflow.Model.Name, workflow.Model.ReturnTypeName, workflow.Model.CreateProxy));
      Assert.Equal(new[] {"object parameter3", "int precision"}, workflow.Model.ChangeSignatureParameters.Select(p => p.ToString()));
    }

    [Fact]
    public void MoveToFolderPageWritesTheUsersChoicesIntoItsModelAndAnEmptyFolderKeepsNextOffAndCreateFolderOnlyANewOne()
    {
      ExampleMoveToFolderWorkflow workflow = null;
      var wizard = new Wizard(environment => workflow = new ExampleMoveToFolderWorkflow(Program.CreateSolution("Tests"), environment, "Shape", "Circle"));
      var folder = wizard.Find<CompletionPickerEdit>();
      var createFolder = wizard.Find<Button>("myButtonCreateFolder");
      var tree = wizard.Find<MoveToFolderTreeView>();
      // The derived type's hierarchy item is looked up by name, and the tree toggle below must set
      // its IncludedProperty.
      var derivedType = workflow.AllHierarchyItems().Single(item => item.Name == "Circle");

      // An empty folder name disables both Next and the create folder button.
      folder.Text.Value = "";
      Assert.False(wizard.Next.Enabled);
      Assert.False(createFolder.Enabled);
      folder.Text.Value = "Shapes/Round";
      Assert.True(createFolder.Enabled);
      createFolder.PerformClick();
      Assert.Contains("Shapes/Round", workflow.Folders);
      // After creation the button turns off for that folder, and it is also off for Model, so it
      // is enabled only for a folder name that is not yet present.
      Assert.False(createFolder.Enabled);
      folder.Text.Value = "Model";
      Assert.False(createFolder.Enabled);
      folder.Text.Value = "Shapes/Round";
      wizard.Find<RadioButton>("myRadioMakeFlat").Checked = true;
      wizard.Find<CheckBox>("myCheckFixNamespaces").Checked = false;
      wizard.Find<CheckBox>("myCheckSearchInRelatedFiles").Checked = true;
      tree.ToggleNodeState(tree.Model.GetNodes(derivedType).Single());

      Assert.True(wizard.Next.Enabled);
      wizard.Next.PerformClick();
      Assert.True(workflow.Executed);
      var model = workflow.Model;
      // Choosing the flat option sets MoveToSeparateFiles to true, and FixVisibility is true
      // although the test never touches it.
      Assert.Equal(("Shapes/Round", true, false, true, true),
        (model.FolderName.Value, model.MoveToSeparateFiles.Value, model.FixNamespaces.Value, model.FixVisibility.Value, model.SearchInRelatedFiles.Value));
      Assert.True(derivedType.IncludedProperty.Value);
    }
  }
}
