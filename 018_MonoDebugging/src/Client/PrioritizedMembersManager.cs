/*
 * Keeps, for each type name, a list of member names to show first, and raises
 * TypePrioritizedMembersChanged with the type name after every add or removal. It takes no locks.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Util;
using JetBrains.Util.Collections;
using Mono.Debugging.Autofac;

namespace Mono.Debugging.Client
{
  [DebuggerSessionComponent(null)]
  public class PrioritizedMembersManager
  {
    public event EventHandler<string> TypePrioritizedMembersChanged;
    
    /// <summary>
    /// Lists keep insertion order and allow duplicates, so adding the same member twice stores it
    /// twice.
    /// </summary>
    private readonly HashMap<string, List<string>> myTypesToPrioritizedMembersMap = new HashMap<string, List<string>>();

    public void AddPrioritizedMember([NotNull] string type, [NotNull] string childName)
    {
      if (!myTypesToPrioritizedMembersMap.ContainsKey(type))
      {
        myTypesToPrioritizedMembersMap.Add(type, new List<string>() {childName});
      }
      else
      {
        myTypesToPrioritizedMembersMap[type].Add(childName);
      }

      FireTypeMembersChanged(type);
    }

    public void RemovePrioritizedMember([NotNull] string type, [NotNull] string childName)
    {
      // Removes only the first occurrence. An unknown type or member changes nothing but still
      // raises the event.
      myTypesToPrioritizedMembersMap.TryGetValue(type)?.Remove(childName);
      FireTypeMembersChanged(type);
    }

    public void RemovePrioritizedMembersForType([NotNull] string type)
    {
      myTypesToPrioritizedMembersMap.Remove(type);
      // The event fires even when the type had no entry.
      FireTypeMembersChanged(type);
    }

    [NotNull]
    public IList<string> GetPrioritizedMembers([NotNull] string type)
    {
      // Returns the stored list itself, so callers see later changes; unknown types get a shared
      // empty list.
      return myTypesToPrioritizedMembersMap?.TryGetValue(type) ?? EmptyList<string>.InstanceList;
    }
    
    private void FireTypeMembersChanged(string typeName)
    {
      TypePrioritizedMembersChanged?.Invoke(this, typeName);
    }
  }
}
