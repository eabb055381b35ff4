/*
 * Evaluates MSBuild condition strings against a project instance. A missing condition counts as
 * true, and a condition that throws during evaluation counts as false.
 */
using Microsoft.Build.Construction;
using Microsoft.Build.Execution;

namespace JetBrains.Platform.MsBuild.TaskCommon.Utils
{
  public static class MsBuildConditionUtils
  {
    /// <summary>
    /// Walks from the item's direct parent up to the root, stopping at the first ancestor whose
    /// condition is false.
    /// </summary>
    public static bool EvaluateParentConditions(ProjectInstance projectInstance, ProjectItemElement projectItemElement)
    {
      var parent = projectItemElement.Parent;
      while (parent != null)
      {
        if (!EvaluateCondition(projectInstance, parent.Condition))
          return false;

        parent = parent.Parent;
      }

      return true;
    }

    /// <summary>
    /// A null or empty condition passes. Any exception raised while evaluating is caught, and the
    /// condition is then treated as false.
    /// </summary>
    public static bool EvaluateCondition(ProjectInstance projectInstance, string condition)
    {
      if (string.IsNullOrEmpty(condition))
        return true;

      try
      {
        return projectInstance.EvaluateCondition(condition);
      }
      catch
      {
        return false;
      }
    }
  }
}
