/*
 * Holds the active snapshot's component container behind a proxy data provider whose source can be
 * swapped. SetContainer swaps that source and SetNull swaps in a null provider. A sink bound to
 * the lifetime caches the latest value for Value.
 */
using JetBrains.Application;
using JetBrains.Application.Components;
using JetBrains.Common.Util.DataPipes;
using JetBrains.Lifetimes;
using JetBrains.DotTrace.DataStructures.ViewModelSharedInterfaces;

namespace JetBrains.DotTrace.Ide.Core.Common.ShellComponents
{
    [ShellComponent]
    public class IdeSnapshotComponentTracker : IActiveSnapshotComponentTracker
    {
        private readonly IDataSink<IComponentContainer> mySink;
        /// <summary>
        /// Consumers subscribe to this one proxy, so swapping its source reaches them without
        /// resubscribing.
        /// </summary>
        private readonly IDataProxy<IComponentContainer> myActiveSnapshotComponentContainer = DataProviders.CreateProxy<IComponentContainer>();

        public IdeSnapshotComponentTracker(Lifetime lifetime)
        {
            // Gives the proxy a source that yields null before the sink subscribes to it.
            SetNull();
            mySink = Provider.ToSink(lifetime);
        }

        public IDataProvider<IComponentContainer> Provider => myActiveSnapshotComponentContainer;

        public IComponentContainer Value => mySink.Value;

        public void SetContainer(IDataProvider<IComponentContainer> source)
        {
            ((ISetProvider<IComponentContainer>)myActiveSnapshotComponentContainer).Source = source;
        }

        public void SetNull()
        {
            SetContainer(DataProviders.Null<IComponentContainer>());
        }
    }
}
