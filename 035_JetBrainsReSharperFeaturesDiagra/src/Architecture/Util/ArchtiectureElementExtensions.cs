/*
 * Maps a diagram element back to its project, returning null when the element is not an
 * architecture project node or its project model element is not a project.
 */
using JetBrains.Annotations;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams;

namespace JetBrains.ReSharper.Features.Diagramming.Architecture.Util
{
  public static class ArchtiectureElementExtensions
  {
    [CanBeNull]
    public static IProject TryGetModuleFromElement([NotNull] this IDiagramGraphElement element, ISolution solution)
    {
      var architectureProjectNode = element as IArchitectureProjectNode;
      if (architectureProjectNode == null) return null;
      return architectureProjectNode.GetProjectModelElement(solution) as IProject;
    }
  }
}
