/*
 * Decides whether MSBuild conditions hold for a project instance, either for a single condition
 * string or for every element enclosing an item.
 */
using Microsoft.Build.Construction;
using Microsoft.Build.Execution;

namespace JetBrains.Platform.MsBuild.TaskCommon.Utils
{
  public static class MsBuildConditionUtils
  {
    public static bool EvaluateParentConditions(ProjectInstance projectInstance, ProjectItemElement projectItemElement)
    {
      var p = projectItemElement.Parent;
      // Walks up through each ancestor until Parent is null; the first false condition, for
      // example on an enclosing ItemGroup, rejects the item.
      while (p != null)
      {
        if (!EvaluateCondition(projectInstance, p.Condition))
          return false;
        p = p.Parent;
      }
      return true;
    }

    public static bool EvaluateCondition(ProjectInstance projectInstance, string condition)
    {
      // An absent or empty condition counts as true.
      if (string.IsNullOrEmpty(condition))
        return true;

      try
      {
        return projectInstance.EvaluateCondition(condition);
      }
      catch
      {
        // ProjectItems with invalid conditions are filtered
        return false;
      }
    }
  }
}
