// Stand-in for the IDE platform's feature parts (JetBrains.Application.IFeaturePartsContainer): the container of the
// parts (classes marked as feature parts) that features such as context navigation, groupings and drag and drop look
// up. Plain: it holds the parts given to it; none overrides another.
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
