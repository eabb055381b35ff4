/*
 * Acts as the fallback provider: with priority 0 it is asked last, and it gives ApiFirst to any
 * run whose run strategy is out-of-process, whatever the mode.
 */
using System;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.UnitTestFramework.Launch;
using JetBrains.ReSharper.UnitTestFramework.Strategy;
using JetBrains.Util;

namespace JetBrains.Common.UnitTesting.ControlKindProviders.ControlKindProviders.OutOfProcessStrategy
{
  [SolutionComponent]
  public class OutOfProcessControlKindProvider : IStrategyBasedControlKindProvider
  {
    public int Priority => 0;

    public Lazy<ControlKindSettings> TryRegisterRun(IUnitTestRun run, ControlKindProviderMode mode)
    {
      if (!(run.RunStrategy is IOutOfProcessUnitTestRunStrategy))
      {
        return null;
      }

      return Lazy.Of(ControlKindSettings.ApiFirst);
    }
  }
}
