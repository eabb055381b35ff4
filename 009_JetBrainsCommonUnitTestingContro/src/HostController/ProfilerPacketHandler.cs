using JetBrains.ProjectModel;

namespace JetBrains.Common.UnitTesting.HostController
{
  /// <summary>
  /// The solution's handler of the packets that the test runners of profiled runs send about their profiler; the
  /// profiling hosts hand it to their controllers.
  /// </summary>
  [SolutionComponent]
  public class ProfilerPacketHandler
  {
  }
}
