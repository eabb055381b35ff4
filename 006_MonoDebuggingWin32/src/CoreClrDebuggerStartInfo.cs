using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.Pinvoke;
using Mono.Debugging.Client;

namespace Mono.Debugging.Win32
{
  public class CoreClrDebuggerStartInfo : DebuggerStartInfo, IRuntimeExecution
  {
    /// <summary>
    /// Gets or sets a value indicating whether this instance is execute as is
    /// (can be true only in UWP context, debugger cannot load symbols for debuggee without current directory set correctly)
    /// </summary>
    /// <value><c>true</c> if this instance execute as is; otherwise, <c>false</c>.
    /// </value>
    public bool IsExecuteAsIs { get; set; }
    /// <summary>
    /// May be null; consumers must handle its absence.
    /// </summary>
    [CanBeNull] public CoreClrDebugFiles CoreClrDebugFiles { get; set; }
  }
}
