/*
 * A named tree-model grouping over occurrences that also carries a GroupingId. The name and group
 * providers go to the base class, and the id is kept only to be read back.
 */
using JetBrains.Application.UI.TreeModels;
using JetBrains.Application.UI.TreeModels.API;
using JetBrains.Diagramming.DiagramsAPI.GraphGrouping;
using JetBrains.ReSharper.Feature.Services.Occurrences;
namespace JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Grouping
{
  public class ArchitectureGrouping : TreeModelGrouping<IOccurrence> 
  {
    private readonly GroupingId myGroupingId;

    public ArchitectureGrouping(string name, GroupingId groupingId, params ITreeGroupProvider<IOccurrence>[] groups)
      : base(name, groups)
    {
      myGroupingId = groupingId;
    }

    public GroupingId GroupingId
    {
      get
      {
        return myGroupingId;
      }
    }
  }
}
