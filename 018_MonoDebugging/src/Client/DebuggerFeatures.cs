/*
 * Bit flags for debugger capabilities. Each named capability is a distinct power of two, and All
 * sets every bit of the 32-bit value.
 */
using System;

namespace Mono.Debugging.Client;

[Flags]
public enum DebuggerFeatures : uint
{
  None = 0,
  ConditionalBreakpoints = 1,
  Tracepoints = 2,
  Catchpoints = 4,
  Attaching = 8,
  DebugFile = 16,
  Stepping = 32,
  Pause = 64,
  Breakpoints = 128,
  Disassembly = 256,
  All = 4294967295,
}
