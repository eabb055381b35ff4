// Stand-in for a Roslyn internal (Microsoft.CodeAnalysis.Debugging.PortableCustomDebugInfoKinds): the ids of the
// custom debug information records of the portable PDB format that the debugger reads.
using System;

namespace Microsoft.CodeAnalysis.Debugging
{
  public static class PortableCustomDebugInfoKinds
  {
    public static readonly Guid StateMachineHoistedLocalScopes = new Guid("6DA9A61E-F8C7-4874-BE62-68BC5630DF71");
  }
}
