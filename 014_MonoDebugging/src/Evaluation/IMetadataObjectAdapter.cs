using JetBrains.Annotations;
using JetBrains.Util;

using System.Collections.Generic;

using Mono.Debugging.Client;

namespace Mono.Debugging.Evaluation
{
    /// <summary>
    /// Resolves 'this' and locals when a frame runs inside compiler-generated closure or iterator
    /// types.
    /// </summary>
    public interface IMetadataObjectAdapter<TContext, TType, TValue> where TContext : EvaluationContext where TType : class where TValue : class
    {
        /// <summary>
        /// True when the frame's code is in a generated closure or iterator type, so the user's
        /// 'this' is hoisted into a field.
        /// </summary>
        bool InGeneratedClosureOrIteratorType(TContext ctx);
        
        /// <summary>
        /// The physical 'this' is the object the frame actually runs on, which may be the generated
        /// type; null when the frame has none.
        /// </summary>
        [CanBeNull]
        TValue GetPhysicalThis(TContext ctx);
        
        /// <summary>
        /// Reference form of GetPhysicalThis; null when the frame has no 'this'.
        /// </summary>
        [CanBeNull]
        ValueReference<TContext, TType, TValue> GetPhysicalThisReference(TContext context);
        
        /// <summary>
        /// Reads the hoisted 'this' from val of the given type; null when nothing is captured.
        /// </summary>
        [CanBeNull]
        ValueReference<TContext, TType, TValue> GetHoistedThisReference(TContext cx, TType type, TValue val);
        
        /// <summary>
        /// Same lookup starting from the current frame of ctx.
        /// </summary>
        [CanBeNull]
        ValueReference<TContext, TType, TValue> GetHoistedThisReference(TContext ctx);
        
        /// <summary>
        /// vthis is the reference whose hoisted fields are exposed as locals.
        /// </summary>
        IEnumerable<ValueReference<TContext, TType, TValue>> GetHoistedLocalVariables(TContext ctx, ValueReference<TContext, TType, TValue> vthis);

        /// <summary>
        /// Returns instantiation from a generic type.
        /// 
        /// Example:
        /// Lets say we have class A:B:C[object] and we are looking for a name of a generic
        /// base type called `B&lt;int, object&gt;`.
        /// In this case if ctx, this and value represent instances of A, then we get the following parameter values:
        /// ctx - actual context of current B6 evaluation
        /// type - represents type of object in debuggee which corresponds to Type instance of A
        /// typeFqnToSearch - "Namespace.B`1
        /// 
        /// It is going to:
        /// 1. Search for the type named Namespace.B`1 in ctx.Session.Session.Adapter.GetVisibleTypes
        /// 2. Take the result found in 1 and call ctx.Session.Adapter.GetBaseType(ctx, (resultType instance), false),
        ///    and deal with GetMember if instance of result type is not a class, such that `ctx.Session.Adapter.GetType(ctx, "System.Object")` is assignable from (resultType instance) or
        ///    (resultType instance) equals `ctx.Session.Adapter.GetType(ctx, "System.Object")`.
        /// 3. If 2 yields result, it call `ctx.Session.Adapter.GetTypeArgs` on it and gets string on each type,
        /// and combines them into result string.
        /// 4. Otherwise it returns null.
        ///
        /// For the example above, 2 should yield result Namespace.B`1[[System.Int, corlib],[System.Object, corlib]].
        /// </summary>
        /// <param name="ctx">
        /// current evaluation context
        /// </param>
        /// <param name="type">
        /// type of the value that inherits generic type searched (i.e. value that will be searched for a base type)
        /// </param>
        /// <param name="typeFqnToSearch">
        /// fqn of the generic type searched for
        /// </param>
        [CanBeNull]
        string GetInstantiationNameForBaseType(TContext ctx, TType type, string typeFqnToSearch);
    }
}
