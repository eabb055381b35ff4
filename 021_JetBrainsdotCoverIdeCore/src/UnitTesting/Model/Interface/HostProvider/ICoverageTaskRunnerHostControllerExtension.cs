using System;
using System.Threading.Tasks;
using JetBrains.ReSharper.UnitTestFramework.Launch;

namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.HostProvider
{
  /// <summary>
  /// Takes over the coverage of the runs it applies to (for example, runs inside another program).
  /// </summary>
  public interface ICoverageTaskRunnerHostControllerExtension
  {
    bool IsApplicable(IUnitTestRun run);

    Type ClientControllerType { get; }

    Task PrepareForRun(IUnitTestRun run);

    Task CleanupAfterRun(IUnitTestRun run);
  }
}
