using System;
using JetBrains.Profiler.Windows.Argument;

namespace JetBrains.DotTrace.Ide.Rider.SolutionComponents.Local.Controller
{
  public partial class RiderDotTraceProcessesForAttach
  {
    /// <summary>
    /// The runtime of a process to attach to, from its listed "type/version": a .NET Framework ("Framework", "Clr",
    /// "Desktop") or .NET Core ("CoreClr", "NetCore") runtime; the version as listed, empty without one. Another type
    /// can't be attached to.
    /// </summary>
    private static void DecodeClrType(string[] split, out ClrEngine clrType, out string clrVersion)
    {
      switch (split[0])
      {
        case "Framework":
        case "Clr":
        case "Desktop":
          clrType = ClrEngine.Net;
          break;
        case "CoreClr":
        case "NetCore":
          clrType = ClrEngine.NetCore;
          break;
        default:
          throw new ArgumentOutOfRangeException(nameof(split), split[0], "The profiler attaches to .NET Framework and .NET Core processes only");
      }
      clrVersion = split.Length > 1 ? split[1] : string.Empty;
    }
  }
}
