/*
 * Supplies the grouping for the None grouping id. It has a single grouping whose parent lookup
 * always returns null, so every element stays ungrouped.
 */
using System.Collections.Generic;

using JetBrains.Application;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.Diagramming.DiagramsAPI.GraphGrouping;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Loading;


namespace JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams
{
  [ShellFeaturePart]
  public class NoneGroupingProvider : IGraphGroupingProvider
  {
    public bool IsApplicable(GroupingId id)
    {
      return id == ArchitectureGroupings.None;
    }

    public ICollection<IGraphGrouping> GetGroupings()
    {
      return new IGraphGrouping[] {new NullGrouping()};
    }

    private class NullGrouping : IGraphGrouping
    {
      public IDiagramGroupNode GetParentNode(IDiagramGraphElement node, IDiagramGraph graph)
      {
        return null;
      }
    }
  }
}
