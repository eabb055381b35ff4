/*
 * Reads the copy-related MSBuild properties of a project instance and turns them into the optional
 * settings that CopyTaskExecutor later applies to the Copy task.
 */
using JetBrains.Platform.MsBuildModel;
using Microsoft.Build.Execution;

namespace JetBrains.Platform.MsBuild.TaskCommon.Build.Impl
{
  internal static class CopyTaskGlobalPropertiesBuilder
  {
    internal static RdCopyTaskGlobalProperties GetCopyTaskGlobalProperties(ProjectInstance projectInstance)
    {
      // Each $(...) is expanded in the project's context. An undefined property or a value that
      // cannot be parsed becomes null, which means the Copy task keeps its default.
      var res = new RdCopyTaskGlobalProperties
        (
          TryParseBool(projectInstance.ExpandString("$(SkipCopyUnchangedFiles)")),
          TryParseBool(projectInstance.ExpandString("$(OverwriteReadOnlyFiles)")),
          TryParseInt(projectInstance.ExpandString("$(CopyRetryCount)")),
          TryParseInt(projectInstance.ExpandString("$(CopyRetryDelayMilliseconds)")),
          TryParseBool(projectInstance.ExpandString("$(CreateHardLinksForCopyLocalIfPossible)"))
        );

      return res;
    }

    private static bool? TryParseBool(string val)
    {
      bool res;
      // bool.TryParse accepts only "true" or "false", in any letter case, so a value such as "yes"
      // gives null.
      if(bool.TryParse(val, out res))
        return res;
      
      return null;
    }


    private static int? TryParseInt(string val)
    {
      int res;
      // Non-numeric or out-of-range text, such as "abc", gives null.
      if (int.TryParse(val, out res))
        return res;

      return null;
    }

  }
}
