/*
 * Graph node for one project, built either from a live IProject or from a stored identifier and
 * name alone.
 */
using JetBrains.ProjectModel;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams
{
  /// <summary>
  /// Architecture graph node for a project
  /// </summary>
  class ArchitectureProjectNode : ArchitectureGraphNodeBase, IArchitectureProjectNode
  {
    /// <summary>
    /// Keeps a pointer to the project along with its persistent ID and name.
    /// </summary>
    public ArchitectureProjectNode(IProject project) :
      base(project.GetSolution(), project.CreatePointer(), project.GetPersistentID(), project.Name)
    {
    }

    public ArchitectureProjectNode(string identifier, string name)
      : base(identifier, name)
    {
    }
  }
}
