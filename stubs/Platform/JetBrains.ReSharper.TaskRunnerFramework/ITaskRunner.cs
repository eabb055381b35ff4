// Stand-in for the IDE's task runner framework (JetBrains.ReSharper.TaskRunnerFramework.ITaskRunner,
// PlatformMonoPreference): the test runner program, how it is started for a framework and platform.
using JetBrains.Util;
using JetBrains.Util.Dotnet.TargetFrameworkIds;

namespace JetBrains.ReSharper.TaskRunnerFramework
{
  public interface ITaskRunner
  {
    FileSystemPath GetExecutablePath(TargetFrameworkId targetFrameworkId, TargetPlatform targetPlatform, PlatformMonoPreference monoPreference);

    /// <summary>The arguments with which the runner connects back as the agent of the id and logs to the folder.</summary>
    string GetCommandLineArgs(TargetFrameworkId targetFrameworkId, string agentId, string logFolder);

    FileSystemPath GetWorkingDirectory(TargetFrameworkId targetFrameworkId, TargetPlatform targetPlatform, PlatformMonoPreference monoPreference);
  }
}
