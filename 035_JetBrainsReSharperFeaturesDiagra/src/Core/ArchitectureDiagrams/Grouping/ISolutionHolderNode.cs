using JetBrains.Annotations;
using JetBrains.ProjectModel;

namespace JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Grouping
{
  /// <summary>
  /// A graph element that knows the solution it was made from; the groupings ask it.
  /// </summary>
  public interface ISolutionHolderNode
  {
    [CanBeNull]
    ISolution Solution { get; }
  }
}
