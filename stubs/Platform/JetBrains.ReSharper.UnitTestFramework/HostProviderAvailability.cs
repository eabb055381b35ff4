// Stand-in for the IDE's unit-test framework (JetBrains.ReSharper.UnitTestFramework.HostProviderAvailability).
namespace JetBrains.ReSharper.UnitTestFramework
{
  public enum HostProviderAvailability
  {
    Available,
    NotAvailable,

    /// <summary>Available, and the host the element runs with by default; here the same as Available.</summary>
    DefaultAvailable = Available,
  }
}
