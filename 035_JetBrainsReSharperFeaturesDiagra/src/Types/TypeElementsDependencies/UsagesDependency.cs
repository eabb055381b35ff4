/*
 * A Usages-kind dependency that keeps the occurrences where the source type refers to the target,
 * filled by the store's AddUsage. Equality uses only the source element, the target element and
 * the exact runtime type, so recorded usages do not affect it.
 */
using System.Collections.Generic;
using JetBrains.ReSharper.Feature.Services.Diagrams;
using JetBrains.ReSharper.Feature.Services.Occurrences;
using JetBrains.ReSharper.Psi;

namespace JetBrains.ReSharper.Features.Diagramming.Types.TypeElementsDependencies
{
  /// <summary>
  /// Usages dependency type is used for two purposes:
  /// - for usages dependencies
  /// - for nested types dependencies
  /// </summary>
  public class UsagesDependency : TypeElementsDependency
  {
    private readonly IList<IOccurrence> myUsages = new List<IOccurrence>();

    public UsagesDependency(
        TypeElementsDependenciesStore store,
        ITypeElement sourceTypeElement,
        ITypeElement targetTypeElement)
        : base(store, sourceTypeElement, targetTypeElement, TypeElementDependencyType.Usages, null, null)
    {
    }

    public IList<IOccurrence> Usages
    {
      get { return myUsages; }
    }

    protected bool Equals(UsagesDependency other)
    {
      return Equals(mySourceTypeElement, other.mySourceTypeElement) && Equals(myTargetTypeElement, other.myTargetTypeElement);
    }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj))
        return false;
      if (ReferenceEquals(this, obj))
        return true;
      // An exact type check, so an AttributeUsageDependency never equals a plain UsagesDependency
      // for the same pair.
      if (obj.GetType() != GetType())
        return false;
      return Equals((UsagesDependency) obj);
    }

    public override int GetHashCode()
    {
      unchecked
      {
        // Null elements hash as 0; the 397 multiplier makes swapped source and target hash
        // differently, and unchecked lets the product wrap.
        return ((mySourceTypeElement != null ? mySourceTypeElement.GetHashCode() : 0) * 397) ^ (myTargetTypeElement != null ? myTargetTypeElement.GetHashCode() : 0);
      }
    }
  }
}
