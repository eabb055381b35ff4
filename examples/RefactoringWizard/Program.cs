using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using JetBrains.Application.DataContext;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.StdApplicationUI;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Components.Fonts;
using JetBrains.Application.UI.Help;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Application.UI.Progress;
using JetBrains.Application.UI.Tooltips;
using JetBrains.Application.UI.Validation;
using JetBrains.DocumentModel;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.Refactorings;
using JetBrains.ReSharper.Feature.Services.UI.CompletionPicker;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Refactorings.UI.CommonUI;
using JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows.WinFormsControls;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.UI.PopupLayout;

namespace RefactoringWizardExample
{
  /// <summary>
  /// Does the IDE's part for part 038: makes the shell's components and a main window, runs a workflow of its own
  /// (a rename of the class named first, to the name given second, and of its overloads, then a safe delete of it: its
  /// derived type and each of its overridden members get a page) through WinformsRefactoringActionHostProvider.ExecuteRefactoring, and drives
  /// the wizard as a user would: it types a name that is no identifier (Next is off), then the new name (when Next
  /// stays off, it says why and ends), chooses on each safe-delete page and clicks Next to the conflicts page, which it
  /// prints, and Next again. Then, through the same host, a change of the signature of the first member (it types a name
  /// that is no identifier (Next is off), renames it and adds, moves and removes a parameter) and a move of the class to
  /// another folder (it empties the folder, types another, creates it and chooses the options).
  /// Usage: RefactoringWizard.exe class new-name derived-type member...
  /// </summary>
  public static class Program
  {
    [STAThread]
    public static int Main(string[] args)
    {
      if (args.Length < 4)
      {
        Console.Error.WriteLine("Usage: RefactoringWizard.exe class new-name derived-type member...");
        return 1;
      }

      var mainWindow = new MainWindow();
      var environment = CreateShell(mainWindow);
      var solution = CreateSolution("Example");
      var workflow = new ExampleWorkflow(solution, environment, args[0], args[2], args.Skip(3).ToArray());
      var changeSignature = new ExampleChangeSignatureWorkflow(solution, environment, args[1], args[3]);
      var moveToFolder = new ExampleMoveToFolderWorkflow(solution, environment, args[1], args[2]);
      var pending = new Queue<IRefactoringWorkflow>(new IRefactoringWorkflow[] {workflow, changeSignature, moveToFolder});
      var memberPages = 0;
      var timer = new Timer {Interval = 150};
      timer.Tick += (sender, e) =>
      {
        var form = Application.OpenForms.OfType<RefactoringWizardForm>().FirstOrDefault();
        if (form == null)
        {
          if (pending.Count > 0)
          {
            Shell.Instance.GetComponent<WinformsRefactoringActionHostProvider>().ExecuteRefactoring(new EmptyDataContext(), pending.Dequeue());
            return;
          }
          timer.Stop();
          mainWindow.Close();
          return;
        }
        var page = form.Content.Value;
        if (page == null || form.RunningTaskExecutor.Value != null) return;
        Console.WriteLine($"page: {page.Title} - {page.Description}");
        if (Act(form, args[1], moveToFolder.Folders, ref memberPages))
          Next(form).PerformClick();
        else
        {
          pending.Clear();
          Find<Button>(form, "myBtnCancel").PerformClick();
        }
      };
      mainWindow.Shown += (sender, e) => timer.Start();
      Application.Run(mainWindow);

      var executed = workflow.Executed && changeSignature.Executed && moveToFolder.Executed;
      Console.WriteLine(executed ? "the workflows changed the code" : "a workflow was not executed");
      return executed ? 0 : 2;
    }

    /// <summary>The user's part on the page shown, by the controls it holds; false when the new name leaves Next off.</summary>
    private static bool Act(RefactoringWizardForm form, string newName, ISet<string> folders, ref int memberPages)
    {
      if (form.Content.Value is ConflictsRefactoringPage conflicts)
      {
        foreach (var conflict in conflicts.Model.Conflicts)
          Console.WriteLine("conflict: " + conflict.Text);
        return true;
      }
      var edit = Find<NameCompletionEdit>(form);
      if (edit != null)
      {
        foreach (var name in new[] {"1" + newName, newName})
        {
          edit.Text.Value = name;
          Console.WriteLine($"typed '{name}': Next enabled = {Next(form).Enabled}");
        }
        if (!Next(form).Enabled)
        {
          var failed = Shell.Instance.GetComponent<FormValidators>().GetOrCreate(form).Failed.Select(validator => validator.Message);
          Console.Error.WriteLine($"'{newName}' can't be the new name: {string.Join("; ", failed)}");
          return false;
        }
        Find<CheckBox>(form, "mySearchTextCheckbox").Checked = true;
      }
      else if (Find<ChangeSignatureWindow>(form) != null)
        ChangeSignature(form);
      else if (Find<MoveToFolderPageControl>(form) != null)
        MoveToFolder(form, folders);
      else if (Find<RenameOverloadsWindow>(form) != null)
        Find<RadioButton>(form, "myNoRename").Checked = true;
      else if (Find<SafeDeletePage2TypeElement>(form) != null)
        Find<RadioButton>(form, "myRemoveHierarchtButton").Checked = true;
      else if (Find<SafeDeletePageOverridableMember>(form) != null)
        Find<RadioButton>(form, memberPages++ % 2 == 0 ? "myRemoveSingle" : "myRemoveAllInheritors").Checked = true;
      else if (Find<SafeDeletePageReplaceTypeUsages>(form) != null)
        Find<RadioButton>(form, "myRadioInheritor").Checked = true;
      else if (Find<SafeDeleteRemoveFilesConfirmation>(form) != null)
        Find<CheckBox>(form, "checkBox1").Checked = false;
      return true;
    }

