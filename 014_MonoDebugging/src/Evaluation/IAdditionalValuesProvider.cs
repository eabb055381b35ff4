/*
 * Supplies an array of additional locals for a given evaluation context.
 */
using JetBrains.Util;

namespace Mono.Debugging.Evaluation
{
    public interface IAdditionalValuesProvider<in TContext, TType, TValue>
    {
        AdditionalLocal<TValue>[] GetAdditionalLocals(TContext ctx);
    }
}
