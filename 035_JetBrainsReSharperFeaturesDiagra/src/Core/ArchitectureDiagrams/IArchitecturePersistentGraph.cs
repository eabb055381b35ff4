using JetBrains.Diagramming.DiagramsAPI.Graph;
using JetBrains.ProjectModel;

namespace JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams
{
  /// <summary>
  /// The graph of a whole solution's modules and references, kept by persistent ids: it can be
  /// saved, read back and bound to the current solution, which marks what is new and what is gone.
  /// </summary>
  public interface IArchitecturePersistentGraph : IProjectModelGraph
  {
    /// <summary>Whether the graph is bound to a solution (lookups by project element need it).</summary>
    bool IsBinded { get; }

    /// <summary>Whether the last binding found elements that are new in the solution or gone from it.</summary>
    bool HasDiff { get; }

    /// <summary>The elements the last binding found new and gone.</summary>
    GraphDiff DiffToCurrentSolution { get; }

    void BindToCurrentSolution(ISolution solution);
  }
}