    /// <summary>
    /// Types a name that is no identifier (Next is off), then renames the member, adds a parameter, moves it up, removes
    /// the first one and delegates via an overload.
    /// </summary>
    private static void ChangeSignature(RefactoringWizardForm form)
    {
      var preview = Find<TextBox>(form, "mySignaturePreviewTextBox");
      var parameters = Find<ParametersListControl>(form);
      var name = Find<TextBox>(form, "myNameTextBox");
      var member = name.Text;
      name.Text = "Get " + member;
      var failed = Shell.Instance.GetComponent<FormValidators>().GetOrCreate(form).Failed.Select(validator => validator.Message);
      Console.WriteLine($"typed '{name.Text}': Next enabled = {Next(form).Enabled} ({string.Join("; ", failed)})");
      name.Text = "Get" + member;
      Console.WriteLine($"renamed the member (Next enabled = {Next(form).Enabled}): " + preview.Text);
      Find<Button>(form, "myAddButton").PerformClick();
      Console.WriteLine("added a parameter: " + preview.Text);
      Find<Button>(form, "myMoveUpButton").PerformClick();
      Console.WriteLine("moved it up: " + preview.Text);
      parameters.FocusedNode = parameters.Nodes[0];
      Find<Button>(form, "myRemoveButton").PerformClick();
      Console.WriteLine("removed the first: " + preview.Text);
      Find<RadioButton>(form, "myCreateProxyRadio").Checked = true;
    }

    /// <summary>
    /// Empties the target folder (Next is off), types an existing one and then a new one, creates it, puts the classes
    /// into separate files and changes two options.
    /// </summary>
    private static void MoveToFolder(RefactoringWizardForm form, ISet<string> folders)
    {
      var folder = Find<CompletionPickerEdit>(form);
      var createFolder = Find<Button>(form, "myButtonCreateFolder");
      foreach (var name in new[] {"", "Model", "Model/Moved"})
      {
        folder.Text.Value = name;
        Console.WriteLine($"target folder '{name}': Next enabled = {Next(form).Enabled}, Create folder enabled = {createFolder.Enabled}");
      }
      createFolder.PerformClick();
      Console.WriteLine($"clicked Create folder: folder created = {folders.Contains(folder.Text.Value)}, Create folder enabled = {createFolder.Enabled}");
      Find<RadioButton>(form, "myRadioMakeFlat").Checked = true;
      Find<CheckBox>(form, "myCheckFixVisibility").Checked = false;
      Find<CheckBox>(form, "myCheckSearchInRelatedFiles").Checked = true;
    }

    private static Button Next(RefactoringWizardForm form) => Find<Button>(form, "myBtnContinue");

    private static T Find<T>(Control root, string name = null) where T : Control =>
      root.Controls.Cast<Control>().Select(child => child as T != null && (name == null || child.Name == name) ? (T) child : Find<T>(child, name))
        .FirstOrDefault(found => found != null);

    /// <summary>The shell's components, as the IDE makes them (the tests make theirs here too).</summary>
    public static IUIApplication CreateShell(IMainWindow mainWindow)
    {
      var locks = new ShellLocks();
      var environment = new UIApplication {ShellLocks = locks, Threading = locks, MainWindow = mainWindow};
      var hookManager = new WindowsHookManager();
      var tooltipManager = new TooltipManager();
      var popupWindowContext = new MainWindowPopupWindowContext();
      var popupWindowManager = new PopupWindowManager();
      foreach (var component in new object[]
               {
                 environment, locks, environment.Theming, environment.Settings, environment.WindowBranding, hookManager,
                 new FormValidators(), new HelpSystem(), new DocumentSettings(), new FontsManager(), new UITaskExecutor(),
                 new WorkerThreadShop(), new WinformsRefactoringActionHostProvider(), tooltipManager, popupWindowContext,
                 popupWindowManager, new ActionManager(),
                 new CompletionPickerEditComponents(environment, tooltipManager, hookManager, popupWindowContext, popupWindowManager)
               })
        Shell.Instance.Register(component);
      return environment;
    }

    /// <summary>A solution with its code model, as the IDE opens it (the tests open theirs here too).</summary>
    public static Solution CreateSolution(string name)
    {
      var solution = new Solution(name);
      solution.Register(new PsiServices {Solution = solution});
      return solution;
    }

    /// <summary>The context of the action that starts the refactoring: the example's workflow needs none.</summary>
    private sealed class EmptyDataContext : IDataContext
    {
      public T GetData<T>(DataConstant<T> key) where T : class => null;
      public T TryGetComponent<T>() where T : class => null;
    }

    /// <summary>The IDE's main window, which the wizard is shown over.</summary>
    public sealed class MainWindow : Form, IMainWindow
    {
      public MainWindow()
      {
        Text = "IDE";
        Width = 800;
        Height = 600;
      }
    }
  }
}
