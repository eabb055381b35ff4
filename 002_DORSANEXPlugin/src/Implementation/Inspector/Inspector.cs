/*
 * Merges a set of inspections into one source. Every inspection's suspicions are forwarded through
 * OnSuspicion, and their processing states are folded into one combined state. That state reads
 * Ready only while the seed and every inspection report Ready; otherwise it reads Processing.
 */
using System;
using System.Collections.Generic;
using DORSANEX.Plugin.EtwStreamingDal;
using DORSANEX.Plugin.Implementation.Inspector.Inspections;
using DORSANEX.Plugin.Interfaces;
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.Model.Id;
using JetBrains.Annotations;
using JetBrains.Common.Util.DataPipes;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace DORSANEX.Plugin.Implementation.Inspector
{
  [UsedImplicitly]
  public class Inspector : IInspector
  {
    public ISignal<Suspicion> OnSuspicion { get; } = new Signal<Suspicion>("OnSuspicion");

    public IAsyncDataProvider<ProcessingState> ProcessingState { get; }

    public Inspector(Lifetime lifetime,
                     SessionId sessionId,
                     IAsyncDataControllerGroup asyncDataControllerGroup,
                     [NotNull]ICollection<IInspection> inspections)
    {
      if (inspections == null) throw new ArgumentNullException(nameof(inspections));

      // The seed starts as Ready, so with no inspections the combined state is simply Ready.
      IAsyncDataProvider<ProcessingState> processingStateProvider = DataProviders.CreateAsync(Interfaces.ProcessingState.Ready, asyncDataControllerGroup);

      foreach (var inspection in inspections)
      {
        // Each Combine wraps the previous provider, so inspections X and Y give
        // combine(combine(seed, X), Y); if X is Processing, the whole result is Processing.
        processingStateProvider = processingStateProvider.Combine(inspection.ProcessingState, (state1, state2) => state1 == Interfaces.ProcessingState.Ready && state2 == Interfaces.ProcessingState.Ready
                                                                                                                    ? Interfaces.ProcessingState.Ready
                                                                                                                    : Interfaces.ProcessingState.Processing);
                                                    
        // Forwarding stops when the lifetime ends.
        inspection.OnSuspicion.Advise(lifetime, OnInspectionSuspicion);
      }

      ProcessingState = processingStateProvider;
    }

    private void OnInspectionSuspicion(Suspicion suspicion)
    {
      OnSuspicion.Fire(suspicion);
    }
  }
}
