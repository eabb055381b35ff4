/*
 * Declares a provider that reports supported grouping ids and supplies graph groupings.
 */
using System.Collections.Generic;

namespace JetBrains.Diagramming.DiagramsAPI.GraphGrouping
{
  public interface IGraphGroupingProvider
  {
    bool IsApplicable(GroupingId id);
    ICollection<IGraphGrouping> GetGroupings();
  }
}
