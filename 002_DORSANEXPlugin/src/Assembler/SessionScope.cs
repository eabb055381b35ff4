/*
 * Represents one monitoring session for a process, as a child factory over the parent builder. The
 * constructor registers the session services: inspector, suspicion filter, ETW streaming storage
 * and provider, module list, stack frame and backtrace resolvers, and three inspections gathered
 * into a list. It also creates the session record through IIssueHistoryStorage and registers the
 * resulting SessionId. Start resolves the suspicion filter and then starts ETW processing. The
 * first time the filter's processing state becomes Ready, on the main thread, EvSessionFinished
 * fires once. The properties resolve from the builder on each access; registered singletons come
 * back as the same object every time.
 */
using System;
using System.Collections.Generic;
using Armature;
using Armature.Core;
using DORSANEX.Plugin.Dal;
using DORSANEX.Plugin.Dal.Storage;
using DORSANEX.Plugin.Implementation;
using DORSANEX.Plugin.Implementation.Etw;
using DORSANEX.Plugin.Implementation.Inspector;
using DORSANEX.Plugin.Implementation.Inspector.Inspections;
using DORSANEX.Plugin.Implementation.SuspicionFilterService;
using DORSANEX.Plugin.Interfaces;
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.Model.Id;
using JetBrains.Annotations;
using JetBrains.Common.Util.DataPipes;
using JetBrains.Lifetimes;

namespace DORSANEX.Plugin.Assembler
{
  public class SessionScope : StandardFactory, ISession
  {
    public event Action EvSessionFinished;

    public SessionScope(Lifetime lifetime, [NotNull] Builder parentBuilder, ProcessInfo processInfo)
      : base("SessionScope", parentBuilder)
    {
      Builder.Treat<Lifetime>().AsInstance(lifetime);
      Builder.Treat<ProcessInfo>().AsInstance(processInfo);

      Builder.Treat<IInspector>().AsCreated<Inspector>().AsSingleton();
      Builder.Treat<ISuspicionFilterService>().AsCreated<SuspicionFilterService>().AsSingleton();

      Builder.Treat<IEtwStreamingStorage>().AsCreated<EtwStreamingStorage>().AsSingleton();
      Builder.Treat<IEtwStreamingDataProvider>().AsCreated<EtwStreamingDataProvider>().AsSingleton();
      // Redirects to the IEtwStreamingDataProvider registration, so both interfaces resolve to the
      // one singleton provider.
      Builder.Treat<IEtwStreamingLifetime>().As<IEtwStreamingDataProvider>();

      Builder.Treat<IEtwEventsProvider>().AsCreated<EtwEventsProvider>().AsSingleton();
      Builder.Treat<Detacher>().AsCreated<Detacher>().AsSingleton();
      Builder.Treat<ISessionModules>().AsCreated<SessionModules>().AsSingleton();

      Builder.Treat<IStackframeResolver>().AsCreated<StackframeResolver>().AsSingleton();
      Builder.Treat<BacktraceTree>().AsCreated<BacktraceTree>().AsSingleton();
      Builder.Treat<IBacktraceTreeResolver>().AsCreated<BacktraceTreeResolver>().AsSingleton();
      Builder.Treat<ClosureInspection>().AsIs().AsSingleton();
      Builder.Treat<LohInspection>().AsIs().AsSingleton();
      Builder.Treat<TopSohInspection>().AsIs().AsSingleton();
      // The inspections are built right here in the constructor; because they are singletons, the
      // list holds the same objects later resolved by their own types.
      Builder.Treat<ICollection<IInspection>>().AsInstance(new System.Collections.Generic.List<IInspection>
      {
        Builder.Build<ClosureInspection>(),
        Builder.Build<LohInspection>(),
        Builder.Build<TopSohInspection>()
      });

      // Id is assigned and registered in one step, so SessionId resolves to the value that
      // CreateSessionInfo returned.
      Builder.Treat<SessionId>().AsInstance(Id = CreateSessionInfo(processInfo));

      // SubscribeFirst reacts only to the first Ready value, and the subscription uses
      // default(Lifetime) rather than the session lifetime registered above.
      Builder.Build<ISuspicionFilterService>().ProcessingState.SwitchToMainThread().SubscribeFirst(default(Lifetime),
        f => f == ProcessingState.Ready,
        f =>
        {
          RaiseSessionFinished();
        });
    }

    private SessionId CreateSessionInfo(ProcessInfo processInfo)
    {
      var sessionInfo = new SessionInfo(processInfo.CommandLine);
      return Builder.Build<IIssueHistoryStorage>().CreateSessionInfo(sessionInfo);
    }

    public void Start()
    {
      // Resolves the filter before processing starts, so its Ready subscription from the
      // constructor is backed by a live instance before events arrive.
      Builder.Build<ISuspicionFilterService>();
      EtwStreamingDataProvider.StartProcessing();
    }

    public IEtwStreamingDataProvider EtwStreamingDataProvider => Builder.Build<IEtwStreamingDataProvider>();

    public ISessionModules Modules => Builder.Build<ISessionModules>();

    public void Detach()
    {
      Builder.Build<Detacher>().Detach();
    }

    public SessionId Id { get; }

    private bool mySessionFinishedRaised = false;

    private void RaiseSessionFinished()
    {
      // The flag makes the event fire at most once per session, even if Ready is reported again.
      if(mySessionFinishedRaised)
        return;

      mySessionFinishedRaised = true;
      EvSessionFinished?.Invoke();
    }

    public JetBrains.DataFlow.ISignal<Model.Suspicion> OnSuspicion => Builder.Build<ISuspicionFilterService>().OnSuspicion;
    public ProcessInfo ProcessInfo => Builder.Build<ProcessInfo>();
  }
}
