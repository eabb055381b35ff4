/*
 * Append-only storage that maps ids to list positions through two functions supplied by the
 * caller. Creating an element appends it and converts its new index into an id; lookup converts
 * the id back into an index.
 */
using System;
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.Model.Id;
using JetBrains.Util;
using JetBrains.Util.DataStructures;

namespace DORSANEX.Plugin.Dal.Storage.Impl
{
  public class ListElementStorage<TElement, TId>
  {
    private readonly Func<TId, int> myIDToIndex;
    private readonly Func<int, TId> myIndexToId;
    private readonly ChunkList<TElement> myElementsList;

    public ListElementStorage(Func<TId, int> idToIndex, Func<int, TId> indexToId)
    {
      myIDToIndex = idToIndex;
      myIndexToId = indexToId;
      myElementsList = new ChunkList<TElement>(4);
    }

    public TId CreateElement(TElement element)
    {
      myElementsList.Add(element);
      return myIndexToId(myElementsList.Count - 1);
    }

    public TElement GetElement(TId id)
    {
      return myElementsList[myIDToIndex(id)];
    }
  }
}
