/*
 * Binds the solution to a single coverage workspace and makes it available to callers.
 * BindToWorkspaceAsync can be called from any thread. It keeps a healthy bound workspace and
 * replaces one with communication issues; otherwise it joins a binding already in progress or
 * starts a new one. A new binding runs the factory under the main guard, then a continuation on
 * the guarded main-thread scheduler stores the workspace and its lifetime definition and fires
 * BoundToWorkspace. Terminating that lifetime clears the stored state, so the next bind starts
 * afresh. TryExecuteWithWorkspace runs an action only while a healthy workspace is bound and its
 * lifetime is alive.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using JetBrains.Application.Threading;
using JetBrains.Application.Threading.Tasks;
using JetBrains.DataFlow;
using JetBrains.Diagnostics;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.SolutionCoverage;
using JetBrains.dotCover.Ide.Core.Workspaces.Model.Interface;
using JetBrains.dotCover.Shared.Tasks;
using JetBrains.dotCover.Workspace;
using JetBrains.dotCover.ClientCore.Workspaces.Model.Interface;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.Util;

namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model.SolutionCoverage
{
  [SolutionComponent]
  internal class SolutionCoverageWorkspaceController : PrioritizedActiveWorkspaceTrackerBase,
                                                       ISolutionCoverageWorkspaceController
  {
    [NotNull] private readonly Lifetime myLifetime;
    [NotNull] private readonly ISolutionCoverageNotificationsSink myNotificationsSink;
    [NotNull] private readonly IThreading myThreading;
    [CanBeNull] private IWorkspace myWorkspace;
    /// <summary>
    /// Owns the bound workspace's lifetime; terminating it resets this field, myWorkspace and
    /// myWorkspaceBindingTask through the handler registered when binding completes.
    /// </summary>
    [CanBeNull] private LifetimeDefinition myWorkspaceLifetimeDefinition;
    /// <summary>
    /// Non-null while a binding is in progress, so concurrent calls join it instead of creating a
    /// second workspace.
    /// </summary>
    [CanBeNull] private Task myWorkspaceBindingTask;

    public SolutionCoverageWorkspaceController(
      Lifetime lifetime,
      [NotNull] ISolutionCoverageNotificationsSink notificationsSink,
      [NotNull] IActiveWorkspaceTracker activeWorkspaceTracker, [NotNull] IThreading threading) :
      base(lifetime, activeWorkspaceTracker)
    {
      myLifetime = lifetime;
      myNotificationsSink = notificationsSink;
      myThreading = threading;
      BoundToWorkspace = new Signal<IWorkspace>(lifetime, "SolutionCoverageWorkspaceController.BoundToWorkspace");
      // When the solution lifetime ends, the bound workspace's own lifetime is terminated as well,
      // on the dispatcher thread.
      lifetime.OnTermination(() =>
      {
        myThreading.Dispatcher.AssertAccess();
        if (myWorkspace != null) myWorkspaceLifetimeDefinition.Terminate();
      });
    }

    [ThreadSafe]
    public Task BindToWorkspaceAsync([NotNull] IWorkspaceFactory workspaceFactory)
    {
      return myThreading.Tasks.StartNew(myLifetime, Scheduling.FreeThreaded, () =>
        {
          if (myWorkspace != null)
          {
            // A healthy workspace is kept as is; one with communication issues is dropped by
            // terminating its lifetime, whose handler clears the fields before a new binding
            // begins.
            if (!myWorkspace.HasCommunicationIssues()) return;

            myWorkspaceLifetimeDefinition.Terminate();
          }

          if (myWorkspaceBindingTask != null)
          {
            // Ties the caller's task to the binding already running, rather than starting another
            // one.
            myWorkspaceBindingTask.AttachToParentWithExceptionPropagation();
            return;
          }

          myWorkspaceBindingTask = myThreading.Tasks.StartNew(myLifetime, Scheduling.MainGuard,
            () =>
            {
              if (
                !workspaceFactory.CreateWorkspace(new[] {myNotificationsSink}, out var lifetimeDefinition, out var workspace))
                throw new ApplicationException("Failed to create external storage for coverage results");
              return new WorkspaceBindingResult(workspace, lifetimeDefinition);
            })
            .ContinueWith(t =>
              {
                var result = t.Result;
                myWorkspace = result.Workspace;
                myWorkspaceLifetimeDefinition = result.WorkspaceLifetimeDefinition;
                // Registered before the signal fires, so any later termination, whether solution
                // shutdown or a rebind after communication issues, resets all binding state.
                myWorkspaceLifetimeDefinition.Lifetime.OnTermination(() => { myWorkspace = null; myWorkspaceLifetimeDefinition = null; myWorkspaceBindingTask = null; });
                BoundToWorkspace.Fire(myWorkspace);
              },
              CancellationToken.None, TaskContinuationOptions.AttachedToParent,
              myThreading.Tasks.GuardedMainThreadScheduler);
          myNotificationsSink.ClearErrorsAndWarnings();
          myNotificationsSink.AddOperationNotification("Initializing external storage", myWorkspaceBindingTask);
          // On failure the pending task is cleared so a later call can retry; a cancellation is
          // not reported, while any other error reaches the sink as its base exception's message.
          myWorkspaceBindingTask.ContinueWith(t =>
          {
            myWorkspaceBindingTask = null;
            if (t.Exception == null) return;
            var innerException = t.Exception.GetBaseException();
            if (innerException is OperationCanceledException) return;
            myNotificationsSink.AddErrorNotification(innerException.Message);
          }, TaskContinuationOptions.OnlyOnFaulted);
        });
    }

    [ThreadSafe]
    public bool TryExecuteWithWorkspace(Action<IWorkspace> action)
    {
      // Read once into a local, so a termination that nulls the field mid-call cannot affect the
      // checks or the action.
      var workspace = myWorkspace;
      if (workspace == null || workspace.HasCommunicationIssues()) return false;

      // Also returns false when the workspace lifetime has already terminated and the action did
      // not run.
      return workspace.Lifetime.TryExecute(() => action(workspace)).Succeed;
    }

    public ISignal<IWorkspace> BoundToWorkspace { get; }

    public override int Priority => 1000;

    /// <summary>
    /// Carries both out values of CreateWorkspace from the creation task to the continuation that
    /// stores them.
    /// </summary>
    private class WorkspaceBindingResult
    {
      public WorkspaceBindingResult([NotNull] IWorkspace workspace, LifetimeDefinition workspaceLifetimeDefinition)
      {
        Workspace = workspace;
        WorkspaceLifetimeDefinition = workspaceLifetimeDefinition;
      }

      [NotNull]
      public IWorkspace Workspace { get; }

      public LifetimeDefinition WorkspaceLifetimeDefinition { get; }
    }
  }
}
