/*
 * Remembers, per sequence point id, the latest modified text range, its document coordinates and a
 * document checksum. Every operation asserts that it runs on the main thread, because the
 * dictionary itself has no locking.
 */
using System.Collections.Generic;
using DORSANEX.Plugin.Model.Id;
using JetBrains.Application.Threading;
using JetBrains.Application.Threading.Tasks;
using JetBrains.DocumentModel;
using JetBrains.Util;

namespace DORSANEX.Plugin.Dal.Storage.Impl
{
  public class ModifiedRange
  {
    public readonly TextRange Range;
    public readonly DocumentCoords Coords;
    /// <summary>
    /// The checksum array is stored as the same reference the caller passed; it is not copied.
    /// </summary>
    public readonly byte[] DocumentChecksum;

    public ModifiedRange(TextRange range, DocumentCoords coords, byte[] documentChecksum)
    {
      Range = range;
      DocumentChecksum = documentChecksum;
      Coords = coords;
    }
  }

  /// <summary>
  /// Use only MainThread
  /// </summary>
  [ThreadUnsafe]
  public class ModifiedRangeStorage
  {
    private readonly IShellLocks myLocks;
    private readonly Dictionary<SequencePointId, ModifiedRange> myStorage = new Dictionary<SequencePointId, ModifiedRange>();

    public ModifiedRangeStorage(IShellLocks locks)
    {
      myLocks = locks;
    }

    public void CreateOrUpdate(SequencePointId spId, TextRange range, DocumentCoords coords, byte[] checksum)
    {
      myLocks.AssertMainThread();
      // Overwrites any earlier entry for the same sequence point.
      myStorage[spId] = new ModifiedRange(range, coords, checksum);
    }

    public bool TryGetValue(SequencePointId spId, out ModifiedRange result)
    {
      myLocks.AssertMainThread();
      return myStorage.TryGetValue(spId, out result);
    }

    public void Remove(SequencePointId spId)
    {
      myLocks.AssertMainThread();
      // Removing an id that is not stored does nothing.
      myStorage.Remove(spId);
    }
  }
}
