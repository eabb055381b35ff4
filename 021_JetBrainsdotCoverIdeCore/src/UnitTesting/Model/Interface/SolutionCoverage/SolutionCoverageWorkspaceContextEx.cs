/*
 * Tells whether a workspace context belongs to solution coverage, by an exact, case-sensitive
 * comparison of its kind with "SolutionCoverage".
 */
using JetBrains.dotCover.ClientCore.Workspaces.Model.Interface;

namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.SolutionCoverage
{
  public static class SolutionCoverageWorkspaceContextEx
  {
    public const string SolutionCoverageWorkspaceKind = "SolutionCoverage";

    public static bool IsSolutionCoverageWorkspace(this IWorkspaceContext workspaceContext) =>
      workspaceContext.WorkspaceKind == SolutionCoverageWorkspaceKind;
  }
}
