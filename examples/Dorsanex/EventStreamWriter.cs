using System;
using System.Collections.Generic;
using System.IO;
using DORSANEX.Plugin.EtwStreamingDal;
using DORSANEX.Plugin.Implementation.Etw.Sections;
using JetBrains.Common.MemoryMappedStorage;
using JetBrains.Lifetimes;
using Microsoft.Win32.SafeHandles;

namespace Dorsanex.Example
{
  /// <summary>
  /// The collector's part: writes a session's events into its streaming file, in the layout the
  /// stream's sections read. Every element is written before the event that refers to it.
  /// </summary>
  public class EventStreamWriter
  {
    private readonly IMemoryMappedSection myGlobal;
    private readonly Lifetime myLifetime;
    private readonly Dictionary<SectionType, IMemoryMappedSection> mySections = new Dictionary<SectionType, IMemoryMappedSection>();
    private long myOffsetsEnd;
    private long myStacksEnd;
    private ulong myTimestamp;

    /// <summary>
    /// Opens the storage the session created in the file; its global section is the first one.
    /// </summary>
    public EventStreamWriter(Lifetime lifetime, SafeFileHandle handle)
    {
      myLifetime = lifetime;
      myGlobal = MemoryMappedStorageFactory.Open(lifetime, handle, 0).GetTopLevelSection(lifetime, 0);
    }

    /// <summary>
    /// The session header, which the reader waits for before anything else.
    /// </summary>
    public void Header(int processId, bool withRundown = false) => myGlobal.WriteHeader(w =>
    {
      w.Write((uint) processId);
      w.Write((byte) (withRundown ? 1 : 0));
    });

    /// <summary>
    /// A section of another type than those written here.
    /// </summary>
    public void Section(int type) => myGlobal.CreateSection(myLifetime, type);

    private IMemoryMappedSection Section(SectionType type, byte? pointerSize = null)
    {
      if (!mySections.TryGetValue(type, out var section))
      {
        mySections.Add(type, section = myGlobal.CreateSection(myLifetime, (int) type));
        if (pointerSize != null)
          section.WriteHeader(w => w.Write(pointerSize.Value));
      }

      return section;
    }

    public void Event(EventType type) => Section(SectionType.EventIndex).Append(w =>
    {
      w.Write(++myTimestamp);
      w.Write((byte) type);
    });

    public void ModuleLoad(ulong id, string ilPath, Guid pdbSignature, string pdbPath)
    {
      Section(SectionType.ModuleLoad).Append(w =>
      {
        w.Write(id);
        w.WriteUtf16String(ilPath);
        w.WriteGuid(pdbSignature);
        w.WriteUtf16String(pdbPath);
        w.WriteUtf16String("");
        w.WriteGuid(Guid.Empty);
        w.WriteUtf16String("");
      });
      Event(EventType.ModuleLoad);
    }

    public void MethodLoad(ulong id, ulong moduleId, int token, uint size, ulong startAddress, string namespaceAndType, string name,
      string signature)
    {
      Section(SectionType.MethodLoad).Append(w =>
      {
        w.Write(id);
        w.Write(moduleId);
        w.Write((uint) token);
        w.Write(size);
        w.Write(startAddress);
        w.WriteUtf16String(namespaceAndType);
        w.WriteUtf16String(name);
        w.WriteUtf16String(signature);
      });
      Event(EventType.MethodLoad);
    }

    /// <summary>
    /// The JIT's map of a method: IL offsets and the native offsets of their code, pairwise.
    /// </summary>
    public void MethodOffsets(ulong methodId, int[] ilOffsets, int[] nativeOffsets)
    {
      // The reader pairs a data section with the index section created before it.
      Section(SectionType.MethodOffsetsIndex);
      Section(SectionType.MethodOffsetsData).Append(w =>
      {
        foreach (var offset in ilOffsets) w.Write(offset);
        foreach (var offset in nativeOffsets) w.Write(offset);
      });
      myOffsetsEnd += ilOffsets.Length + nativeOffsets.Length;
      Section(SectionType.MethodOffsetsIndex).Append(w =>
      {
        w.Write(methodId);
        w.Write((ulong) myOffsetsEnd);
      });
      Event(EventType.MethodOffsetsIndex);
    }

    /// <summary>
    /// A sampled allocation with the return addresses of its call stack, innermost first.
    /// </summary>
    public void AllocationTick(long amount, bool largeObjectHeap, string typeName, params ulong[] stack)
    {
      Section(SectionType.GcAllocations, 8).Append(w =>
      {
        w.Write((uint) Math.Min(amount, uint.MaxValue));
        w.Write(largeObjectHeap ? DORSANEX.Plugin.EtwStreamingDal.AllocationTick.LohAllocationKind : DORSANEX.Plugin.EtwStreamingDal.AllocationTick.SohAllocationKind);
        w.Write((ulong) amount);
        w.Write((ulong) typeName.GetHashCode());
        w.WriteUtf16String(typeName);
        w.Write(0u);
        w.Write(0UL);
      });
      Section(SectionType.StackIndex);
      Section(SectionType.StackData, 8).Append(w =>
      {
        foreach (var address in stack) w.Write(address);
      });
      myStacksEnd += stack.Length;
      Section(SectionType.StackIndex).Append(w => w.Write(myStacksEnd));
      Event(EventType.GcAllocations);
    }

    public void StreamingFinished() => Event(EventType.StreamingFinished);
  }
}
