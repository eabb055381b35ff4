/*
 * Computes, one project at a time, how many code references each project makes into the projects
 * it references, and reports the results through signals. CalculateCoupling fills a work queue and
 * asks the async commit service for a slot. The service calls BeforeCommit, whose Run starts an
 * interruptable read activity that executes Process. Process drains the queue, fires per-project
 * signals on the dispatcher, and fires Done when the queue is empty. If the activity is cancelled,
 * RepeateProcess either re-requests a commit to resume from the queue head or drops the request
 * and fires Interrupted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Application.Threading;
using JetBrains.DataFlow;
using JetBrains.Metadata.Reader.API;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.Navigation.ReferencedCode;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.Search;
using JetBrains.Application.Progress;
using JetBrains.Util;
using JetBrains.Application;

namespace JetBrains.ReSharper.Features.Diagramming.Architecture.CodeMetrics
{
  public class CouplingHelper : IAsyncCommitClient
  {
    private readonly ISolution mySolution;
    private readonly Lifetime myLifetime;
    private readonly ReferencedCodeSearcher myReferencedCodeSearcher;
    private readonly AsyncCommitService myAsyncCommitService;
    private readonly IShellLocks myShellLocks;
    /// <summary>
    /// Projects still to analyse; the head is removed only after its result has been reported, so
    /// an interrupted run resumes with the same project.
    /// </summary>
    private Queue<IProject> myWorkQueue;
    /// <summary>
    /// Set by Stop and cleared by CalculateCoupling; together with lifetime termination, it decides
    /// whether a cancelled run is resumed or abandoned.
    /// </summary>
    private bool myIsTurnedOff;

    public CouplingHelper(
      [NotNull] ISolution solution, Lifetime lifetime, IShellLocks locks)
    {
      mySolution = solution;
      myLifetime = lifetime;
      myAsyncCommitService = AsyncCommitService.GetInstance(solution);
      ProjectCalculationFinished = new Signal<ProjectReferencesCoupling>(lifetime, "ProjectCalculationFinished");
      ProjectIsBeingAnalyzed = new Signal<IProject>(lifetime, "ProjectIsBeingAnalyzed");
      Interrupted = new Signal<bool>(lifetime, "Interrupted");
      Done = new Signal<bool>(lifetime, "ProcessIsDone");
      myReferencedCodeSearcher = ReferencedCodeSearcher.GetInstance(solution);
      myShellLocks = locks;
    }

    public ISignal<ProjectReferencesCoupling> ProjectCalculationFinished;


    public ISignal<IProject> ProjectIsBeingAnalyzed;


    public ISignal<bool> Done;


    public ISignal<bool> Interrupted;

    public void CalculateCoupling(IEnumerable<IProject> projects)
    {
      // Reset here so that an earlier Stop does not make the new run count as cancelled.
      myIsTurnedOff = false;
      myWorkQueue = new Queue<IProject>(projects);
      myAsyncCommitService.RequestCommit(this);
    }

    private void Run()
    {
      var run = new InterruptableReadActivityThe(
        myLifetime,
        myShellLocks,
        FuncIsCancelled)
        {
          Name = "CouplingHelper+AsyncOperation",
          FuncRun = Process,
          FuncCancelled = RepeateProcess
        };
      run.DoStart();
    }

    private bool FuncIsCancelled()
    {
      return myLifetime.IsTerminated || myIsTurnedOff;
    }

    public void Stop()
    {
      myIsTurnedOff = true;
      // The flag is set first so FuncIsCancelled already reports cancellation, and then the
      // current interruptable activity cookie is checked.
      InterruptableActivityCookie.CheckAndThrow();
    }

    private void Process()
    {
      using (
        CompilationContextCookie.GetOrCreate(
          UniversalModuleReferenceContext.Instance))
      {
        while (!myWorkQueue.IsEmpty())
        {
          IProject project = myWorkQueue.Peek();

          // Invalid projects and projects not shown in the user's view are dequeued without firing
          // any signal.
          if (!project.IsValid() ||
              !ProjectUtil.IsProjectFromUserView(project))
          {
            myWorkQueue.Dequeue();
            continue;
          }

          InterruptableActivityCookie.CheckAndThrow();

          var consumer = new ReferencesWeightConsumer(project);
          bool completed = false;

          try
          {
            var files = myReferencedCodeSearcher.ConvertToSourceFiles(
              new[] {project}).ToList();
            // A project with no source files counts as complete: the continue still runs the
            // finally block, which dequeues the project and reports its coupling with every
            // referenced project left at zero.
            completed = files.IsEmpty();
            if (completed)
              continue;
            // Signals are posted through the dispatcher rather than fired here, because this code
            // runs inside the background read activity.
            myShellLocks.Dispatcher.BeginInvoke(
              "CouplingHelper.FireCouplingCalculated", () => ProjectIsBeingAnalyzed.Fire(project));

            myReferencedCodeSearcher.ConsumeReferencedCodeUsages(
              files, consumer, NullProgressIndicator.Instance, false, false, true);
            // Reached only when the search returns without throwing; an interruption leaves
            // completed false, so the project stays at the head of the queue.
            completed = true;
          }

          finally
          {
            // A completed project is still kept in the queue if cancellation was requested during
            // its search.
            if (completed && !FuncIsCancelled())
            {
              myWorkQueue.Dequeue();
              ProjectReferencesCoupling calcCoupling = consumer.CalculatedCoupling;
              myShellLocks.Dispatcher.BeginInvoke("CouplingHelper.CalcFinished",
                () => ProjectCalculationFinished.Fire(calcCoupling));
            }
          }
        }
        myShellLocks.Dispatcher.BeginInvoke("CouplingHelper.CalculationDone",
          () => Done.Fire(true));
      }
    }

    public Action BeforeCommit()
    {
      return Run;
    }

    /// <summary>
    /// When the activity is cancelled without Stop and the lifetime is still alive, a new commit is
    /// requested to resume; otherwise the request is dropped and Interrupted is fired directly, not
    /// through the dispatcher.
    /// </summary>
    private void RepeateProcess()
    {
      if (!FuncIsCancelled())
      {
        myAsyncCommitService.RequestCommit(this);
      }
      else
      {
        myAsyncCommitService.DropRequest(this);
        Interrupted.Fire(true);
      }
    }

    /// <summary>
    /// Re-requests a commit so processing continues from the project at the head of the queue.
    /// </summary>
    public void OnInterrupt()
    {
      myAsyncCommitService.RequestCommit(this);
    }
  }
}
