// Stand-in for the IDE back end's unit-test hosts (JetBrains.ReSharper.Host.Features.UnitTesting
// .IRiderUnitTestCoverageAvailabilityChecker): whether the front end can run a test element under coverage.
using JetBrains.ReSharper.UnitTestFramework;

namespace JetBrains.ReSharper.Host.Features.UnitTesting
{
  public interface IRiderUnitTestCoverageAvailabilityChecker
  {
    HostProviderAvailability GetAvailability(IUnitTestElement element);
  }
}
