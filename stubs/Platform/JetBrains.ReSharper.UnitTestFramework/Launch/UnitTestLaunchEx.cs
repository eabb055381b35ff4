// Stand-in for the IDE's unit-test framework (what a launch and a run tell besides the members of their interfaces):
// read from the stand-in's UnitTestLaunch and UnitTestRun; another launch or run gives none.
using System.Collections.Generic;
using JetBrains.ProjectModel;

namespace JetBrains.ReSharper.UnitTestFramework.Launch
{
  public static class UnitTestLaunchEx
  {
    extension(IUnitTestLaunch launch)
    {
      public string Id => (launch as UnitTestLaunch)?.Id;
      public ISolution Solution => (launch as UnitTestLaunch)?.Solution;
      public IHostProvider HostProvider => (launch as UnitTestLaunch)?.HostProvider;
      public bool AreTestsCanceled => (launch as UnitTestLaunch)?.AreTestsCanceled == true;
      public bool AreTestsFailed => (launch as UnitTestLaunch)?.AreTestsFailed == true;
      public Session.IUnitTestSession Session => (launch as UnitTestLaunch)?.Session;
    }

    extension(IUnitTestRun run)
    {
      public IReadOnlyCollection<IUnitTestElement> Elements => (run as UnitTestRun)?.Elements ?? new IUnitTestElement[0];
      public ITaskRunnerHostController HostController => (run as UnitTestRun)?.HostController;
    }

    /// <summary>Writes a message of the level to the launch's output.</summary>
    public static void LogMessage(this ILaunchOutput output, JetBrains.Util.LoggingLevel level, string message) =>
      (output as LaunchOutput)?.LogMessage(level, message);

    /// <summary>The runner's task of the element, or null.</summary>
    public static TaskRunnerFramework.RemoteTask GetRemoteTaskForElement(this IUnitTestRun run, IUnitTestElement element) =>
      (run as UnitTestRun)?.GetRemoteTask(element);
  }
}
