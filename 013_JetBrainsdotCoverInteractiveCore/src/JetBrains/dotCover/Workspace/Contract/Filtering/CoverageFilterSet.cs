using System.Collections.Generic;
using System.Linq;

namespace JetBrains.dotCover.Workspace.Contract.Filtering
{
  /// <summary>
  /// Covered are the functions that an enabled include filter matches and no enabled exclude filter does.
  /// </summary>
  public class CoverageFilterSet
  {
    public CoverageFilterSet(IEnumerable<CoverageFilter> includeFilters, IEnumerable<CoverageFilter> excludeFilters)
    {
      IncludeFilters = includeFilters.ToArray();
      ExcludeFilters = excludeFilters.ToArray();
    }

    public IReadOnlyList<CoverageFilter> IncludeFilters { get; }
    public IReadOnlyList<CoverageFilter> ExcludeFilters { get; }

    public override string ToString() =>
      string.Join(", ", IncludeFilters.Select(f => "+" + f).Concat(ExcludeFilters.Select(f => "-" + f)));
  }
}
