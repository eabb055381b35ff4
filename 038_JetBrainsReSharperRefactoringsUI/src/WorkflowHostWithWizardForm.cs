/*
 * Hosts a refactoring workflow in a non-modal wizard form and passes its buttons back to the
 * WorkflowExecuter. Initialize must run first. It creates the form only when the workflow has UI;
 * without a form, tasks run on simple executors and ShowPage returns false. The first ShowPage
 * wires the form's events and shows it, and later calls only swap the page. Clicks and activation
 * updates are queued through the reentrancy guard. Dispose tears down the form and marks the host
 * finished, after which task creation throws and no pages are shown.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Application.BuildScript.Application;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.Progress;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Components.Theming;
using JetBrains.Application.UI.Controls.JetPopupMenu.Detail;
using JetBrains.Application.UI.Help;
using JetBrains.Application.UI.Progress;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.Application.UI.Validation;
using JetBrains.DataFlow;
using JetBrains.DocumentModel;
using JetBrains.ReSharper.Feature.Services.Refactorings;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.UI.SrcView.Progress;
using JetBrains.Util;
using JetBrains.Util.Threading.Tasks;
using Timer = System.Windows.Forms.Timer;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI
{
  public class WorkflowHostWithWizardForm : IWorkflowHost, IDisposable
  {
    private WorkflowExecuter myExecuter;
    /// <summary>
    /// Set once the form's events are wired, so repeated ShowPage calls never subscribe twice.
    /// </summary>
    private bool myFormIsShown;
    /// <summary>
    /// Set only by Dispose; once true, the host refuses new tasks and pages.
    /// </summary>
    private bool myHasFinished;
    [CanBeNull]
    private RefactoringWizardForm myForm;
    [CanBeNull]
    private readonly System.Windows.Forms.IWin32Window myOwnerWindow;
    private Timer myDelayedFromShowTimer;
    private readonly IThreading myThreading;
    /// <summary>
    /// Blocks nested activation updates, including the activation raised while the form is first
    /// shown.
    /// </summary>
    private bool myIsUpdatingNow;

    public WorkflowHostWithWizardForm([CanBeNull] System.Windows.Forms.IWin32Window owner, IThreading threading)
    {
      myOwnerWindow = owner;
      myThreading = threading;
    }

    public void Initialize(WorkflowExecuter executer)
    {
      myExecuter = executer;
      // Without UI, myForm stays null, which later selects SimpleTaskExecutor and makes ShowPage
      // return false.
      if (executer.Workflow.HasUI)
      {
        myForm = new RefactoringWizardForm(myExecuter,
          Shell.Instance.GetComponent<ITheming>(),
          Shell.Instance.GetComponent<FormValidators>(),
          Shell.Instance.GetComponent<HelpSystem>(),
          Shell.Instance.GetComponent<DocumentSettings>(),
          Shell.Instance.GetComponent<IUIApplication>());
        var shell = Shell.Instance.GetComponent<IWindowBranding>();
        // The mnemonic mark is stripped because a window caption shows no access keys.
        var titleWithNoMnemonic = MnemonicStore.RemoveMnemonicMark(myExecuter.Workflow.Title);
        myForm.Text = shell.MakeWindowCaption(titleWithNoMnemonic);
        myForm.ShowKeepModifiedFilesOpen = myExecuter.Workflow.MightModifyManyDocuments;
        // The first page has nothing to go back to; ShowPage sets HasBack for every page after it.
        myForm.HasBack = false;
      }
    }

    /// <summary>
    /// Throws once the host is disposed or the form has been closed and disposed, so a workflow
    /// step stops instead of running against a dead form. A form with no page yet uses the shell's
    /// single-threaded executor, a form with a page uses its own worker executor, and no form means
    /// a simple executor.
    /// </summary>
    public ITaskExecutor CreateTaskExecutor(string taskName)
    {
      if (IsNotReady())
        throw new ProcessCancelledException();
      if (myForm != null)
      {
        if (myForm.Content.Value == null)
          return Shell.Instance.GetComponent<UITaskExecutor>().SingleThreaded;

        return myForm.CreateTaskExecutor(TaskThreadAffinity.Worker);
      }
      return SimpleTaskExecutor.Instance;
    }

    public virtual IRefactoringPage CreateConflictsPage(WorkflowExecuter executer, ConflictSearchResult conflicts)
    {
      return new ConflictsRefactoringPage(conflicts.Conflicts, executer.Lifetime);
    }

    /// <summary>
    /// Builds a worker-thread executor parented to the owner window, with an empty per-run
    /// callback.
    /// </summary>
    public ITaskExecutor CreateFinalizeTaskExecuter()
    {
      return new UITaskExecutorRuns(
        TaskThreadAffinity.Worker,
        myThreading,
        Shell.Instance.GetComponent<IUIApplicationSimple>(),
        Shell.Instance.GetComponent<IWindowsHookManager>(),
        Shell.Instance.GetComponent<WorkerThreadShop>(),
        myOwnerWindow, (lifetime, session) => { /* Do nothing */ });
    }

    public void ShowMessage(string text, string title)
    {
      System.Windows.MessageBox.Show(text, title);
    }

    public void DisposePage(IRefactoringPage pages)
    {
      if (pages is IRefactoringPageWithView refactoringPageWithView)
      {
        var pageView = refactoringPageWithView.View;
        // Returns when the view is null or already disposed, so disposing a page twice does
        // nothing.
        if (pageView is not {IsDisposed: false}) return;
        pageView.Dispose();
      }
    }

    public bool ShowPage(IRefactoringPage page, bool hasBack)
    {
      if (myForm == null || IsNotReady()) 
        return false;
      // Page and Back state are set before the early return, so every call refreshes the form that
      // is already shown.
      myForm.Content.Value = page;
      myForm.HasBack = hasBack;

      if (myFormIsShown)
        return true;

      myForm.ContinueClicked += NextClick;
      myForm.BackClicked += BackClick;
      myForm.Activated += (sender, args) => UpdateOnActivation();
      // Closing the form disposes the executer.
      myForm.FormClosed += (sender, args) => myExecuter.Dispose();
      myFormIsShown = true;

      // WinApi bug with popups from owner thread
      myIsUpdatingNow = true;
      // With the flag set, UpdateOnActivation ignores the Activated event that Show raises, so no
      // update runs before the text control is unlocked.
      myForm.Show();
      myExecuter.UnlockTextControl();
      myIsUpdatingNow = false;

      // Changing the width by one pixel resizes the form after it is shown, which forces a fresh
      // layout pass.
      myForm.Width++;

      return true;
    }

    private bool IsNotReady()
    {
      // A disposed form also counts as not ready, because the user can close it before the host's
      // Dispose runs.
      return myHasFinished || (myForm != null && myForm.IsDisposed);
    }

    private void UpdateOnActivation()
    {
      if (myIsUpdatingNow)
        return;
      myIsUpdatingNow = true;
      // ExecuteOrQueue may run the action later, so the flag stays set until the queued action
      // finishes, and activations in between are dropped.
      myThreading.ReentrancyGuard.ExecuteOrQueue("Next click on refactoring form.",
        () =>
          {
            try
            {
              if (myHasFinished)
                return;
              // Updates only when there is no form, or when the form is alive and has no running
              // task, so activation during a running step does nothing.
              if (myForm == null || !myForm.IsDisposed && myForm.RunningTaskExecutor == null)
                myExecuter.UpdateOnActivation();
            }
            finally
            {
              // Cleared in finally, so an update that throws does not block later activations.
              myIsUpdatingNow = false;
            }
          },
        TaskPriority.Normal);
    }

    private void NextClick(object sender, EventArgs e)
    {
      // The move is queued through the reentrancy guard instead of running inside the WinForms
      // click handler.
      myThreading.ReentrancyGuard.ExecuteOrQueue("Next click on refactoring form.",
        () =>myExecuter.MoveToNextPage(),
        TaskPriority.Normal);
    }

    private void BackClick(object sender, EventArgs e)
    {
      myThreading.ReentrancyGuard.ExecuteOrQueue("Next click on refactoring form.",
        myExecuter.MoveToPreviousPage, TaskPriority.Normal);
    }

    public void Dispose()
    {
      // Locks on the host so that concurrent calls tear down only once; the myHasFinished check
      // turns repeat calls into no-ops.
      lock (this)
      {
        if (myHasFinished)
          return;
        if (myForm != null)
        {
          myForm.Dispose();
          myForm = null;
        }
        if (myDelayedFromShowTimer != null)
        {
          myDelayedFromShowTimer.Dispose();
          myDelayedFromShowTimer = null;
        }
        myHasFinished = true;
      }
    }
  }
}
