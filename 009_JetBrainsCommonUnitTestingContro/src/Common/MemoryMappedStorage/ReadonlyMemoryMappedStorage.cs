/*
 * Gives read-only access to storage that a StorageScanner has already indexed. Enumerators walk a
 * parent's children by index, starting with parent 0 for the top level. A section info exposes a
 * child's type and opens it as a section. A section reads its header and content through the
 * scanner and enumerates its own children. Every enumerator and section checks its own lifetime
 * before touching the scanner.
 */
using System;
using System.IO;
using JetBrains.Common.Util.MemoryMappedStorage;
using JetBrains.Lifetimes;

namespace JetBrains.Common.MemoryMappedStorage
{
  internal sealed class ReadonlyMemoryMappedStorage : IReadonlyMemoryMappedStorage
  {
    public ReadonlyMemoryMappedStorage(StorageScanner scanner)
    {
      Scanner = scanner;
    }

    public StorageScanner Scanner { get; }

    public IReadonlySectionsEnumerator LoadSections(Lifetime lifetime) => new SectionsEnumerator(Scanner, 0, lifetime);

    private sealed class SectionsEnumerator : IReadonlySectionsEnumerator
    {
      private readonly StorageScanner myScanner;
      private readonly int myParentId;
      private readonly Lifetime myLifetime;
      /// <summary>
      /// The index starts at -1, so the first MoveNext asks the scanner for child 0.
      /// </summary>
      private int myIndex = -1;

      public SectionsEnumerator(StorageScanner scanner, int parentId, Lifetime lifetime)
      {
        myScanner = scanner;
        myParentId = parentId;
        myLifetime = lifetime;
      }

      public bool MoveNext()
      {
        if (!myLifetime.IsAlive)
          throw new ObjectDisposedException("Sections enumerator");
        // The index advances only when a child is found. After the last child, each further call
        // asks for the same missing index and returns false again.
        var next = myScanner.TryGetChild(myParentId, myIndex + 1);
        if (next == null)
          return false;
        myIndex++;
        Current = new SectionInfo(myScanner, next);
        return true;
      }

      /// <summary>
      /// Current is null until the first successful MoveNext.
      /// </summary>
      public IReadonlySectionInfo Current { get; private set; }
    }

    private sealed class SectionInfo : IReadonlySectionInfo
    {
      private readonly StorageScanner myScanner;
      private readonly SectionState myState;

      public SectionInfo(StorageScanner scanner, SectionState state)
      {
        myScanner = scanner;
        myState = state;
      }

      public int Type => myState.Type;

      public IReadonlyMemoryMappedSection CreateSection(Lifetime lifetime) => new Section(myScanner, myState, lifetime);
    }

    private sealed class Section : IReadonlyMemoryMappedSection
    {
      private readonly StorageScanner myScanner;
      private readonly SectionState myState;
      private readonly Lifetime myLifetime;

      public Section(StorageScanner scanner, SectionState state, Lifetime lifetime)
      {
        myScanner = scanner;
        myState = state;
        myLifetime = lifetime;
      }

      public int Type => myState.Type;

      /// <summary>
      /// The child enumerator takes the lifetime passed in here, not this section's lifetime.
      /// </summary>
      public IReadonlySectionsEnumerator LoadSections(Lifetime lifetime) => new SectionsEnumerator(myScanner, myState.Id, lifetime);

      public T TryReadHeader<T>(Func<IBlittableContentReader, T> read) where T : class
      {
        CheckAlive();
        var header = myScanner.TryGetHeader(myState);
        // A missing header gives null here, while ReadHeader below throws InvalidDataException for
        // the same case.
        return header == null ? null : read(new ContentReader(header));
      }

      public T ReadHeader<T>(Func<IBlittableContentReader, T> read)
      {
        CheckAlive();
        // The header bytes come back as an array, so the reader over them throws
        // EndOfStreamException if read past its end.
        var header = myScanner.TryGetHeader(myState) ?? throw new InvalidDataException($"Section {myState.Id} has no header");
        return read(new ContentReader(header));
      }

      public long ContentLength
      {
        get
        {
          CheckAlive();
          return myScanner.GetContentLength(myState);
        }
      }

      public IStreamContentReader CreateContentReader(long position)
      {
        CheckAlive();
        // The reader starts at the given position and reads through the scanner on each call. Its
        // reads do not check this section's lifetime again after creation.
        return new ContentReader((p, buffer, count) => myScanner.ReadContent(myState, p, buffer, count), position);
      }

      private void CheckAlive()
      {
        if (!myLifetime.IsAlive)
          throw new ObjectDisposedException("Section " + myState.Id);
      }
    }
  }
}
