/*
 * Follows a storage file that may still grow. After a header holding a magic number and a version,
 * the file holds blocks, each made of a length word, a kind, a section id and a payload. Refresh
 * walks from where it last stopped up to the first uncommitted block. On the way it builds a tree
 * of SectionState objects under root section 0 and records the file range of each data block as a
 * chunk. The getters refresh first and then answer from that tree. ReadContent copies chunk bytes
 * straight out of the current view, and one lock guards the map, the view and the tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;

namespace JetBrains.Common.MemoryMappedStorage
{
  /// <summary>
  /// Reads the blocks of a storage through a read-only mapping of its file, which is mapped again
  /// when the file has grown, and keeps what they say about each section.
  /// </summary>
  internal sealed class StorageScanner : IDisposable
  {
    /// <summary>
    /// Held by every public method, so a remap in EnsureMapped never swaps the view under a read
    /// that is running.
    /// </summary>
    private readonly object myLock = new object();
    private readonly FileStream myStream;
    private readonly long myOffset;
    /// <summary>
    /// Maps a section id to its state; id 0 is the root that top-level sections name as their
    /// parent.
    /// </summary>
    private readonly Dictionary<int, SectionState> mySections = new Dictionary<int, SectionState>();
    private MemoryMappedFile myMap;
    private MemoryMappedViewAccessor myView;
    /// <summary>
    /// How far from the start of the file the current view can be read; 0 until the first mapping.
    /// </summary>
    private long myMappedLength;
    /// <summary>
    /// Absolute file offset of the next block to examine; it only moves forward, past blocks
    /// already taken in.
    /// </summary>
    private long myScanOffset;
    private int myLastSectionId;
    private bool myIsDisposed;

    public StorageScanner(FileStream stream, long offset)
    {
      myStream = stream;
      myOffset = offset;
      // Blocks start right after the header, which sits at the given offset inside the file.
      myScanOffset = offset + StorageFormat.HeaderSize;
      // The root has id 0 and type 0 and is never written as a block, so it exists before any
      // scan.
      mySections.Add(0, new SectionState(0, 0));
    }

    /// <summary>
    /// Where scanning stopped, which is the offset the next block will take, and the highest
    /// section id created so far.
    /// </summary>
    public struct ScanResult
    {
      public long EndOffset;
      public int LastSectionId;
    }

    public bool HasValidHeader()
    {
      lock (myLock)
      {
        // False while the file is shorter than a header; otherwise the first word must be the
        // magic number and the second the version.
        return EnsureMapped(myOffset + StorageFormat.HeaderSize)
               && myView.ReadInt32(myOffset) == StorageFormat.Magic
               && myView.ReadInt32(myOffset + 4) == StorageFormat.Version;
      }
    }

    /// <summary>
    /// Takes in the blocks committed since the last call.
    /// </summary>
    public ScanResult Refresh()
    {
      lock (myLock)
      {
        // Stops when even a block header does not fit in the file yet, leaving myScanOffset at
        // that block for the next call.
        while (EnsureMapped(myScanOffset + StorageFormat.BlockHeaderSize))
        {
          var committedLength = myView.ReadInt32(myScanOffset);
          // The length word holds the payload length plus one, so zero marks a block not yet
          // committed; scanning stops there without moving on.
          if (committedLength == 0)
            break;

          // For example, a length word of 9 gives an 8-byte payload that starts BlockHeaderSize
          // bytes after the block.
          var payloadLength = committedLength - 1;
          var payloadOffset = myScanOffset + StorageFormat.BlockHeaderSize;
          // A committed block must fit in the file; a length that reaches past the end is treated
          // as corrupt data, not as a block still being written.
          if (!EnsureMapped(payloadOffset + payloadLength))
            throw new InvalidDataException($"Storage block at {myScanOffset} is committed beyond the end of the file");

          var kind = myView.ReadInt32(myScanOffset + 4);
          var sectionId = myView.ReadInt32(myScanOffset + 8);
          switch (kind)
          {
            case StorageFormat.CreateSectionBlock:
              // The payload is the parent's id followed by the new section's type; the parent must
              // already exist, so a parent's create block always comes before its children's.
              var parent = GetSection(myView.ReadInt32(payloadOffset));
              var section = new SectionState(sectionId, myView.ReadInt32(payloadOffset + 4));
              // A second create block with the same id makes Dictionary.Add throw
              // ArgumentException.
              mySections.Add(sectionId, section);
              // Children keep the order of their create blocks, and that order is what TryGetChild
              // indexes.
              parent.Children.Add(section);
              myLastSectionId = Math.Max(myLastSectionId, sectionId);
              break;
            case StorageFormat.HeaderBlock:
              // The payload is copied out; a later header block for the same section replaces it.
              GetSection(sectionId).Header = ReadBytes(payloadOffset, payloadLength);
              break;
            case StorageFormat.DataBlock:
              // Only the file range is recorded here; ReadContent reads the bytes later.
              GetSection(sectionId).AddChunk(payloadOffset, payloadLength);
              break;
            default:
              throw new InvalidDataException($"Unknown storage block kind {kind} at {myScanOffset}");
          }

          // Advances only after the block is fully taken in, so a throw above leaves this block to
          // be read again on the next call.
          myScanOffset = payloadOffset + payloadLength;
        }

        return new ScanResult {EndOffset = myScanOffset, LastSectionId = myLastSectionId};
      }
    }

    public int[] GetTopLevelSectionIds()
    {
      // Answers from the last scan; unlike the other getters it does not refresh.
      lock (myLock) return mySections[0].Children.Select(s => s.Id).ToArray();
    }

    /// <summary>
    /// The child of the section at the index, or null when it is not committed yet.
    /// </summary>
    public SectionState TryGetChild(int sectionId, int index)
    {
      // Refreshes first so children committed since the last call can be found; an unknown section
      // id throws KeyNotFoundException and a negative index throws ArgumentOutOfRangeException.
      Refresh();
      lock (myLock)
      {
        var children = mySections[sectionId].Children;
        return index < children.Count ? children[index] : null;
      }
    }

    public byte[] TryGetHeader(SectionState section)
    {
      Refresh();
      lock (myLock) return section.Header;
    }

    public long GetContentLength(SectionState section)
    {
      Refresh();
      lock (myLock) return section.ContentLength;
    }

    /// <summary>
    /// Copies content of the section from the logical position, across its blocks.
    /// </summary>
    public void ReadContent(SectionState section, long position, byte[] buffer, int count)
    {
      lock (myLock)
      {
        // Checked against the content known at the last refresh, since this method does not
        // refresh itself.
        if (position < 0 || position + count > section.ContentLength)
          throw new EndOfStreamException($"Section {section.Id} has {section.ContentLength} bytes of content, {position + count} are read");

        var copied = 0;
        // With chunks of 10 and 5 bytes, position 8 and count 4 start in chunk 0 and copy 2 bytes
        // from its offset 8, then copy 2 bytes from offset 0 of chunk 1.
        var chunk = section.FindChunk(position);
        while (copied < count)
        {
          // Non-zero only for the first chunk touched, because every later chunk is entered at its
          // start.
          var inChunk = position + copied - section.ChunkStarts[chunk];
          var length = (int) Math.Min(count - copied, section.ChunkLengths[chunk] - inChunk);
          myView.ReadArray(section.ChunkOffsets[chunk] + inChunk, buffer, copied, length);
          copied += length;
          chunk++;
        }
      }
    }

    private SectionState GetSection(int sectionId)
    {
      if (!mySections.TryGetValue(sectionId, out var section))
        throw new InvalidDataException($"Storage block refers to unknown section {sectionId}");
      return section;
    }

    private byte[] ReadBytes(long offset, int count)
    {
      var result = new byte[count];
      myView.ReadArray(offset, result, 0, count);
      return result;
    }

    /// <summary>
    /// False when the file is not that long yet.
    /// </summary>
    private bool EnsureMapped(long end)
    {
      if (myIsDisposed)
        throw new ObjectDisposedException("Storage");
      // Already mapped far enough, so there is no remap and no query of the file length.
      if (end <= myMappedLength)
        return true;

      var fileLength = myStream.Length;
      // The file is not that long yet; callers take this as nothing more to read.
      if (fileLength < end)
        return false;

      // The old view and map are released before the whole file is mapped again from offset 0; the
      // new map is created with leaveOpen, so disposing it never closes myStream.
      myView?.Dispose();
      myMap?.Dispose();
      // Capacity 0 maps the file as long as it is now, which may be longer than measured above.
      myMap = MemoryMappedFile.CreateFromFile(myStream, null, 0, MemoryMappedFileAccess.Read, HandleInheritability.None, true);
      myView = myMap.CreateViewAccessor(0, 0, MemoryMappedFileAccess.Read);
      // Capped at the file's current length, so the readable range never counts bytes of the view
      // beyond the file.
      myMappedLength = Math.Min(myView.Capacity, myStream.Length);
      // Can still be false if the file is now shorter than it was when measured above.
      return end <= myMappedLength;
    }

    public void Dispose()
    {
      lock (myLock)
      {
        // Set first, so any later refresh, header check or remap throws ObjectDisposedException
        // instead of using the released view.
        myIsDisposed = true;
        myView?.Dispose();
        myMap?.Dispose();
      }
    }
  }

  /// <summary>
  /// What the scan knows of one section: its children in creation order, and its content as chunks
  /// held in three parallel lists, where entry i gives the file offset, the start within the
  /// content and the byte length of chunk i.
  /// </summary>
  internal sealed class SectionState
  {
    public readonly List<SectionState> Children = new List<SectionState>();
    public readonly List<long> ChunkOffsets = new List<long>();
    public readonly List<long> ChunkStarts = new List<long>();
    public readonly List<int> ChunkLengths = new List<int>();

    public SectionState(int id, int type)
    {
      Id = id;
      Type = type;
    }

    public int Id { get; }
    public int Type { get; }
    /// <summary>
    /// Null until a header block for the section is scanned.
    /// </summary>
    public byte[] Header { get; set; }
    public long ContentLength { get; private set; }

    public void AddChunk(long fileOffset, int length)
    {
      ChunkOffsets.Add(fileOffset);
      // Starts only grow with each chunk, which keeps ChunkStarts sorted for the binary search in
      // FindChunk.
      ChunkStarts.Add(ContentLength);
      ChunkLengths.Add(length);
      ContentLength += length;
    }

    /// <summary>
    /// The last chunk starting at or before the position.
    /// </summary>
    public int FindChunk(long position)
    {
      var index = ChunkStarts.BinarySearch(position);
      // A miss returns the complement of the insertion point, the first start above the position,
      // and one before it is the chunk holding the position; with starts 0, 10 and 15, position 12
      // gives ~2 and so chunk 1, and an empty list gives -1.
      return index >= 0 ? index : ~index - 1;
    }
  }
}
