/*
 * Maps how a session was started to a stack walker kind: Run and Attach use the live walker, Dump
 * uses the dump walker, and any other value throws.
 */
using System;
using Mono.Debugging.Client.DebuggerOptions;

namespace Mono.Debugging.Win32.Utils
{
  public static class DebugKindUtil
  {
    public static CorDebugThreadTools.StackWalkerType ToWalkerType(this DebugKind kind)
    {
      switch (kind)
      {
        case DebugKind.Run:
        case DebugKind.Attach:
          return CorDebugThreadTools.StackWalkerType.Live;
        case DebugKind.Dump:
          return CorDebugThreadTools.StackWalkerType.Dump;
        default:
          throw new InvalidOperationException($"Unknown {nameof(DebugKind)} {kind}");
      }
    }
  }
}
