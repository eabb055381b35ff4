/*
 * Identifies a profiled process by its id, executable and command line, all set once at
 * construction.
 */
namespace JetBrains.Profiler.Host
{
  public partial class ProfileeProcessInfo
  {
    public ProfileeProcessInfo(int processId, string executable, string commandLine)
    {
      ProcessId = processId;
      Executable = executable;
      CommandLine = commandLine;
    }

    public int ProcessId { get; }

    /// <summary>The full path of the profiled program.</summary>
    public string Executable { get; }

    public string CommandLine { get; }

    /// <summary>
    /// Process id, a space, then the executable path.
    /// </summary>
    public override string ToString() => ProcessId + " " + Executable;
  }
}
