/*
 * Outcome of inserting a breakpoint: either a bound break event or a message. Each constructor
 * sets just one of them and leaves the other null.
 */
using JetBrains.Annotations;

namespace Mono.Debugging.Client.Breakpoints
{
    public class InsertionResult<TModule>
    {
        [CanBeNull]
        public IBindingBreakEvent<TModule> BindingBreakEvent { get; }

        [CanBeNull]
        public string Message { get; }

        public InsertionResult([NotNull] IBindingBreakEvent<TModule> bindingBreakEvent)
        {
            BindingBreakEvent = bindingBreakEvent;
        }

        public InsertionResult([NotNull] string message)
        {
            Message = message;
        }
    }
}
