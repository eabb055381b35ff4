/*
 * Keeps user variable references under names. Callers can enumerate the objects or the names, look
 * one up by name (may return null), add one, or remove one and learn whether it was removed.
 */
using JetBrains.Annotations;
using JetBrains.Util;

using System.Collections.Generic;

namespace Mono.Debugging.Evaluation
{
    public interface IUserObjects<TContext, TType, TValue> where TContext : EvaluationContext where TType : class where TValue : class
    {
        IEnumerable<UserVariableReference<TContext, TType, TValue>> GetAllObjects();
        
        ICollection<string> GetAllNames();
        
        [CanBeNull]
        UserVariableReference<TContext, TType, TValue> GetObject(string name);
        
        void Add(string name, UserVariableReference<TContext, TType, TValue> obj);
        
        bool Remove(string name);
    }
}
