// Stand-in for the IDE's unit-test actions
// (JetBrains.ReSharper.UnitTestFramework.Actions.UnitTestRunSolutionActionsBase): runs all tests of the solution with a
// host. Plain: the unit-test session that the action runs is not rebuilt.
namespace JetBrains.ReSharper.UnitTestFramework.Actions
{
  public abstract class UnitTestRunSolutionActionsBase
  {
    protected abstract IHostProvider GetHostProvider();

    /// <summary>The host the action runs tests with, as the action asks for it when it runs; null when none is registered.</summary>
    public IHostProvider HostProvider => GetHostProvider();
  }
}
