/*
 * Interns elements. Each distinct element, as judged by the supplied comparer, gets exactly one id
 * from the generator, and two dictionaries map elements to ids and ids back to elements.
 */
using System.Collections.Generic;

namespace DORSANEX.Plugin.Dal.Storage.Impl
{
  public class SimpleElementStorage<TElement, TId>
  {
    private readonly IEnumerator<TId> myIDGenerator;
    /// <summary>
    /// Keyed with the supplied comparer, so elements that are equal under it share an id even when
    /// they are different objects.
    /// </summary>
    private readonly Dictionary<TElement, TId> myIdsMap;
    private readonly Dictionary<TId, TElement> myElementsMap;

    public SimpleElementStorage(
      IEqualityComparer<TElement> elementComparer,
      IEnumerable<TId> idGenerator)
    {
      myIDGenerator = idGenerator.GetEnumerator();
      myIdsMap = new Dictionary<TElement, TId>(elementComparer);
      myElementsMap = new Dictionary<TId, TElement>();
    }

    public TId GetOrCreateElement(TElement element)
    {
      TId id;
      // Only an unseen element advances the generator; repeated calls with an equal element return
      // the first id.
      if (!myIdsMap.TryGetValue(element, out id))
      {
        myIDGenerator.MoveNext();
        id = myIDGenerator.Current;
        myIdsMap.Add(element, id);
        myElementsMap.Add(id, element);
      }

      return id;
    }

    public TElement GetElement(TId id)
    {
      // An id never handed out by this storage throws KeyNotFoundException.
      return myElementsMap[id];
    }
  }
}
