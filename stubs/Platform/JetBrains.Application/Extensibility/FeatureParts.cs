// Stand-in for the IDE platform's feature parts (JetBrains.Application.IFeaturePartsContainer,
// JetBrains.Application.Extensibility): the parts (classes marked as feature parts) of a kind that the host has created. Plain: it holds the parts given
// to it; none overrides another.
using System;
using System.Collections.Generic;
using System.Linq;

namespace JetBrains.Application
{
  public interface IFeaturePartsContainer
  {
    IEnumerable<T> GetFeatureParts<T>(Func<T, bool> filter) where T : class;
  }

  public class FeaturePartsContainer : IFeaturePartsContainer
  {
    private readonly List<object> myParts = new List<object>();

    public FeaturePartsContainer(params object[] parts)
    {
      myParts.AddRange(parts);
    }

    public void Add(object part) => myParts.Add(part);

    public IEnumerable<T> GetFeatureParts<T>(Func<T, bool> filter) where T : class => myParts.OfType<T>().Where(filter).ToList();
  }

}

namespace JetBrains.Application.Extensibility
{
  public static class FeaturePartsEx
  {
    /// <summary>The parts that no other part of the list overrides (here: all of them).</summary>
    public static IList<T> FilterOverriddenComponents<T>(this IList<T> parts) => parts;
  }
}
