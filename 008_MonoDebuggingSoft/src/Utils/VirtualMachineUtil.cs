/*
 * VirtualMachine helpers for finding types by source file and for resuming with a timestamp bump.
 */
using System.Collections.Generic;
using Debugger.Common.PathResolution;
using JetBrains.Util;
using Mono.Debugger.Soft;
using Mono.Debugging.Utils;

namespace Mono.Debugging.Soft.Utils;

using JetBrains.Annotations;

public static class VirtualMachineUtil
{
  [NotNull, ItemNotNull]
  public static IList<TypeMirror> ForceGetTypesForSourceFile([NotNull] this VirtualMachine vm, ShortName shortName)
  {
    // From protocol 2.12 on, the lookup ignores case. Older VMs are queried case-sensitively, and
    // on Windows an empty result is retried with the first letter lowercased, so "Program.cs" is
    // retried as "program.cs".
    if (vm.Version.AtLeast(2, 12))
    {
      return vm.GetTypesForSourceFile(shortName.Name, true);
    }

    var types = vm.GetTypesForSourceFile(shortName.Name, false);
    if (types.IsEmpty() && PlatformUtil.IsRunningUnderWindows)
    {
      var altShortName = char.ToLower(shortName.Name[0]) + shortName.Name.Substring(1);
      return vm.GetTypesForSourceFile(altShortName, false);
    }

    return types;
  }

  public static void ResumeWithTimeStamp([NotNull] this VirtualMachine vm, [NotNull] IDebuggeeTimeStamp timeStamp)
  {
    // The timestamp is bumped before resuming, so it changes before any debuggee code runs.
    timeStamp.IncrementDebuggeeTimestamp();
    vm.Resume();
  }
}
