/*
 * Stores stack frames and stack traces deduplicated through SimpleElementStorage, and suspicions
 * in list storage where every create adds a new entry. Two frames count as equal when their
 * SequencePointId and MethodId both match. Two traces count as equal when their frame sequences
 * match element by element.
 */
using System.Collections.Generic;
using System.Linq;
using DORSANEX.Plugin.Metadata;
using DORSANEX.Plugin.Model.Id;
using JetBrains.Util;

namespace DORSANEX.Plugin.Dal.Storage.Impl
{
  public class SuspicionStorage : ISuspicionStorage
  {
    private readonly SimpleElementStorage<StackFrame, StackFrameId> myStackFrameStorage = new SimpleElementStorage<StackFrame, StackFrameId>
      (new StackFrameComparer(), IdGenerator.GetStackFrameIdGenerator());
    private readonly SimpleElementStorage<StackTrace, StackTraceId> myStackTraceStorage = new SimpleElementStorage<StackTrace, StackTraceId>
      (new StackTraceComparer(), IdGenerator.GetStackTraceIdGenerator());
    /// <summary>
    /// A suspicion id converts to and from its list index, so ids follow creation order.
    /// </summary>
    private readonly ListElementStorage<Suspicion, SuspicionId> mySuspicionStorage = new ListElementStorage<Suspicion, SuspicionId>
    (
      id => (int) id,
      index => new SuspicionId(index)
    );

    public StackFrameId GetOrCreateStackFrame(StackFrame module)
    {
      return myStackFrameStorage.GetOrCreateElement(module);
    }

    public StackFrame GetStackFrame(StackFrameId moduleId)
    {
      return myStackFrameStorage.GetElement(moduleId);
    }

    public StackTraceId GetOrCreateStackTrace(StackTrace module)
    {
      return myStackTraceStorage.GetOrCreateElement(module);
    }

    public StackTrace GetStackTrace(StackTraceId moduleId)
    {
      return myStackTraceStorage.GetElement(moduleId);
    }

    public SuspicionId CreateSuspicion(Suspicion module)
    {
      return mySuspicionStorage.CreateElement(module);
    }

    public Suspicion GetSuspicion(SuspicionId moduleId)
    {
      return mySuspicionStorage.GetElement(moduleId);
    }

    private struct StackFrameComparer : IEqualityComparer<StackFrame>
    {
      public bool Equals(StackFrame x, StackFrame y)
      {
        // With null-propagation, two nulls compare equal, and a null against a non-null frame is
        // unequal unless that frame's two ids equal their default values.
        return x?.SequencePointId == y?.SequencePointId && x?.MethodId == y?.MethodId;
      }

      public int GetHashCode(StackFrame obj)
      {
        // Uses the same two fields as Equals, so equal frames hash alike; a null frame throws
        // here.
        return HashEx.AddHash(obj.SequencePointId.GetHashCode(), obj.MethodId.GetHashCode());
      }
    }

    private struct StackTraceComparer : IEqualityComparer<StackTrace>
    {
      public bool Equals(StackTrace x, StackTrace y)
      {
        if (ReferenceEquals(x, null) && ReferenceEquals(y, null))
          return true;
        if (ReferenceEquals(y, null))
          return false;
        if (ReferenceEquals(x, null))
          return false;

        // SequenceEqual compares frames with StackFrame's default equality, not with
        // StackFrameComparer.
        return x.StackFrames.SequenceEqual(y.StackFrames);
      }

      public int GetHashCode(StackTrace obj)
      {
        // Combines each frame's own GetHashCode, which lines up with the default frame equality
        // used by SequenceEqual above.
        return HashEx.GetArrayHash(obj.StackFrames, f => f.GetHashCode());
      }
    }
  }
}
