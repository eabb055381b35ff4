/*
 * Step helper variant whose setup call is InitStepInto.
 */
namespace Mono.Debugging.Client.StepHelpers
{
    public interface IDebuggerStepIntoHelper : IDebuggerStepHelper
    {
        void InitStepInto();
    }
}
