/*
 * Filters the inspector's suspicions by size before persisting and publishing them. A suspicion
 * whose TotalAmount exceeds its issue type's threshold is persisted and fired at once. Smaller
 * ones are held in a LimitedSuspicionList per issue type, sized by IssuesCount. When the
 * inspector's combined state first reaches Ready, every held suspicion is published and this
 * service's state switches from Processing to Ready.
 */
using System.Collections.Generic;
using System.Linq;
using DORSANEX.Plugin.Dal.Storage;
using DORSANEX.Plugin.Implementation.Inspector.Inspections;
using DORSANEX.Plugin.Interfaces;
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.Model.Id;
using JetBrains.Annotations;
using JetBrains.Common.Util.DataPipes;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace DORSANEX.Plugin.Implementation.SuspicionFilterService
{
    [UsedImplicitly]
    public class SuspicionFilterService : ISuspicionFilterService
    {
        public ISignal<Suspicion> OnSuspicion { get; } = new Signal<Suspicion>("OnSuspicion");

        private readonly IReadOnlyDictionary<IssueType, long> myAllocationTotalAmountThresholds;
        private readonly Dictionary<IssueType, LimitedSuspicionList> myLimitedSuspicionLists;

        private readonly SuspicionPersistenceHelper mySuspicionPersistenceHelper;

        private readonly IAsyncDataController<ProcessingState> myProcessingStateController = DataProviders.CreateAsync(Interfaces.ProcessingState.Processing);

        public SuspicionFilterService(Lifetime lifetime,
                                      SessionId sessionId,
                                      [NotNull] ISuspicionStorage suspicionStorage,
                                      [NotNull] IMetadataStorage metadataStorage,
                                      [NotNull] IInspector inspector,
                                      [NotNull] IInspectingRelevanceThreshold inspectingRelevanceThreshold)
        {
            mySuspicionPersistenceHelper = new SuspicionPersistenceHelper(sessionId, suspicionStorage, metadataStorage);

            myAllocationTotalAmountThresholds = inspectingRelevanceThreshold.GetAllocationTotalAmountThresholds();
            // The issue types are the threshold keys; OnInspectionSuspicion indexes both
            // dictionaries by type, so a suspicion of any other type throws KeyNotFoundException.
            myLimitedSuspicionLists = myAllocationTotalAmountThresholds.ToDictionary(f => f.Key, _ => new LimitedSuspicionList(inspectingRelevanceThreshold.IssuesCount));

            inspector.OnSuspicion.Advise(lifetime, OnInspectionSuspicion);

            // Subscribed for the first Ready value only, so held suspicions are flushed once.
            inspector.ProcessingState.SubscribeFirst(lifetime, f => f == Interfaces.ProcessingState.Ready, _ => OnInspectorReady());
        }

        public IAsyncDataProvider<ProcessingState> ProcessingState => myProcessingStateController;

        private void OnInspectorReady()
        {
            foreach (var suspicion in myLimitedSuspicionLists.Select(f => f.Value).SelectMany(f => f.Suspicions))
            {
                PublishSuspicion(suspicion);
            }

            // Set only after the flush, so Ready means every held suspicion has been published.
            myProcessingStateController.Value = Interfaces.ProcessingState.Ready;
        }

        private void OnInspectionSuspicion(Suspicion suspicion)
        {
            // The comparison is strict: with a threshold of 1000, TotalAmount 1000 is held and
            // 1001 is published at once.
            if (suspicion.TotalAmount > myAllocationTotalAmountThresholds[suspicion.IssueType])
            {
                PublishSuspicion(suspicion);
            }
            else
            {
                myLimitedSuspicionLists[suspicion.IssueType].Add(suspicion);
            }
        }

        private void PublishSuspicion([NotNull] Suspicion suspicion)
        {
            // Stores the suspicion first, then notifies listeners.
            mySuspicionPersistenceHelper.PersistSuspicion(suspicion);

            OnSuspicion.Fire(suspicion);
        }
    }
}
