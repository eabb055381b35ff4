/*
 * A rename workflow whose pages form a chain: committing a page records a result line and returns
 * the next page. The wizard therefore goes through rename, overloads, derived types, one page per
 * member, usages and files, and ends on null. Every page is a Page whose WinForms view is built
 * only when first shown. The rename page's commit replaces the class name, so pages built after it
 * show the new name. The conflict search always reports one warning, and Execute only sets
 * Executed and prints the results gathered so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using JetBrains.Application.DataContext;
using JetBrains.Application.Progress;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.DataFlow;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.Refactorings;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.CSharp;
using JetBrains.ReSharper.Psi.Naming.Impl;
using JetBrains.ReSharper.Refactorings.Rename;
using JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows.WinFormsControls;
using JetBrains.Rider.Model.Refactorings;

namespace RefactoringWizardExample
{
  /// <summary>
  /// The refactoring the example runs in the wizard: a rename of a class of its own (and of its overloads), then a safe
  /// delete of it (its derived type, each overridden member, the usages, the emptied file), each a page of 038's WinForms
  /// controls over the front end's page models; it finds one conflict and, when executed, says what the pages chose.
  /// </summary>
  public class ExampleWorkflow : RenameWorkflow
  {
    /// <summary>
    /// Not readonly, because the rename page's commit overwrites it with the new name.
    /// </summary>
    private string myClassName;
    private readonly string myDerivedType;
    private readonly string[] myMembers;
    private readonly List<string> myResults = new List<string>();

    /// <summary>
    /// The base gets a rename data model on the solution's locks for C#, with a naming policy
    /// provider over a source file marked as C#.
    /// </summary>
    public ExampleWorkflow(ISolution solution, IUIApplication environment, string className, string derivedType, string[] members)
      : base(solution, environment, new RenameDataModel(solution.Locks, CSharpLanguage.Instance, new NamingPolicyProvider(new PsiSourceFile(null, null) {LanguageType = new ProjectFileType("C#")})))
    {
      myClassName = className;
      myDerivedType = derivedType;
      myMembers = members;
    }

    public override string Title => "Rename and Safe &Delete";

    /// <summary>What each committed page chose, in order.</summary>
    public IList<string> Results => myResults;

    public bool Executed { get; private set; }

    /// <summary>
    /// Each read builds a new rename page with its own view model.
    /// </summary>
    public override IRefactoringPage FirstPendingRefactoringPage => RenamePage();

    /// <summary>
    /// Indexes myMembers[0], so members must not be empty. The warning is the same on every search.
    /// </summary>
    public override ConflictSearchResult SearchConflicts(IProgressIndicator progressIndicator) =>
      new ConflictSearchResult(new[] {new Conflict(ConflictSeverity.WARNING, $"'{myDerivedType}.{myMembers[0]}' overrides a member of class '{myClassName}'")});

    public override bool Execute(IProgressIndicator progressIndicator)
    {
      Executed = true;
      Console.WriteLine("executed: " + string.Join("; ", myResults));
      return true;
    }

    private IRefactoringPage RenamePage()
    {
      var model = new RenameInitialPage("Rename", $"Rename class '{myClassName}'", myClassName, DynamicSearchType.None, true, new List<string>());
      var viewModel = new RenameInitialControlViewModel(this, WorkflowExecuterLifetime, model, new ClassElement(myClassName),
        myMembers.ToList(), new NamingPolicy("TypesAndNamespaces"));
      // viewModel.Commit runs first so that NewName holds the chosen name. The result text is
      // built before myClassName is replaced, so it reads old name to new. The last argument fires
      // the view model's signal when the page is initialized.
      return new Page(model, () => new RenameInitialControl(viewModel, model), () =>
      {
        viewModel.Commit();
        var result = $"rename '{myClassName}' to '{model.NewName.Value}' (file too: {model.RenameFile.Value}, text too: {model.SearchText.Value})";
        myClassName = model.NewName.Value;
        return Result(result, OverloadsPage());
      }, viewModel.InitializedSignal.Fire);
    }

    private IRefactoringPage OverloadsPage()
    {
      var model = new RenameOverloadsPage("Rename", $"'{myClassName}' has overloaded constructors");
      return new Page(model, () => new RenameOverloadsWindow(this, model),
        () => Result($"rename overloads too: {model.RenameOverloads.Value}", InheritorsPage()));
    }

    private IRefactoringPage InheritorsPage()
    {
      var model = new SafeDeleteInheritorsPageModel("Safe Delete", $"'{myClassName}' has the derived type '{myDerivedType}'");
      return new Page(model, () => new SafeDeletePage2TypeElement(model, "class", this),
        () => Result($"delete derived types too: {model.DeleteInheritors.Value}", MemberPage(0)));
    }

    private IRefactoringPage MemberPage(int index)
    {
      // Recursion over the members. With two members, MemberPage(0) leads to MemberPage(1), and
      // MemberPage(2) returns the usages page; with none, the derived types page goes straight to
      // usages.
      if (index == myMembers.Length) return UsagesPage();
      // Captured per page, so each commit reports its own member.
      var member = myMembers[index];
      var model = new SafeDeleteOverridableMemberModel("Safe Delete", $"'{member}' is overridden in '{myDerivedType}'", member, true);
      return new Page(model, () => new SafeDeletePageOverridableMember(model, WorkflowExecuterLifetime, Environment),
        () => Result($"delete of '{member}': {model.ReplaceType.Value}", MemberPage(index + 1)));
    }

    private IRefactoringPage UsagesPage()
    {
      var model = new SafeDeleteReplaceTypeUsagesModel("Safe Delete", $"Usages of '{myClassName}'", "object", myDerivedType);
      return new Page(model, () => new SafeDeletePageReplaceTypeUsages(model, this),
        () => Result($"usages of '{myClassName}' become: {model.ReplaceType.Value}", FilesPage()));
    }

    private IRefactoringPage FilesPage()
    {
      var model = new SafeDeleteDeleteFilesModel("Safe Delete", $"{myClassName}.cs becomes empty");
      // Passing null as the next page ends the chain after the files page.
      return new Page(model, () => new SafeDeleteRemoveFilesConfirmation(model, this), () => Result($"remove empty files: {model.DeleteFiles.Value}", null));
    }

    /// <summary>
    /// Returning next lets each commit record its result and move on in one expression.
    /// </summary>
    private IRefactoringPage Result(string result, IRefactoringPage next)
    {
      myResults.Add(result);
      Console.WriteLine("page result: " + result);
      return next;
    }

    /// <summary>A page whose view is a WinForms control made when first shown (the other workflows' pages too).</summary>
    internal sealed class Page : IRefactoringPageWithView
    {
      /// <summary>
      /// createView runs at most once, on the first read of View, and commit decides which page
      /// comes next.
      /// </summary>
      private readonly Func<Control> myCreateView;
      private readonly Func<IRefactoringPage> myCommit;
      private readonly Action myInitialized;
      private EitherControl myView;

      /// <summary>
      /// Takes the title and description from the front end's page model.
      /// </summary>
      public Page(RdRefactoringPage model, Func<Control> createView, Func<IRefactoringPage> commit, Action initialized = null)
        : this(model.Title, model.Description, createView, commit, initialized)
      {
      }

      public Page(string title, string description, Func<Control> createView, Func<IRefactoringPage> commit, Action initialized = null)
      {
        Title = title;
        Description = description;
        myCreateView = createView;
        myCommit = commit;
        myInitialized = initialized;
      }

      public string Title { get; }
      public string Description { get; }
      /// <summary>
      /// Starts true and nothing here sets it false, so Continue is always allowed.
      /// </summary>
      public IProperty<bool> ContinueEnabled { get; } = new Property<bool>("ContinueEnabled", true);
      public bool DoNotShow => false;
      /// <summary>
      /// The view is built on the first read, and the same EitherControl is returned after that.
      /// </summary>
      public EitherControl View => myView ?? (myView = new EitherControl(myCreateView()));

      public bool Initialize(IProgressIndicator progressIndicator)
      {
        // initialized may be null; initializing then does nothing but report success.
        myInitialized?.Invoke();
        return true;
      }

      public bool RefreshContents(IProgressIndicator progressIndicator) => true;
      public IRefactoringPage Commit(IProgressIndicator progressIndicator) => myCommit();
    }

    /// <summary>
    /// Holds the fixed severity and text that SearchConflicts reports.
    /// </summary>
    private sealed class Conflict : IConflict
    {
      public Conflict(ConflictSeverity severity, string description)
      {
        Severity = severity;
        Description = description;
      }

      public ConflictSeverity Severity { get; }
      public string Description { get; }
    }

    /// <summary>
    /// A declared element with only a name: always valid, with no declarations and no source files.
    /// </summary>
    private sealed class ClassElement : IDeclaredElement
    {
      public ClassElement(string shortName) => ShortName = shortName;
      public string ShortName { get; }
      public bool IsValid() => true;
      public IList<JetBrains.ReSharper.Psi.Tree.IDeclaration> GetDeclarations() => new JetBrains.ReSharper.Psi.Tree.IDeclaration[0];
      public IList<IPsiSourceFile> GetSourceFiles() => new IPsiSourceFile[0];
    }
  }
}
