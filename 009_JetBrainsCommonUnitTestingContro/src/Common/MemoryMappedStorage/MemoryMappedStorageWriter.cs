/*
 * Appends blocks to a storage file, one at a time, under a lock. Each block has a length word, a
 * kind and a section id, followed by the payload. A section is created by writing a create block
 * that holds the parent id and the type. Sections then write header and data blocks tagged with
 * their id. The storage lifetime guards every write, and each section also checks its own
 * lifetime.
 */
using System;
using System.Collections.Generic;
using System.IO;
using JetBrains.Lifetimes;

namespace JetBrains.Common.MemoryMappedStorage
{
  internal sealed class MemoryMappedStorageWriter : IMemoryMappedStorage
  {
    private readonly object myLock = new object();
    private readonly Lifetime myLifetime;
    private readonly FileStream myStream;
    private readonly BinaryWriter myWriter;
    /// <summary>
    /// Ids of sections with parent 0, in creation order, with those from an existing scanner first.
    /// This is what GetTopLevelSection indexes into.
    /// </summary>
    private readonly List<int> myTopLevelSectionIds = new List<int>();
    private long myEnd;
    private int myLastSectionId;

    public MemoryMappedStorageWriter(Lifetime lifetime, FileStream stream, long end, int lastSectionId,
      StorageScanner existing = null)
    {
      myLifetime = lifetime;
      myStream = stream;
      myWriter = new BinaryWriter(stream);
      myEnd = end;
      myLastSectionId = lastSectionId;
      if (existing != null)
        myTopLevelSectionIds.AddRange(existing.GetTopLevelSectionIds());
    }

    public IMemoryMappedSection CreateSection(Lifetime lifetime, int type, int parentSectionId)
    {
      lock (myLock)
      {
        // Ids continue from the last id given to the constructor, so the first new section gets
        // lastSectionId plus 1.
        var id = ++myLastSectionId;
        WriteBlock(StorageFormat.CreateSectionBlock, id, w =>
        {
          w.Write(parentSectionId);
          w.Write(type);
        });
        if (parentSectionId == 0)
          myTopLevelSectionIds.Add(id);
        return new Section(this, lifetime, id);
      }
    }

    public IMemoryMappedSection GetTopLevelSection(Lifetime lifetime, int index)
    {
      // An index past the known top-level sections makes the list indexer throw.
      lock (myLock) return new Section(this, lifetime, myTopLevelSectionIds[index]);
    }

    private void WriteBlock(int kind, int sectionId, Action<BinaryWriter> write)
    {
      if (!myLifetime.IsAlive)
        throw new ObjectDisposedException("Storage");

      // The payload is serialized into memory before the lock is taken, so the caller's callback
      // never runs while the file is held.
      var payload = new MemoryStream();
      var payloadWriter = new BinaryWriter(payload);
      write(payloadWriter);
      payloadWriter.Flush();

      lock (myLock)
      {
        var start = myEnd;
        myStream.Seek(start, SeekOrigin.Begin);
        // A zero length word goes first as a placeholder, so a block that is only partly written
        // reads as uncommitted.
        myWriter.Write(0);
        myWriter.Write(kind);
        myWriter.Write(sectionId);
        myWriter.Write(payload.GetBuffer(), 0, (int) payload.Length);
        myWriter.Flush();
        // Committed only now: a reader never sees a block whose payload is not all there.
        myStream.Seek(start, SeekOrigin.Begin);
        // The stored length is the payload length plus one. Even an empty payload therefore gives
        // a nonzero word, which tells it apart from the placeholder.
        myWriter.Write((int) payload.Length + 1);
        myWriter.Flush();
        // The next block starts after this block's header and payload. For example, a 10-byte
        // payload moves the end by the header size plus 10.
        myEnd = start + StorageFormat.BlockHeaderSize + payload.Length;
      }
    }

    private sealed class Section : IMemoryMappedSection
    {
      private readonly MemoryMappedStorageWriter myStorage;
      private readonly Lifetime myLifetime;

      public Section(MemoryMappedStorageWriter storage, Lifetime lifetime, int id)
      {
        myStorage = storage;
        myLifetime = lifetime;
        Id = id;
      }

      public int Id { get; }

      public IMemoryMappedSection CreateSection(Lifetime lifetime, int type) => myStorage.CreateSection(lifetime, type, Id);

      public void WriteHeader(Action<BinaryWriter> write) => Write(StorageFormat.HeaderBlock, write);

      public void Append(Action<BinaryWriter> write) => Write(StorageFormat.DataBlock, write);

      private void Write(int kind, Action<BinaryWriter> write)
      {
        if (!myLifetime.IsAlive)
          throw new ObjectDisposedException("Section " + Id);
        myStorage.WriteBlock(kind, Id, write);
      }
    }
  }
}
