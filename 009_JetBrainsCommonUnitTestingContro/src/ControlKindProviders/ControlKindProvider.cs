/*
 * Chooses how the profiler controls each unit test run. RegisterLaunch waits until a launch
 * reaches the run-strategy configuration stage. It then offers each run to the strategy-based
 * providers from highest to lowest priority and stores the first non-null settings under the run
 * id. GetSettings later looks up those settings and falls back to Manual for any run that has
 * none.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Diagnostics;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.ReSharper.UnitTestFramework.Launch;
using JetBrains.ReSharper.UnitTestFramework.Strategy;
using JetBrains.Util;

namespace JetBrains.Common.UnitTesting.ControlKindProviders.ControlKindProviders
{
  [SolutionComponent]
  public class ControlKindProvider : IControlKindProvider
  {
    private readonly ILogger myLogger;
    private readonly IEnumerable<IStrategyBasedControlKindProvider> myProviders;

    public ControlKindProvider(IEnumerable<IStrategyBasedControlKindProvider> providers, ILogger logger)
    {
      myLogger = logger;
      // Descending order means a provider with priority 900 is asked before one with priority 0.
      myProviders = providers.OrderByDescending(provider => provider.Priority);
    }

    public ControlKindSettings GetSettings(IUnitTestRun run)
    {
      try
      {
        // The lazy value is evaluated here, so a provider's failure surfaces in this call and is
        // handled below. Runs no provider accepted get Manual.
        return myRegisteredRuns.TryGetValue(run.Id, out var value) ? value.Value : ControlKindSettings.Manual;
      }
      catch (Exception e)
      {
        myLogger.LogException(LoggingLevel.INFO, e);
        run.Launch.Output.Error(e.Message);
        return ControlKindSettings.Manual;
      }
    }

    public void RegisterLaunch(IUnitTestLaunch launch, ControlKindProviderMode mode)
    {
      // The callback runs once the launch's stage status becomes ConfigureRunStrategy within the
      // launch lifetime, not at registration time.
      launch.StageStatus.When(launch.Lifetime, UnitTestLaunchStageStatus.ConfigureRunStrategy, _ =>
      {
        foreach (var run in launch.Runs)
        {
          foreach (var provider in myProviders)
          {
            var settings = provider.TryRegisterRun(run, mode);
            if (settings != null)
            {
              // The entry is added together with the run's lifetime, and the run id is the key
              // that GetSettings uses.
              myRegisteredRuns.Add(run.Lifetime, run.Id, settings);
              // The first provider that returns settings wins, and lower-priority providers are
              // not asked.
              break;
            }
          }
        }
      });
    }

    private readonly IDictionary<string, Lazy<ControlKindSettings>> myRegisteredRuns = new ConcurrentDictionary<string, Lazy<ControlKindSettings>>();
  }
}
