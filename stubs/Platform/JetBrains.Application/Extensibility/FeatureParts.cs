// Stand-in for the IDE platform's feature parts (JetBrains.Application.Extensibility.FeaturePartsEx): the parts of a
// list that no other part overrides. Plain: none overrides another.
using System.Collections.Generic;

namespace JetBrains.Application.Extensibility
{
  public static class FeaturePartsEx
  {
    /// <summary>The parts that no other part of the list overrides (here: all of them).</summary>
    public static IList<T> FilterOverriddenComponents<T>(this IList<T> parts) => parts;
  }
}
