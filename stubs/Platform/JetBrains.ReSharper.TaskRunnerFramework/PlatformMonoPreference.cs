// Stand-in for the IDE's task runner framework (JetBrains.ReSharper.TaskRunnerFramework.ITaskRunner,
// PlatformMonoPreference): the test runner program, how it is started for a framework and platform.
using JetBrains.Util;
using JetBrains.Util.Dotnet.TargetFrameworkIds;

namespace JetBrains.ReSharper.TaskRunnerFramework
{
  public enum PlatformMonoPreference
  {
    Native,
    Mono
  }
}
