/*
 * Serializable callback that receives a break event and its trace text.
 */
using System;

namespace Mono.Debugging.Client;

[Serializable]
public delegate void BreakpointTraceHandler(BreakEvent be, string trace);
