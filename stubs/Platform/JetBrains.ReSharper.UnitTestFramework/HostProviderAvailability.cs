// Stand-in for the IDE's unit-test framework (JetBrains.ReSharper.UnitTestFramework.HostProviderAvailability).
namespace JetBrains.ReSharper.UnitTestFramework
{
  public enum HostProviderAvailability
  {
    Available,
    NotAvailable,
  }
}
