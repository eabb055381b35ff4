/*
 * Two session components live here. The first sorts the registered expression evaluators once, by
 * descending priority, and hands out the first one that accepts a given context. The second is a
 * name-to-reference table of objects the user named, with every access taken under a lock on the
 * table.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Mono.Debugging.Autofac;

namespace Mono.Debugging.Evaluation
{
  /// <summary>
  /// The session's expression evaluators: for a context, the applicable one with the highest priority.
  /// </summary>
  [DebuggerSessionComponent(typeof(DebuggerType))]
  public class ExpressionEvaluators<TContext, TType, TValue> : IExpressionEvaluators<TContext, TType, TValue>
    where TContext : EvaluationContext
    where TType : class
    where TValue : class
  {
    /// <summary>
    /// Sorted highest priority first, so a first-match scan yields the highest-priority applicable
    /// evaluator. OrderByDescending is a stable sort, so evaluators of equal priority keep their
    /// registration order.
    /// </summary>
    private readonly IExpressionEvaluator<TContext, TType, TValue>[] myEvaluators;

    public ExpressionEvaluators([NotNull] IEnumerable<IExpressionEvaluator<TContext, TType, TValue>> evaluators)
    {
      myEvaluators = evaluators.OrderByDescending(x => x.Priority).ToArray();
    }

    /// <summary>
    /// This never returns null: when no evaluator accepts the context, it throws
    /// EvaluatorException.
    /// </summary>
    public IExpressionEvaluator<TContext, TType, TValue> GetEvaluator(TContext context) =>
      myEvaluators.FirstOrDefault(x => x.IsApplicable(context))
      ?? throw new EvaluatorException("Expressions can't be evaluated here: no evaluator applies to this frame");
  }

  /// <summary>
  /// The objects the user named (object ids, $name), by name; the compiler sees them as variables.
  /// </summary>
  [DebuggerSessionComponent(typeof(DebuggerType))]
  public class UserObjects<TContext, TType, TValue> : IUserObjects<TContext, TType, TValue>
    where TContext : EvaluationContext
    where TType : class
    where TValue : class
  {
    /// <summary>
    /// The dictionary is its own lock object, and every member below locks it around its single
    /// access.
    /// </summary>
    private readonly Dictionary<string, UserVariableReference<TContext, TType, TValue>> myObjects =
      new Dictionary<string, UserVariableReference<TContext, TType, TValue>>();

    public IEnumerable<UserVariableReference<TContext, TType, TValue>> GetAllObjects()
    {
      // This returns an array copy rather than a live view, so callers can enumerate it while
      // other threads add or remove names.
      lock (myObjects)
        return myObjects.Values.ToArray();
    }

    public ICollection<string> GetAllNames()
    {
      lock (myObjects)
        return myObjects.Keys.ToArray();
    }

    /// <summary>
    /// An unknown name yields null rather than an exception.
    /// </summary>
    public UserVariableReference<TContext, TType, TValue> GetObject(string name)
    {
      lock (myObjects)
        return myObjects.TryGetValue(name, out var obj) ? obj : null;
    }

    /// <summary>
    /// Adding a name that is already present replaces its reference.
    /// </summary>
    public void Add(string name, UserVariableReference<TContext, TType, TValue> obj)
    {
      lock (myObjects)
        myObjects[name] = obj;
    }

    public bool Remove(string name)
    {
      lock (myObjects)
        return myObjects.Remove(name);
    }

    public bool Contains(string name)
    {
      lock (myObjects)
        return myObjects.ContainsKey(name);
    }
  }
}
