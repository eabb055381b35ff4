/*
 * Flattens a tree of local scopes into one list, depth-first: each scope's own variables come
 * before those of its children, and the children are visited in enumeration order.
 */
using System.Collections.Generic;
using JetBrains.Util;

namespace Debugger.Common.ManagedSymbols
{
  public static class ManagedLocalScopeEx
  {
    /// <summary>
    ///   Gets all collected <see cref="IManagedLocalVariable"/> recursively
    /// </summary>
    public static IList<IManagedLocalVariable> GetLocalVariablesRecursive(this IManagedLocalScope scope)
    {
      var result = new List<IManagedLocalVariable>();
      CollectVariablesRecursive(scope, result);
      return result;
    }

    private static void CollectVariablesRecursive(this IManagedLocalScope scope, IList<IManagedLocalVariable> result)
    {
      result.AddRange(scope.LocalVariables);
      foreach (var child in scope.Children)
        CollectVariablesRecursive(child, result);
    }
  }
}
