using System.Net;
using JetBrains.Annotations;
using Mono.Debugging.Client;

namespace Mono.Debugging.Soft
{
  /// <summary>
  /// A program to start under Mono's debugger agent: <see cref="DebuggerStartInfo.Command"/> is the program,
  /// <see cref="DebuggerStartInfo.Arguments"/> its arguments. The agent listens at <see cref="AgentEndPoint"/> and the
  /// session connects to it there.
  /// </summary>
  public class SoftDebuggerStartInfo : DebuggerStartInfo
  {
    public SoftDebuggerStartInfo([NotNull] IPEndPoint agentEndPoint)
    {
      AgentEndPoint = agentEndPoint;
    }

    [NotNull] public IPEndPoint AgentEndPoint { get; }

    /// <summary>The Mono runtime to start the program with; the one running the debugger where not given.</summary>
    [CanBeNull] public string RuntimePath { get; set; }
  }

  /// <summary>
  /// A running Mono program whose debugger agent listens at <see cref="AgentEndPoint"/>
  /// (--debugger-agent=transport=dt_socket,server=y,address=...).
  /// </summary>
  public class SoftDebuggerProcessInfo : ProcessInfo
  {
    public SoftDebuggerProcessInfo([NotNull] IPEndPoint agentEndPoint, long id, [CanBeNull] string name) : base(id, name)
    {
      AgentEndPoint = agentEndPoint;
    }

    [NotNull] public IPEndPoint AgentEndPoint { get; }
  }
}
