// Stand-in for the IDE's unit-test framework (JetBrains.ReSharper.UnitTestFramework.IHostProvider): a way of running
// tests (run, debug, cover, profile) that the framework offers where it is available, and that makes the host
// controller of a launch. Plain.
using JetBrains.ReSharper.UnitTestFramework.Launch;

namespace JetBrains.ReSharper.UnitTestFramework
{
  public interface IHostProvider
  {
    string ID { get; }

    HostProviderAvailability GetAvailability();

    /// <summary>Whether the element's tests can run with this host; null asks in general.</summary>
    HostProviderAvailability GetAvailability(IUnitTestElement element);

    bool SuppressBuild();

    ITaskRunnerHostController CreateHostController(IUnitTestLaunch launch);
  }
}
