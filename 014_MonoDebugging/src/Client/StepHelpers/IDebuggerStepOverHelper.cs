/*
 * Step helper variant whose setup call is InitStepOver.
 */
namespace Mono.Debugging.Client.StepHelpers
{
    public interface IDebuggerStepOverHelper : IDebuggerStepHelper
    {
        void InitStepOver();
    }
}
