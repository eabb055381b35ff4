/*
 * Architecture node for an assembly, plus extensions that resolve graph elements back to
 * project-model elements.
 */
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.Model2.Assemblies.Interfaces;

namespace JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams
{
  internal class ArchitectureAssemblyNode : ArchitectureGraphNodeBase, IArchitectureAssemblyNode
  {
    /// <summary>
    /// The pointer lets the node find the assembly again later, and the Mvid string is the
    /// identifier that equality compares.
    /// </summary>
    public ArchitectureAssemblyNode(IAssembly assembly) : base(assembly.GetSolution(), assembly.CreatePointer(), assembly.Mvid.ToString(), assembly.Name)
    {
    }
  }

  public static class ArchitectureGraphElementExtentions
  {
    public static IProjectModelElement GetElement(this IProjectModelGraphElement graphElement, ISolution solution)
    {
      return graphElement.GetProjectModelElement(solution);
    }

    /// <summary>
    /// Falls back to an empty string when the element no longer resolves in the solution.
    /// </summary>
    public static string GetName(this IProjectModelGraphElement graphElement, ISolution solution)
    {
      var element = graphElement.GetElement(solution);
      if (element != null)
        return element.Name;
      return "";
    }
  }
}
