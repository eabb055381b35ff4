/*
 * Named EnumPattern constants for three dependency kinds (usage, aggregation and inheritance),
 * each a static instance created with its name string.
 */
using JetBrains.Annotations;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.Diagramming.Types
{
  public class TypeDiagramEntity : EnumPattern
  {
    public TypeDiagramEntity([NotNull] string name) : base(name)
    {
    }

    public static TypeDiagramEntity UsageDependency = new TypeDiagramEntity("UsageDependency");
    public static TypeDiagramEntity AggregationDependency = new TypeDiagramEntity("AggregationDependency");
    public static TypeDiagramEntity InheritanceDependency = new TypeDiagramEntity("InheritanceDependency");
  }
}
