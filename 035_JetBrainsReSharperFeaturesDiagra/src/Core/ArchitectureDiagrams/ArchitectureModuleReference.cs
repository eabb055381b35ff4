using System.IO;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.ProjectModel;

namespace JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams
{
  /// <summary>
  /// The edge of a module reference, known by the reference's persistent id.
  /// </summary>
  public class ArchitectureModuleReference : ArchitectureGraphElementBase, IArchitectureModuleToModuleReference
  {
    public ArchitectureModuleReference(IProjectToModuleReference reference, IDiagramGraphNode source, IDiagramGraphNode target,
      DependencyType type)
      : base(reference.GetSolution(), reference.CreatePointer(), reference.GetPersistentID(), source.Name + " -> " + target.Name)
    {
      Source = source;
      Target = target;
      Type = type;
      IsValid = true;
    }

    /// <summary>An edge read back from a saved graph, not bound to a solution yet.</summary>
    public ArchitectureModuleReference(string solutionIdentifier, IDiagramGraphNode source, IDiagramGraphNode target, DependencyType type)
      : base(solutionIdentifier, source.Name + " -> " + target.Name)
    {
      Source = source;
      Target = target;
      Type = type;
      IsValid = true;
    }

    public IDiagramGraphNode Source { get; }
    public IDiagramGraphNode Target { get; }
    public DependencyType Type { get; set; }
    public int Weight { get; set; }

    public void Dump(TextWriter writer)
    {
      writer.WriteLine("{0} [{1}]", Name, Type);
    }
  }
}
