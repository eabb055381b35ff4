/*
 * Resolves raw instruction pointers to stack frames using method load events. OnMethodLoad builds
 * a RuntimeMethod for a module the session already knows, records it by method id and inserts its
 * inclusive address range into an IntervalMap. OnMethodOffsets later attaches the IL and native
 * offset tables to that method by id. Resolve finds the interval that contains an address and asks
 * its method for the frame at the offset from the interval start, or returns null when no interval
 * covers the address. IntervalMap splits addresses into buckets of 2^14 and keeps each bucket as a
 * list of non-overlapping intervals sorted by start, so a lookup searches one bucket.
 */
using System;
using System.Collections.Generic;
using DORSANEX.Plugin.EtwStreamingDal;
using DORSANEX.Plugin.Interfaces;
using DORSANEX.Plugin.Metadata;
using DORSANEX.Plugin.Model;
using JetBrains.Annotations;
using JetBrains.Lifetimes;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace DORSANEX.Plugin.Implementation.Inspector
{
  public class StackframeResolver : IStackframeResolver
  {
    private static readonly ILogger ourLogger = Logger.GetLogger(typeof(StackframeResolver));
    [NotNull]private readonly ISessionModules mySessionModules;

    public StackframeResolver(Lifetime lifetime, [NotNull]IEtwStreamingDataProvider etwStreamingDataProvider, [NotNull]ISessionModules sessionModules)
    {
      mySessionModules = sessionModules;
      etwStreamingDataProvider.OnMethodLoad.Advise(lifetime, OnMethodLoad);
      etwStreamingDataProvider.OnMethodOffsets.Advise(lifetime, OnMethodOffsets);
    }

    private readonly Dictionary<ulong, RuntimeMethod> myMethods = new Dictionary<ulong, RuntimeMethod>();
    private readonly IntervalMap<RuntimeMethod> myIntervalMap = new IntervalMap<RuntimeMethod>();

    public StackFrame Resolve(ulong instructionPointer)
    {
      if (!myIntervalMap.TryGetInterval(instructionPointer, out var interval))
      {
        return null;
      }

      // The distance from the method start is cast to int unchecked; address 0x1050 in an interval
      // starting at 0x1000 gives native offset 0x50.
      return interval.Value.GetStackFrame(unchecked((int)(instructionPointer - interval.Start)));
    }

    private void OnMethodOffsets(MethodOffsets methodOffsets)
    {
      // Offsets for an id that OnMethodLoad has not recorded are logged and dropped, so the load
      // event must arrive first.
      if (!myMethods.TryGetValue(methodOffsets.MethodId, out var method))
      {
        ourLogger.Warn("method with id:{0} not found", methodOffsets.MethodId);
        return;
      }

      method.SetOffsets(methodOffsets.IlOffsets, methodOffsets.NativeOffsets);
    }

    private void OnMethodLoad(MethodLoad methodLoad)
    {
      ourLogger.Trace("OnMethodLoad id:{0} moduleId:{1} at {2} {3}.{4}", methodLoad.Id, methodLoad.ModuleId, methodLoad.StartAddress, methodLoad.NamespaceAndType, methodLoad.Name);

      // A method whose module is not among the session modules is ignored after a warning.
      if (!mySessionModules.Modules.TryGetValue(methodLoad.ModuleId, out var runtimeModule))
      {
        ourLogger.Warn("module with id:{0} not found", methodLoad.ModuleId);
        return;
      }

      var runtimeMethod = new RuntimeMethod(methodLoad, runtimeModule);
      // A duplicate id is only warned about: the new method replaces the old one here, and its
      // range overwrites any overlapping intervals in the map.
      if (myMethods.TryGetValue(methodLoad.Id, out var existingMethod))
      {
        ourLogger.Warn("method with id:{0} already loaded {1}", methodLoad.Id, existingMethod);
      }
      myMethods[methodLoad.Id] = runtimeMethod;

      // The end is inclusive, so Size 0x20 at 0x1000 covers 0x1000 through 0x101F.
      myIntervalMap.Insert(start: methodLoad.StartAddress, end: methodLoad.StartAddress + methodLoad.Size - 1, value: runtimeMethod);
    }

  }

  public class IntervalMap<TValue>
  {
    private readonly Dictionary<ulong, List<Interval>> myData = new Dictionary<ulong, List<Interval>>();
    /// <summary>
    /// Each bucket holds 16384 addresses: 0x1000 and 0x3FFF both fall in bucket 0, and 0x4000 falls
    /// in bucket 1.
    /// </summary>
    private const int PositionSplitBits = 14;

    public void Insert(ulong start, ulong end, TValue value)
    {
      var startBucketNumber = GetBucketNumber(start);
      var endBucketNumber = GetBucketNumber(end);

      var interval = new Interval(start, end, value);
      // A spanning interval is stored in every bucket it touches. In the start bucket, everything
      // from the first interval ending at or after start is removed, since the new interval
      // reaches past the bucket's end. Middle buckets are replaced entirely. In the end bucket,
      // intervals starting at or before end are removed and the new interval is put first.
      if (startBucketNumber != endBucketNumber)
      {
        var item = GetBucket(startBucketNumber);
        var searchResult = item.BinarySearch(start, element => element.End);
        var startIndex = searchResult.NearestIndexNotBelowTargetOrCount;
        item.RemoveRange(startIndex, item.Count - startIndex);
        item.Add(interval);

        for (var bucketNumber = startBucketNumber + 1; bucketNumber < endBucketNumber; bucketNumber++)
        {
          var bucket = GetBucket(bucketNumber);
          bucket.Clear();
          bucket.Add(interval);
        }

        var itemEnd = GetBucket(endBucketNumber);
        searchResult = itemEnd.BinarySearch(end, element => element.Start);
        var endIndex = searchResult.NearestIndexNotAboveTargetOrMinus1;
        itemEnd.RemoveRange(0, endIndex + 1);
        itemEnd.Insert(0, interval);
      }
      else
      {
        // Removes every interval from the first ending at or after start to the last starting at
        // or before end. With [0,9],[10,19],[20,29], inserting [15,22] gives startIndex 1 and
        // endIndex 2, leaving [0,9],[15,22].
        var item = GetBucket(startBucketNumber);
        var searchResult = item.BinarySearch(start, element => element.End);
        var startIndex = searchResult.NearestIndexNotBelowTargetOrCount;
        searchResult = item.BinarySearch(end, element => element.Start);
        var endIndex = searchResult.NearestIndexNotAboveTargetOrMinus1;

        item.RemoveRange(startIndex, endIndex + 1 - startIndex);
        item.Insert(startIndex, interval);
      }
    }

    public bool TryGetInterval(ulong instructionPointer, out Interval interval)
    {
      if (myData.TryGetValue(GetBucketNumber(instructionPointer), out var data))
      {
        // Takes the nearest interval starting at or before the address; it matches only if the
        // address is not past that interval's End.
        var index = data.BinarySearch(instructionPointer, f => f.Start).NearestIndexNotAboveTargetOrMinus1;
        if (index >= 0 && instructionPointer <= data[index].End)
        {
          interval = data[index];
          return true;
        }
      }
      
      // On a miss the out value is a default Interval.
      interval = new Interval();
      return false;
    }

    private List<Interval> GetBucket(ulong bucketNumber)
    {
      if (!myData.TryGetValue(bucketNumber, out var bucket))
      {
        // Buckets are created on first use, including during lookups through Insert.
        myData.Add(bucketNumber, bucket = new List<Interval>());
      }

      return bucket;
    }

    private static ulong GetBucketNumber(ulong address)
    {
      return address >> PositionSplitBits;
    }

    public struct Interval
    {
      public readonly ulong Start;
      public readonly ulong End;
      public readonly TValue Value;

      public Interval(ulong start, ulong end, TValue value)
      {
        Start = start;
        End = end;
        Value = value;
      }
    }
  }
}
