/*
 * Holds attribute filters, all of them exclusions; the input is copied into an array, and ToString
 * writes each filter with a leading minus.
 */
using System.Collections.Generic;
using System.Linq;

namespace JetBrains.dotCover.Workspace.Contract.Filtering
{
  public class AttributeFilterSet
  {
    public AttributeFilterSet(IEnumerable<AttributeFilter> excludeFilters)
    {
      ExcludeFilters = excludeFilters.ToArray();
    }

    public IReadOnlyList<AttributeFilter> ExcludeFilters { get; }

    public override string ToString() => string.Join(", ", ExcludeFilters.Select(f => "-" + f));
  }
}
