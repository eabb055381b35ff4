/*
 * Raises ActivationRequested each time a test launch run through the "Cover" host provider
 * completes with canceled or failed tests. It subscribes to every new session, then to each
 * non-null launch of that session, then to that launch's stage reaching Completed.
 */
using JetBrains.DataFlow;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.SolutionCoverage;
using JetBrains.Lifetimes;
using JetBrains.ReSharper.UnitTestFramework;
using JetBrains.ReSharper.UnitTestFramework.Launch;
using JetBrains.ReSharper.UnitTestFramework.Session;
using JetBrains.Application.Threading;
using JetBrains.Util.Threading;
using JetBrains.ProjectModel;

namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model.SolutionCoverage
{
  [SolutionComponent]
  internal class SolutionCoverageBrowserActivator : ISolutionCoverageBrowserActivator
  {
    public SolutionCoverageBrowserActivator(
      Lifetime lifetime,
      IUnitTestSessionRepository unitTestSessionRepository,
      IShellLocks shellLocks)
    {
      ActivationRequested = new SimpleSignal(lifetime, "SolutionCoverageBrowserActivator.ActivationRequested");
      unitTestSessionRepository.SessionCreated.Advise(lifetime, session =>
      {
        // launchLifetime bounds the stage subscription below, so it does not outlive this launch.
        session.Launch.WhenNotNull(session.Lifetime, (launchLifetime, launch) =>
        {
          if (launch.HostProvider.ID != "Cover")
            return;
          launch.StageStatus.When(launchLifetime, UnitTestLaunchStageStatus.Completed,
            _ =>
            {
              using (shellLocks.UsingReadLock())
              {
                // The launch flags are read under the shell read lock; a launch where every test
                // passed never fires the signal.
                if (launch.AreTestsCanceled || launch.AreTestsFailed)
                  ActivationRequested.Fire();
              }
            });
        });
      });
    }

    public ISimpleSignal ActivationRequested { get; }
  }
}
