/*
 * Immutable pair of a command line and an optional process id, both set once in the constructor.
 */
using JetBrains.Annotations;

namespace DORSANEX.Plugin.Interfaces {
  public class ProcessInfo {
    public ProcessInfo([NotNull] string commandLine, int? processId = null) {
      CommandLine = commandLine;
      ProcessId = processId;
    }

    public int? ProcessId { get; }

    public string CommandLine { get; }
  }
}
