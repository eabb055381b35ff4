// Stand-in for the maker's utility library (JetBrains.Util.DataStructures.ChunkList): an append-only list kept in
// chunks of a fixed size, so it grows without copying what it holds.
using System.Collections.Generic;

namespace JetBrains.Util.DataStructures
{
  public class ChunkList<T>
  {
    private readonly int myChunkSize;
    private readonly List<T[]> myChunks = new List<T[]>();

    public ChunkList(int chunkSize)
    {
      myChunkSize = chunkSize;
    }

    public int Count { get; private set; }

    public void Add(T item)
    {
      if (Count == myChunks.Count * myChunkSize)
        myChunks.Add(new T[myChunkSize]);
      myChunks[Count / myChunkSize][Count % myChunkSize] = item;
      Count++;
    }

    public T this[int index]
    {
      get
      {
        if (index < 0 || index >= Count)
          throw new System.ArgumentOutOfRangeException(nameof(index));
        return myChunks[index / myChunkSize][index % myChunkSize];
      }
    }
  }
}
