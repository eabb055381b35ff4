/*
 * Declares a name-keyed store of user variable references that can be listed, looked up, added,
 * removed and tested for membership.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Mono.Debugging.Evaluation
{
  public interface IUserObjects<TContext, TType, TValue>
    where TValue : class
    where TType : class
    where TContext : EvaluationContext
  {
    IEnumerable<UserVariableReference<TContext, TType, TValue>> GetAllObjects();
    ICollection<string> GetAllNames();
    /// <summary>
    /// May return null for a name that is not present, so check the result or call Contains first.
    /// </summary>
    [CanBeNull]
    UserVariableReference<TContext, TType, TValue> GetObject(string name);
    void Add(string name, UserVariableReference<TContext, TType, TValue> obj);
    bool Remove(string name);
    bool Contains(string name);
  }
}
