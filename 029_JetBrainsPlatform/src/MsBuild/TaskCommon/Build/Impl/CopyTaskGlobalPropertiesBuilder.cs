/*
 * Expands five Copy-task related MSBuild properties of an evaluated project instance as "$(Name)"
 * strings and packs them into an RdCopyTaskGlobalProperties. A value that does not parse becomes
 * null rather than a default.
 */
using JetBrains.Platform.MsBuildModel;
using Microsoft.Build.Execution;

namespace JetBrains.Platform.MsBuild.TaskCommon.Build.Impl
{
  internal static class CopyTaskGlobalPropertiesBuilder
  {
    internal static RdCopyTaskGlobalProperties GetCopyTaskGlobalProperties(ProjectInstance projectInstance)
    {
      // The arguments are positional, so their order must match the RdCopyTaskGlobalProperties
      // constructor parameters.
      return new RdCopyTaskGlobalProperties(
        TryParseBool(projectInstance.ExpandString("$(SkipCopyUnchangedFiles)")),
        TryParseBool(projectInstance.ExpandString("$(OverwriteReadOnlyFiles)")),
        TryParseInt(projectInstance.ExpandString("$(CopyRetryCount)")),
        TryParseInt(projectInstance.ExpandString("$(CopyRetryDelayMilliseconds)")),
        TryParseBool(projectInstance.ExpandString("$(CreateHardLinksForCopyLocalIfPossible)")));
    }

    private static bool? TryParseBool(string val) {
      bool result;
      // Parsing is case-insensitive, so "True" gives true, while text such as "yes" gives null.
      return bool.TryParse(val, out result) ? result : (bool?)null;
    }

    private static int? TryParseInt(string val) {
      int result;
      return int.TryParse(val, out result) ? result : (int?)null;
    }
  }


}
