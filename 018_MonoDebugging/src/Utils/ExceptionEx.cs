/*
 * Detects cancellation in an exception, also when it is nested inside AggregateException wrappers
 * up to a limited depth.
 */
using System;
using JetBrains.Annotations;

namespace Mono.Debugging.Utils
{
    public static class ExceptionEx
    {
        [Obsolete("Please use IsOperationCanceled from standard jet lib")]
        public static bool IsOperationCancelledException(
            this Exception e,
            int depth = 4)
        {
            // Also matches subclasses such as TaskCanceledException.
            if (e is OperationCanceledException)
                return true;
            // Each AggregateException level uses one unit of depth. For example, with depth 1,
            // Aggregate(Aggregate(OperationCanceled)) gives false because the inner aggregate is
            // reached with depth 0. Plain InnerException chains are not followed.
            if (depth > 0 && e is AggregateException aggregateException)
            {
                foreach (var innerException in aggregateException.InnerExceptions)
                {
                    if (innerException.IsOperationCancelledException(depth - 1))
                        return true;
                }
            }
            return false;
        }
    }
}
