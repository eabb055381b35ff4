using System;
using Debugger.Common.PathResolution;
using JetBrains.Lifetimes;

namespace Mono.Debugging.Client
{
  /// <summary>
  /// The breakpoint of "run to cursor": set at the line the user points at, removed once the run ends.
  /// </summary>
  [Serializable]
  public class RunToCursorBreakpoint : Breakpoint
  {
    public RunToCursorBreakpoint(Lifetime lifetime, IUserDebugPath fileName, int line, int column)
      : base(lifetime, fileName, line, column, false, false)
    {
    }
  }
}
