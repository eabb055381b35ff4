/*
 * Keeps workspace namespace grouping in step with the presentation state: each new
 * FlattenNamespaces value is pushed to the configurator while the component's lifetime lasts.
 */
using JetBrains.dotCover.Interactive.Core.PresentationState.Model.Interface;
using JetBrains.dotCover.Workspace;
using JetBrains.dotCover.Workspace.Contract.Grouping;
using JetBrains.Lifetimes;

namespace JetBrains.dotCover.Interactive.Core.NamespaceGrouping.Model
{
    [SnapshotClientModelComponent]
    internal class NamespaceGroupingSwitcher
    {
        public NamespaceGroupingSwitcher(Lifetime lifetime,
            ISnapshotPresentationState snapshotPresentationState,
            INamespaceGroupingConfigurator configurator)
        {
            snapshotPresentationState.FlattenNamespaces.Change.Advise_HasNew(lifetime, args =>
            {
                // The value is inverted, so flattening true turns grouping off and false turns it
                // on.
                configurator.SetGroupingEnabled(!args.New);
            });
        }
    }
}
