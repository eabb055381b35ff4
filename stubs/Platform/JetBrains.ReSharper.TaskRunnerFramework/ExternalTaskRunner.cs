// Stand-in for the IDE's task runner framework (the test runner program): a program the host names, started with the
// agent id and log folder in its arguments. Plain.
using JetBrains.Util;
using JetBrains.Util.Dotnet.TargetFrameworkIds;

namespace JetBrains.ReSharper.TaskRunnerFramework
{
  public class ExternalTaskRunner : ITaskRunner
  {
    private readonly FileSystemPath myExecutable;
    private readonly string myArguments;

    /// <param name="arguments">The arguments, with {0} for the agent id and {1} for the log folder.</param>
    public ExternalTaskRunner(FileSystemPath executable, string arguments)
    {
      myExecutable = executable;
      myArguments = arguments;
    }

    public FileSystemPath GetExecutablePath(TargetFrameworkId targetFrameworkId, TargetPlatform targetPlatform, PlatformMonoPreference monoPreference) => myExecutable;

    public string GetCommandLineArgs(TargetFrameworkId targetFrameworkId, string agentId, string logFolder) => string.Format(myArguments, agentId, logFolder);

    public FileSystemPath GetWorkingDirectory(TargetFrameworkId targetFrameworkId, TargetPlatform targetPlatform, PlatformMonoPreference monoPreference) =>
      FileSystemPath.Parse(System.IO.Path.GetTempPath());
  }
}
