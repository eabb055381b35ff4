/*
 * Step helper set up with a route of names and the index of its destination entry.
 */
using System.Collections.Generic;

namespace Mono.Debugging.Client.StepHelpers
{
    public interface IDebuggerSmartStepIntoHelper : IDebuggerStepHelper
    {
        void InitSmartStepInto(List<string> route, int routeDestinationIndex);
    }
}
