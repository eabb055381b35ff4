/*
 * Concrete diagram descriptor that adds no behaviour of its own and only reorders its arguments
 * for the base constructor.
 */
using JetBrains.Application.Threading;
using JetBrains.Application.UI.ActionSystem.ActionBar;
using JetBrains.DataFlow;
using JetBrains.Diagramming.Wrapper;

namespace JetBrains.Diagramming.DefaultImpl
{
    public class AnyGraphDescriptor : DiagramDescriptorBase
    {
        public AnyGraphDescriptor(LifetimeDefinition definition, AnyGraphWrapper wrapper, IActionBarManager actionBarManager, IShellLocks shellLocks)
            : base(wrapper, actionBarManager.ActionManager, definition, actionBarManager, shellLocks) {}
    }
}
