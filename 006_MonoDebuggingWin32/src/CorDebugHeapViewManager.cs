/*
 * Builds a per-class summary of the managed heap of a debugged process, and later turns stored
 * heap entries into displayable values. FetchClassInfosCount starts a background pass that reads
 * the heap in batches. The pass groups each object under its rendered C# type name in
 * currentTypesMap, then reports the count and total size per class through a callback.
 * GetClassInstances reads the same map under the same lock, so it waits while a pass is running.
 * InitWithProcess must succeed in obtaining ICorDebugProcess5 first; until then every entry point
 * reports no data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using JetBrains.Annotations;
using JetBrains.Application.Threading;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.Diagnostics;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Utils;
using JetBrains.UI.Interop;
using JetBrains.Util;
using JetBrains.Util.Collections;
using JetBrains.Util.Logging;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client;
using Mono.Debugging.Win32.MemoryView;
using RenderEx = JetBrains.Metadata.Utils.CodeTextWriter.RenderEx;

namespace Mono.Debugging.Win32
{
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  public class CorDebugHeapViewManager
  {
    private readonly CorDebuggerSession session;
    /// <summary>
    /// Held for a whole fetch pass, including its restarts, and while instances are read. It also
    /// covers typeNameCache, which is only touched from inside a pass.
    /// </summary>
    private readonly object currentTypesMapGuard = new object();
    
    protected ILogger Logger { get; }

    /// <summary>
    /// Null when the process does not expose ICorDebugProcess5; the public methods check this and
    /// return no data.
    /// </summary>
    private ICorDebugProcess5 process;
    /// <summary>
    /// Number of heap objects requested per Next call, and also the length of the array allocated
    /// for each batch.
    /// </summary>
    private readonly uint batchSize;

    //class name -> dictionary of instances (обыньекты и их адреса в памяти) 
    private HashMap<string, List<COR_HEAPOBJECT>> currentTypesMap;
    /// <summary>
    /// Rendered type names keyed by type ID. The cache is never cleared, so each type ID is
    /// resolved at most once for the life of this manager.
    /// </summary>
    private readonly HashMap<COR_TYPEID, string> typeNameCache = new HashMap<COR_TYPEID, string>();

    /// <summary>
    /// With the default, each batch asks the runtime for up to 50000 heap objects.
    /// </summary>
    public CorDebugHeapViewManager(CorDebuggerSession session, ILogger logger,uint defautBatchSize = 50000)
    {
      Logger = logger;
      this.session = session;
      batchSize = defautBatchSize;
      currentTypesMap = new HashMap<string, List<COR_HEAPOBJECT>>();
    } 

    /// <summary>
    /// A failed query is swallowed and leaves process null, which keeps the manager disabled and
    /// makes CanFetchHeapInfo return false.
    /// </summary>
    public void InitWithProcess([NotNull] ICorDebugProcess createdProcess)
    {
      try
      {
        process = createdProcess.QIStrong<ICorDebugProcess5>();
      }
      catch (Exception)
      {
        process = null;
      }
    }

    //синхронно получает имя класса по typeID, оно будет использоваться под локом
    private string GetTypeNameById(COR_TYPEID typeId)
    {
      // On a cache miss the type is looked up through the runtime, mapped to its metadata type
      // through the session, rendered as C# text, and stored.
      if (!typeNameCache.TryGetValue(typeId, out var className))
      {
        process.GetTypeForTypeID(typeId, out var typeThatWasFetched)
          .AssertSucceeded("GetTypeForTypeID failed");

        var metadataType = typeThatWasFetched.GetMetadataType(session);
        
        className = RenderEx.RenderToCSharp(metadataType);
        typeNameCache[typeId] = className;
      }

      return className;
    }

    /// <summary>
    /// возвращает массив пар название
    /// </summary>
    public void FetchClassInfosCount(Action<List<ManagedHeapClassInfo>> onFetched, Action<Exception> onError,
      CancellationToken token)
    {
      // Without ICorDebugProcess5 the callback receives null at once, on the caller's thread.
      if (process == null)
      {
        onFetched(null);
        return;
      }

      // The pass runs on the thread pool, so this method returns at once and the callbacks fire on
      // a pool thread. The lock stays held across retries. Each false result means the debuggee
      // ran during the pass, and the loop starts over with the newer timestamp read from the
      // session.
      Task.Run(() =>
      {
        lock (currentTypesMapGuard)
        {
          while (!TryFetchHeapWithCurrentTimestamp(onFetched, onError, token, session.DebuggeeTimestamp))
            Logger.Verbose("Debugger timestamp was increased, starting fetching process memory again");
        }
      }, token);
    }

    /// <summary>
    /// Returns false only when the session timestamp has moved past currentTimestamp, which asks
    /// the caller to restart. Every other outcome returns true after calling onFetched (with null
    /// when there is nothing to report) or onError: cancellation, invalid GC structures, no
    /// enumerator, a completed walk, or an exception.
    /// </summary>
    private bool TryFetchHeapWithCurrentTimestamp(Action<List<ManagedHeapClassInfo>> onFetched,
      Action<Exception> onError,
      CancellationToken token,
      int currentTimestamp)
    {
      try
      {
        if (token.IsCancellationRequested)
        {
          onFetched(null); //just to end this call
          return true;
        }

        process.GetGCHeapInformation(out var raw).AssertSucceeded("GetGCHeapInformation fail");

        // GC structures can be invalid, for example during a collection; the pass then ends
        // reporting no data.
        if (!raw.areGCStructuresValid.ToBool())
        {
          onFetched(null); //just to end this call
          return true;
        }

        process.EnumerateHeap(out var fetcher);

        if (fetcher == null)
        {
          onFetched(null); //just to end this call
          return true;
        }

        //preparing local cache
        currentTypesMap = new HashMap<string, List<COR_HEAPOBJECT>>();

        //пока можем - получаем адреса и типы
        while (true)
        {
          // A new batch array is allocated each round, and only the first fetchedCount entries are
          // read from it.
          var objects = new COR_HEAPOBJECT[batchSize];

          if (token.IsCancellationRequested)
          {
            //just ending this method, cancellation will produce error for output callback
            onFetched(null);
            return true;
          }

          //если за то время, пока мы фетчим heap, дебаггер запустился и стартанул, то нужно кэшированную инфу сбрасывают и начинать снова
          if (currentTimestamp < session.DebuggeeTimestamp)
          {
            return false; //debugger started and process ended, we need to recache everything
          }

          // A short batch does not end the loop; only a Next call that returns zero objects does.
          fetcher.Next(batchSize, objects, out var fetchedCount)
            .AssertSucceeded("Failed to fetch process heap values");

          //fetched all data from managed core
          if (fetchedCount == 0) break;

          for (var i = 0; i < fetchedCount; i++)
          {
            var corHeapObject = objects[i];

            //получаем его имя
            var className = GetTypeNameById(corHeapObject.type);
            // Objects are grouped by rendered name, so distinct type IDs that render to the same
            // text share one entry.
            if (!currentTypesMap.ContainsKey(className))
            {
              currentTypesMap.Add(className, new List<COR_HEAPOBJECT>{corHeapObject});
            }
            else
            {
              currentTypesMap[className].Add(corHeapObject);
            }
          }
        }

        var currentData = new List<ManagedHeapClassInfo>();
        //sending fetched data
        foreach (var className in currentTypesMap.Keys)
        {
          var count = currentTypesMap[className].Count;
          // The size is summed as long for each class. For example, three objects of 24, 24 and 40
          // bytes give a count of 3 and a size of 88.
          var size = currentTypesMap[className].Sum(heapobject => (long) heapobject.size);

          currentData.Add(new ManagedHeapClassInfo(className, count, size));
        }

        onFetched(currentData);
      }
      catch (Exception e)
      {
        onError(e);
      }

      return true;
    }

    /// <summary>
    /// Returns values for a window of the class's stored entries, with from as the start index and
    /// count as the maximum number. For example, from 10 and count 5 with 12 entries reads indices
    /// 10 and 11. Returns null when the process is unavailable or the class is absent from the map
    /// built by the last pass.
    /// </summary>
    public List<ObjectValue> GetClassInstances(string className, long from, long count)
    {
      if (process == null)
      {
        return null;
      }

      lock (currentTypesMapGuard)
      {
        if (!currentTypesMap.ContainsKey(className))
          return null;

        var result = new List<ObjectValue>();

        var cache = currentTypesMap[className];

        // Values are built in an evaluation context for the session's active thread; if that
        // thread cannot be found, an exception is thrown.
        var thread = session.ThreadsManager.GetThreadById(session.ActiveThread.Id) ??
                     throw new InvalidOperationException($"No thread with id {session.ActiveThread.Id}");
        var context = session.CreateContext(thread.Thread);
        for (var i = (int) from;
          i < Math.Min(from + count, cache.Count);
          i++)
        {
          var heapObject = cache[i];

          try
          {
            // Entries whose address no longer yields a type ID or a layout are skipped, and
            // per-object exceptions are logged. The result can therefore hold fewer values than
            // requested.
            var isGoodAddress =
              process.GetTypeID(heapObject.address, out var typeID)
                .IsSuccessful();
            if (!isGoodAddress)
              continue;

            var isGoodLayout =
              process.GetTypeLayout(typeID, out var layout)
                .IsSuccessful();

            if (!isGoodLayout) continue;

            var objVal = MemoryViewReferenceUtils.GetMemoryViewReferenceWithMemoryAddress(heapObject.address,
              layout.type, typeID,
              layout, null, null,
              context,
              session.Adapter,
              process, heapObject.size);

            // Each value is read through a path rooted at its own reference, using the session's
            // current evaluation options.
            var value = objVal.GetValue(ObjectPath.CreatePath(objVal), session.EvaluationOptions);

            result.Add(value);
          }
          catch (Exception e)
          {
            Logger.Error(e, $"Failed to get object of type {className}, address = {heapObject.address}");
          }
        }

        return result;
      }
    }

    /// <summary>
    /// True only after InitWithProcess obtained ICorDebugProcess5.
    /// </summary>
    public bool CanFetchHeapInfo()
    {
      return process != null;
    }
  }
}
