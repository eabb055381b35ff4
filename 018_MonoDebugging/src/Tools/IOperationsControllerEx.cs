/*
 * Extension methods that map a sequence through a function inside the controller's cancellable
 * operation and return the results as an array. The first overload drops the token and delegates
 * to the second.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Mono.Debugging.Tools
{
    public static class IOperationsControllerEx
    {
        public static TRes[] PerformWithCancellationToken<TSource, TRes>(this IOperationsController controller, IEnumerable<TSource> sources, Func<TSource, TRes> func)
        {
            return PerformWithCancellationToken(controller, sources, (_, source) => func(source));
        }
        
        public static TRes[] PerformWithCancellationToken<TSource, TRes>(this IOperationsController controller, IEnumerable<TSource> sources, Func<CancellationToken, TSource, TRes> func)
        {
            return controller.PerformWithCancellationToken(token =>
            {
                var results = new List<TRes>();
                foreach (var source in sources)
                {
                    // Checked before each item, so cancellation skips the remaining items and
                    // returns only the results gathered so far.
                    if(token.IsCancellationRequested)
                        break;
                    results.Add(func(token, source));
                }
                return results.ToArray();
            });
        }
    }
}
