/*
 * A usages dependency with no behaviour of its own; the store's AddUsage creates it instead of a
 * plain UsagesDependency when isAttributeDependency is true.
 */
using JetBrains.ReSharper.Psi;

namespace JetBrains.ReSharper.Features.Diagramming.Types.TypeElementsDependencies
{
  public class AttributeUsageDependency : UsagesDependency
  {
    public AttributeUsageDependency(TypeElementsDependenciesStore store, ITypeElement sourceTypeElement, ITypeElement targetTypeElement)
      : base(store, sourceTypeElement, targetTypeElement)
    {
    }
  }
}
