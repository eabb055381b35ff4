using System;
using System.Linq;
using System.Windows.Forms;
using JetBrains.Application.DataContext;
using JetBrains.Application.Settings;
using JetBrains.Application.UI.Components;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.Refactorings;
using JetBrains.ReSharper.Refactorings.UI.CommonUI;
using JetBrains.ReSharper.Resources.Shell;
using RefactoringWizardExample;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JetBrains.ReSharper.Refactorings.UI.Tests
{
  /// <summary>The IDE's part around one run of the wizard: the shell, a main window and one of the example's workflows.</summary>
  internal sealed class Wizard
  {
    public Wizard(string className = "Shape", params string[] members)
      : this(environment => new ExampleWorkflow(new Solution("Tests"), environment, className, "Circle", members.Length == 0 ? new[] {"Area"} : members))
    {
    }

    /// <summary>A run of another workflow of the example's, made over the shell's application.</summary>
    public Wizard(Func<IUIApplication, IRefactoringWorkflow> createWorkflow)
    {
      var mainWindow = new Program.MainWindow {StartPosition = FormStartPosition.Manual, Location = new System.Drawing.Point(10, 20)};
      var environment = (UIApplication) Program.CreateShell(mainWindow);
      environment.Settings = Settings;
      var workflow = createWorkflow(environment);
      Workflow = workflow as ExampleWorkflow;
      Shell.Instance.GetComponent<WinformsRefactoringActionHostProvider>().ExecuteRefactoring(new EmptyContext(), workflow);
      Form = System.Windows.Forms.Application.OpenForms.OfType<RefactoringWizardForm>().Last();
    }

    /// <summary>The IDE's settings, which outlive a wizard.</summary>
    public static SettingsStore Settings { get; } = new SettingsStore();

    public ExampleWorkflow Workflow { get; }
    public RefactoringWizardForm Form { get; }
    public Button Next => Find<Button>("myBtnContinue");
    public string Title => Form.Content.Value?.Title;

    public T Find<T>(string name = null) where T : Control => Find<T>(Form, name);

    public static T Find<T>(Control root, string name) where T : Control =>
      root.Controls.Cast<Control>().Select(child => child is T found && (name == null || child.Name == name) ? found : Find<T>(child, name))
        .FirstOrDefault(found => found != null);

    /// <summary>Clicks Next on each page until the page with the title is shown (or the wizard ends).</summary>
    public void NextUntil(string title)
    {
      while (!Form.IsDisposed && Title != title)
      {
        Assert.True(Next.Enabled, "Next is off on the page " + Title);
        Next.PerformClick();
      }
    }

    private sealed class EmptyContext : IDataContext
    {
      public T GetData<T>(DataConstant<T> key) where T : class => null;
      public T TryGetComponent<T>() where T : class => null;
    }
  }
}
