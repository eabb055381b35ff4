namespace JetBrains.Common.Util.MemoryMappedStorage.Impl
{
  /// <summary>
  /// Walks an indexable section from its first element; elements committed later are picked up.
  /// </summary>
  public class IndexableStreamingSectionEnumerator<T> : StreamingSectionEnumeratorBase<T>
  {
    private readonly IIndexableStreamingSection<T> mySection;
    private long myIndex;

    public IndexableStreamingSectionEnumerator(IIndexableStreamingSection<T> section)
    {
      mySection = section;
    }

    public override bool TryGetNext(out T element)
    {
      if (myIndex >= mySection.CurrentCount)
      {
        element = default(T);
        return false;
      }

      element = mySection[myIndex++];
      return true;
    }

    public override void Reset() => myIndex = 0;
  }
}
