// Stand-in for the native profiler's host (JetBrains.Profiler.Host.ProcessToAttach, ProcessRuntime, ProcessUserInfo):
// a running process the profiler can attach to, with the runtimes loaded in it. Plain data.
using System.Collections.Generic;

namespace JetBrains.Profiler.Host
{
  public class ProcessRuntime
  {
    public ProcessRuntime(string type, string version)
    {
      Type = type;
      Version = version;
    }

    /// <summary>"Framework" or "CoreClr".</summary>
    public string Type { get; }
    public string Version { get; }
  }

  public class ProcessUserInfo
  {
    public ProcessUserInfo(string name)
    {
      Name = name;
    }

    public string Name { get; }
  }

  public class ProcessToAttach
  {
    public ProcessToAttach(int processId, string name, string commandLine, IReadOnlyList<ProcessRuntime> runtimes, ProcessUserInfo userInfo)
    {
      ProcessId = processId;
      Name = name;
      CommandLine = commandLine;
      Runtimes = runtimes;
      UserInfo = userInfo;
    }

    public int ProcessId { get; }
    public string Name { get; }
    public string CommandLine { get; }
    public IReadOnlyList<ProcessRuntime> Runtimes { get; }
    public ProcessUserInfo UserInfo { get; }
  }
}
