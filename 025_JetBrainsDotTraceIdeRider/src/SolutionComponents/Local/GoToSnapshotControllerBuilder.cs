/*
 * Solution component that builds the Go To popup controller for snapshot methods. Create passes
 * the popup lifetime, the component container and the shell locks captured at construction to
 * GoToSnapshotMethodControllerBuilder, so each popup gets its own controller tied to its lifetime.
 */
using JetBrains.Application.Components;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Controls.GotoByName;
using JetBrains.DotTrace.Features.Goto;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Host.Features.Goto;
using JetBrains.Util;

namespace JetBrains.DotTrace.Ide.Rider.SolutionComponents.Local
{
    [SolutionComponent]
    public class GoToSnapshotControllerBuilder : GoToSnapshotControllerBuilderStub
    {
        private readonly IComponentContainer myContainer;
        private readonly IShellLocks myLocks;

        public GoToSnapshotControllerBuilder(IComponentContainer container, IShellLocks locks)
        {
            myContainer = container;
            myLocks = locks;
        }

        /// <summary>
        /// The returned controller belongs to popupLifetime; this builder keeps no reference to it.
        /// </summary>
        public override GotoByNameController Create(Lifetime popupLifetime)
        {
            return GoToSnapshotMethodControllerBuilder.Create(popupLifetime, myContainer, myLocks);
        }
    }
}
