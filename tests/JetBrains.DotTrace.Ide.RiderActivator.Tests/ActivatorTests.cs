/*
 * Checks the activator by reflection: it lists the zone types the Activator enables through its
 * IActivate<T> interfaces, calls each one's ActivatorEnabled, and requires certain profiler zones
 * to be among them. It also checks that ZoneMarker requires exactly one zone, the product
 * environment zone.
 */
using System.Linq;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Common.UnitTesting.ControlKindProviders;
using JetBrains.Common.UnitTesting.HostController;
using JetBrains.Common.Util.Shell.Remoting.Zones;
using JetBrains.DotTrace.DataStructures.Zones;
using JetBrains.Profiler.ProfilingSessions;
using JetBrains.ReSharper.Host.Product;
using Xunit;
using Activator = JetBrains.DotTrace.Ide.RiderActivator.Activators.Activator;
using ZoneMarker = JetBrains.DotTrace.Ide.RiderActivator.Activators.ZoneMarker;

namespace JetBrains.DotTrace.Ide.RiderActivator.Tests
{
  public class ActivatorTests
  {
    /// <summary>
    /// Within the IDE's product zone the activator switches on the profiler's fifteen zones, among them those that
    /// the profiler's IDE core, its unit-test host and the control-kind providers require.
    /// </summary>
    [Fact]
    public void ActivatorSwitchesOnTheProfilerZonesWithinTheProduct()
    {
      var activator = new Activator();
      // Each closed IActivate<T> the class implements yields its T; a class can implement each
      // closed interface only once, so the Distinct count below counts the interfaces themselves.
      var zones = typeof(Activator).GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IActivate<>))
        .Select(i => i.GetGenericArguments()[0]).ToArray();

      Assert.Equal(15, zones.Distinct().Count());
      // ActivatorEnabled is looked up on the interface type, so the call works whether the class
      // implements it implicitly or explicitly; every zone must report true.
      Assert.All(zones, zone => Assert.True((bool) typeof(IActivate<>).MakeGenericType(zone).GetMethod("ActivatorEnabled").Invoke(activator, null)));
      Assert.Subset(zones.ToHashSet(), new[]
      {
        typeof(IDotTraceZone), typeof(IPerformanceSnapshotManagementZone), typeof(ILocalSideZone), typeof(IDotCommonUnitTestingZone),
        typeof(IDotCommonControlKindProvidersZone),
      }.ToHashSet());
      // ZoneMarker must require exactly one zone, and only IRiderProductEnvironmentZone.
      Assert.Equal(new[] {typeof(IRiderProductEnvironmentZone)},
        typeof(ZoneMarker).GetInterfaces().Where(i => i.GetGenericTypeDefinition() == typeof(IRequire<>)).Select(i => i.GetGenericArguments()[0]));
    }
  }
}
