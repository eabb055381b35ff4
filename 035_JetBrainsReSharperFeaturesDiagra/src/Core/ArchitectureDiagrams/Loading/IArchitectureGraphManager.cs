using JetBrains.ProjectModel;

namespace JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Loading
{
  /// <summary>
  /// Builds the architecture graph of a solution and the view graphs that diagrams show of it.
  /// </summary>
  public interface IArchitectureGraphManager
  {
    IArchitecturePersistentGraph BuildFromSolution(ISolution solution);
    IArcitectureViewGraph GetViewModel(IArchitecturePersistentGraph persistentGraph, GraphInputSettings userInputSettings);
  }

  /// <summary>
  /// A feature part that changes each view graph the manager makes, after it is filled and grouped.
  /// </summary>
  public interface IArchitectureGraphCustomizer
  {
    void CustomizeGraph(IArchitecturePersistentGraph persistentGraph, GraphInputSettings userInputSettings, IArcitectureViewGraph viewGraph);
  }
}
