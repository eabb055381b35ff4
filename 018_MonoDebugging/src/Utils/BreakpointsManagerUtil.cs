/*
 * Exposes a typed view of a breakpoints manager's events that keeps only the catchpoints and
 * ignores breakpoints and other break events.
 */
using System.Collections.Generic;
using System.Linq;
using Mono.Debugging.Client;
using Mono.Debugging.Client.Breakpoints;

namespace Mono.Debugging.Utils
{
    public static class BreakpointsManagerUtil
    {
        public static IEnumerable<Catchpoint> GetCatchpoints(this IBreakpointsManager manager) =>
            manager.BreakEvents.OfType<Catchpoint>();
    }
}
