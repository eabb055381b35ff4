/*
 * Keeps remapping state for active statements after edit-and-continue changes, with one
 * ActiveMethodRemappingManager per module, method token and thread. Update creates that per-method
 * entry on first use from a statement delta and the method's symbol. Queries build the same triple
 * and forward the version and offset to it. One lock guards the map for every public method, and
 * entries are dropped per thread or per version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Debugger.Common.EnC;
using Debugger.Common.ManagedSymbols;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace Mono.Debugging.Win32.Enc
{
  public class ActiveStatementsRemappingManager
  {
    private readonly Dictionary<ActiveMethodKey, ActiveMethodRemappingManager> myMap;
    private readonly ILogger myLogger = Logger.GetLogger<ActiveStatementsRemappingManager>();
    private readonly object myGuard = new object();

    public ActiveStatementsRemappingManager()
    {
      // The key's own comparer makes lookups compare module id, token and thread field by field.
      myMap = new Dictionary<ActiveMethodKey, ActiveMethodRemappingManager>(ActiveMethodKey.EqualityComparer.Instance);
    }

    public bool ContainsKey(Guid mvid, uint methodToken, uint threadId)
    {
      lock (myGuard)
      {
        // The uint token and thread id are cast to int because the key stores ints.
        var key = new ActiveMethodKey(mvid, (int) methodToken, (int) threadId);
        return myMap.ContainsKey(key);
      }
    }

    public bool TryGetNewRemappingData(Guid mvid, uint methodToken, uint threadId, int offset, int version,
      out RemappingData remappingData)
    {
      lock (myGuard)
      {
        try
        {
          var key = new ActiveMethodKey(mvid, (int) methodToken, (int) threadId);
          if (myMap.TryGetValue(key, out var value))
          {
            // The inner manager takes the version first and the offset second, the reverse of this
            // method's parameters.
            return value.TryGetNewRemappingData(version, offset, out remappingData);
          }
        }
        catch (Exception e)
        {
          // An exception from the inner manager is logged and ends as false with default data; it
          // is not passed on to the caller.
          myLogger.Error(e, "Failed to get new remapping data for " +
                            $"{nameof(mvid)}: {mvid}, " +
                            $"{nameof(methodToken)}: {methodToken}, " +
                            $"{nameof(threadId)}: {threadId}, " +
                            $"{nameof(offset)}, {offset}, " +
                            $"{nameof(version)}: {version}");
        }

        remappingData = default;
        return false;
      }
    }

    public void TrySetIsNonLeaf(Guid mvid, uint methodToken, uint threadId, int offset, int version)
    {
      lock (myGuard)
      {
        var key = new ActiveMethodKey(mvid, (int) methodToken, (int) threadId);
        if (myMap.TryGetValue(key, out var value))
        {
          // Unlike the two query methods, this call has no try/catch, so an exception from the
          // inner manager reaches the caller.
          value.TrySetIsNonLeaf(version, offset);
        }
      }
    }

    public bool TryGetNewPositionSpan(Guid mvid, uint methodToken, uint threadId, int offset, int version,
      out PositionSpan span)
    {
      lock (myGuard)
      {
        try
        {
          var key = new ActiveMethodKey(mvid, (int) methodToken, (int) threadId);
          if (myMap.TryGetValue(key, out var value))
          {
            return value.TryGetNewPositionSpan(version, offset, out span);
          }
        }
        catch (Exception e)
        {
          myLogger.Error(e, "Failed to get new position span for " +
                            $"{nameof(mvid)}: {mvid}," +
                            $"{nameof(methodToken)}: {methodToken}, " +
                            $"{nameof(threadId)}: {threadId}, " +
                            $"{nameof(offset)}, {offset}, " +
                            $"{nameof(version)}: {version}");
        }

        span = default;
        return false;
      }
    }


    public bool Update(ActiveStatementDelta delta, IManagedSymbolReader reader)
    {
      lock (myGuard)
      {
        var oldInstructionId = delta.OldInstructionId;
        var activeMethod = oldInstructionId.Method;
        var token = activeMethod.Token;
        // If the reader has no symbol for the token, nothing is recorded and false is returned, so
        // no empty entry is created.
        var methodSymbol = reader.GetMethod((uint) token);
        if (methodSymbol is null)
          return false;

        var key = new ActiveMethodKey(activeMethod.ModuleId, token, delta.ThreadId);
        var remappingManager =
          myMap.GetOrCreateValue(key, threadingKey => new ActiveMethodRemappingManager());
        return remappingManager.Update(delta, methodSymbol);
      }
    }

    public void RemoveAtThread(uint threadId)
    {
      lock (myGuard)
      {
        // ToArray copies the matching keys first, because removing entries while enumerating Keys
        // would break the enumeration.
        foreach (var key in myMap.Keys.Where(x => x.ThreadId == threadId).ToArray())
          myMap.Remove(key);
      }
    }

    public void RemoveAtVersion(Guid mvid, uint methodToken, uint threadId, int version, bool removeSmaller)
    {
      lock (myGuard)
      {
        var key = new ActiveMethodKey(mvid, (int) methodToken, (int) threadId);
        if (myMap.TryGetValue(key, out var value))
        {
          // The per-method manager decides what to drop for this version and the removeSmaller
          // flag.
          value.RemoveAtVersion(version, removeSmaller);
        }
      }
    }
  }
}
