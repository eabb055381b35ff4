/*
 * Hierarchical debugger object whose value can be both read and replaced.
 */
using JetBrains.Util;

using Mono.Debugging.Backend;

namespace Mono.Debugging.Evaluation
{
    public interface IDebuggerValueOwner<TValue> : IDebuggerHierarchicalObject
    {
        TValue Value {
            get;
            set;
        }
    }
}
