// Stand-in for the IDE's unit-test actions
// (JetBrains.ReSharper.UnitTestFramework.Session.Actions.UnitTestSessionRunAllActionBase): runs all tests of the
// current unit-test session with a host. Plain: the unit-test session that the action runs is not rebuilt.
namespace JetBrains.ReSharper.UnitTestFramework.Session.Actions
{
  public abstract class UnitTestSessionRunAllActionBase
  {
    protected abstract IHostProviderDescriptor GetHostProviderDescriptor();

    /// <summary>The host the action runs tests with, as the action asks for it when it runs; null when none is registered.</summary>
    public IHostProviderDescriptor HostProviderDescriptor => GetHostProviderDescriptor();
  }
}
