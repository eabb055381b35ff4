// Stand-in for the IDE back end's unit-test hosts (the coverage availability checker): plain: every element has the
// availability the host gives it, by default available.
using System.Collections.Generic;
using JetBrains.ReSharper.UnitTestFramework;

namespace JetBrains.ReSharper.Host.Features.UnitTesting
{
  public class RiderUnitTestCoverageAvailabilityChecker : IRiderUnitTestCoverageAvailabilityChecker
  {
    public Dictionary<IUnitTestElement, HostProviderAvailability> Availabilities { get; } = new Dictionary<IUnitTestElement, HostProviderAvailability>();

    public HostProviderAvailability GetAvailability(IUnitTestElement element) =>
      Availabilities.TryGetValue(element, out var availability) ? availability : HostProviderAvailability.DefaultAvailable;
  }
}
