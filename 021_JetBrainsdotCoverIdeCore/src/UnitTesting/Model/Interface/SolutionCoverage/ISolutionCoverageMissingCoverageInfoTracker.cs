using System.Threading.Tasks;
using JetBrains.DataFlow;
using JetBrains.ReSharper.UnitTestFramework;
using JetBrains.ReSharper.UnitTestFramework.Session;

namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.SolutionCoverage
{
  /// <summary>
  /// Which tests lack up-to-date coverage data in the cumulative snapshot.
  /// </summary>
  public interface ISolutionCoverageMissingCoverageInfoTracker
  {
    IProperty<bool> CoverageInfoExists { get; }

    IReadonlyCollectionEvents<IUnitTestSession> SessionsWithMissingCoverageInfo { get; }

    bool TestCoverageInfoIsMissing(IUnitTestSession session, IUnitTestElement element);

    ISimpleSignal CoverageInfoChanged { get; }

    /// <summary>
    /// Completes once the queued checks have run and their change has been published.
    /// </summary>
    Task WhenIdle();
  }
}
