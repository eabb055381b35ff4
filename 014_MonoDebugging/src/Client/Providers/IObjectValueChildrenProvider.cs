/*
 * Produces one page of child values for a debuggee object. The page starts at firstItemIndex and
 * holds up to count items; the object's type and owning value holder are passed alongside.
 */
using Mono.Debugging.Evaluation;

namespace Mono.Debugging.Client.Providers
{
    public interface IObjectValueChildrenProvider<TContext, TType, TValue>
        where TContext : EvaluationContext
        where TType : class
        where TValue : class
    {
        ObjectValue[] GetChildren(TContext ctx, IDebuggerValueOwner<TValue> objectSource, TType type, TValue obj,
            int firstItemIndex, int count, bool dereferenceProxy);
    }
}
