using System.Collections.Generic;
using JetBrains.Annotations;

namespace Mono.Debugging.Client
{
  /// <summary>
  /// How to start the debuggee: the program, its arguments, working folder and environment.
  /// </summary>
  public class DebuggerStartInfo
  {
    [CanBeNull] public string Command { get; set; }
    [CanBeNull] public string Arguments { get; set; }
    [CanBeNull] public string WorkingDirectory { get; set; }
    [NotNull] public IDictionary<string, string> EnvironmentVariables { get; } = new Dictionary<string, string>();

    public bool UseExternalConsole { get; set; }
  }

  /// <summary>Where the debuggee writes: text and whether it went to the error stream.</summary>
  public delegate void OutputWriterDelegate(bool isStderr, string text);
}
