/*
 * A refactoring wizard page that lists conflicts in an occurrence-browser tree. UpdateConflictList
 * commits pending document edits. Under a read lock it asks the workflow executer for fresh
 * conflicts when none are passed in. It then hands the conflicts to the descriptor, which wraps
 * each one as a ConflictInfo, replaces the browser results and requests a full redraw. The page
 * lifecycle methods do no work, and View lazily builds an EitherControl around the page.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using JetBrains.Annotations;
using JetBrains.Application.Progress;
using JetBrains.Application.UI.TreeModels;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.DataFlow;
using JetBrains.IDE.TreeBrowser;
using JetBrains.ReSharper.Feature.Services.Occurrences;
using JetBrains.ReSharper.Feature.Services.Refactorings;
using JetBrains.ReSharper.Feature.Services.Tree;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.ProjectModel;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  public partial class ConflictsToolWindow : UserControl, IRefactoringPageWithView
  {
    private readonly Property<bool> myContinueEnabled = new Property<bool>("ContinueEnabled", true);
    private readonly WorkflowExecuter myWorkflowProcessor;
    private EitherControl myEitherControl;
    private readonly ConflictsToolWindowDescriptor myConflictsToolWindowDescriptor;

    public ConflictsToolWindow([NotNull] WorkflowExecuter workflowProcessor)
    {
      myWorkflowProcessor = workflowProcessor;
      InitializeComponent();
      myConflictsToolWindowDescriptor = new ConflictsToolWindowDescriptor(workflowProcessor.Solution);
      InitializeComponent();
    }

    public void UpdateConflictList(IEnumerable<IConflict> conflicts)
    {
      ConflictSearchResult result;
      // Commits documents before the read lock is taken, so the conflict search sees text edits
      // that are still pending.
      myWorkflowProcessor.Workflow.Solution.GetPsiServices().Files.CommitAllDocuments();
      using (ReadLockCookie.Create())
      {
        // A null argument means a fresh search is wanted; a non-null sequence is shown as it is.
        if (conflicts == null)
        {
          result = myWorkflowProcessor.RefreshConflicts();
          // When the refresh gives null, the method returns before touching the descriptor, so the
          // tree keeps its previous conflicts.
          if (result == null)
            return;
          conflicts = result.Conflicts;
        }
      }

      myConflictsToolWindowDescriptor.UpdateConflicts(conflicts);
    }

    public IRefactoringPage Commit(IProgressIndicator pi)
    {
      return null;
    }

    public bool Initialize(IProgressIndicator progressIndicator)
    {
      return true;
    }

    public bool RefreshContents(IProgressIndicator progressIndicator)
    {
      return true;
    }

    public string Title
    {
      get { return "Conflicts were found"; }
    }

    public string Description
    {
      get { return "ReSharper has found that the refactoring has some conflicts with the existing code. You can look through the list of conflicts and fix them by either manually editing code or choosing one of quickfixes if any are available"; }
    }

    public IProperty<bool> ContinueEnabled
    {
      get { return myContinueEnabled; }
    }

    public EitherControl View
    {
      // The control is created on first access and cached, so later calls return the same
      // instance.
      get { return myEitherControl ?? (myEitherControl = new EitherControl(this)); }
    }

    public bool DoNotShow
    {
      get { return false; }
    }
  }

  internal class ConflictsToolWindowDescriptor : OccurrenceBrowserDescriptor
  {
    public ConflictsToolWindowDescriptor(ISolution solution) : base(solution)
    {
      MergeOccurrences = true;
      Title.Value = "Resolve conflicts";
      RootNodesCollapsable = true;
    }

    public override bool QuickSearchSupported
    {
      get { return false; }
    }

    public override bool IgnoreNodesSupported
    {
      get { return true; }
    }

    public override bool VisibilityState(TreeModelNode modelNode)
    {
      return IsVisible(modelNode);
    }

    public override TreeModel Model
    {
      get
      {
        // Uses the model of the first occurrence section, or null when there are no sections.
        return OccurrenceSections.Select(section => section.Model).FirstOrDefault();
      }
    }

    public IEnumerable<ConflictInfo> Conflicts { get; private set; }

    public void UpdateConflicts(IEnumerable<IConflict> conflicts)
    {
      // Select is lazy, so every enumeration of Conflicts builds new ConflictInfo objects; the
      // ToList below materializes one list for the browser.
      Conflicts = conflicts.Select(c =>
      {
        return new ConflictInfo(c, mySolution);
      });
      // Cast requires each ConflictInfo to be an IOccurrence.
      SetResults(Conflicts.Cast<IOccurrence>().ToList(), null, true);

      RequestUpdate(UpdateKind.All, true, null);
    }
  }
}
