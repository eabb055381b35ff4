namespace Mono.Debugging.Client.StepHelpers
{
    /// <summary>
    /// Shared by the step into, step over and smart step into helpers.
    /// </summary>
    public interface IDebuggerStepHelper
    {
        /// <summary>
        /// If true is returned, it means the session is continued and the actual
        /// stopped event is to be delivered not now.
        /// </summary>
        bool ProcessStateOnStepCompleted(Backtrace backtrace, long threadId);

        void Cancel();
    }
}
