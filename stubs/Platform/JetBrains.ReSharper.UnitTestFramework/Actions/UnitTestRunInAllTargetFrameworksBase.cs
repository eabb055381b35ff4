// Stand-in for the IDE's unit-test actions
// (JetBrains.ReSharper.UnitTestFramework.Actions.UnitTestRunInAllTargetFrameworksBase): runs the tests of the data
// context with a host once for each target framework of their project. Plain: the unit-test session that the action
// runs is not rebuilt.
namespace JetBrains.ReSharper.UnitTestFramework.Actions
{
  public abstract class UnitTestRunInAllTargetFrameworksBase
  {
    protected abstract IHostProvider GetHostProvider();

    /// <summary>The host the action runs tests with, as the action asks for it when it runs; null when none is registered.</summary>
    public IHostProvider HostProvider => GetHostProvider();
  }
}
