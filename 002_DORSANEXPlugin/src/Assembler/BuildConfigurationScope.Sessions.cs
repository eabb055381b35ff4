#nullable enable
using Armature;
using DORSANEX.Plugin.Dal.Storage;
using DORSANEX.Plugin.Dal.Storage.Impl;
using DORSANEX.Plugin.Implementation;
using DORSANEX.Plugin.Implementation.ActualIssuesService;
using DORSANEX.Plugin.Implementation.Highlightings;
using DORSANEX.Plugin.Implementation.SuspicionMatcherService;
using DORSANEX.Plugin.Interfaces;
using DORSANEX.Plugin.Interfaces.Services;
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.Presentation;
using JetBrains.Annotations;
using JetBrains.Common.Util.DataPipes;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.Util;

namespace DORSANEX.Plugin.Assembler
{
  public partial class BuildConfigurationScope
  {
    /// <summary>
    /// Registers the services of one build configuration: its storages, the matching and merging of
    /// issues over the sessions started here, the thresholds and what shows the issues in the editor.
    /// </summary>
    public BuildConfigurationScope(Lifetime lifetime, [NotNull] Builder parentBuilder, BuildConfigurationInfo buildConfigurationInfo)
      : base(nameof(BuildConfigurationScope), parentBuilder)
    {
      Lifetime = lifetime;
      myActiveSubscriptionsCountDown = DataProviders.CreateAsync(0, Builder.Build<IAsyncDataControllerGroup>());

      Builder.Treat<Lifetime>().AsInstance(lifetime);
      Builder.Treat<BuildConfigurationInfo>().AsInstance(buildConfigurationInfo);
      Builder.Treat<IReadonlyCollectionEvents<ISession>>().AsInstance(myActiveSessions);

      var storage = new BuildConfigurationStorage();
      Builder.Treat<IBuildConfigurationStorage>().AsInstance(storage);
      Builder.Treat<IMetadataStorage>().AsInstance(storage.MetadataStorage);
      Builder.Treat<ISuspicionStorage>().AsInstance(storage.SuspicionStorage);
      Builder.Treat<IIssueStorage>().AsInstance(storage.IssueStorage);
      Builder.Treat<IIssueHistoryStorage>().AsInstance(storage.IssueHistoryStorage);

      Builder.Treat<RelevanceThreshold>().AsIs().AsSingleton();
      Builder.Treat<IInspectingRelevanceThreshold>().As<RelevanceThreshold>();
      Builder.Treat<IPresentingRelevanceThreshold>().As<RelevanceThreshold>();

      Builder.Treat<ISuspicionMatcherService>().AsCreated<SuspicionMatcherService>().AsSingleton();
      Builder.Treat<IIssueHistoryService>().AsCreated<IssueHistoryService>().AsSingleton();
      // The merged issues of all sessions; what is shown is the part over the thresholds.
      Builder.Treat<ActualIssuesService>().AsIs().AsSingleton();
      Builder.Treat<IActualIssuesService>().AsCreated<ActualIssuesOverThreshold>().AsSingleton();
      // Whether the analysis of the sessions is in progress, for the status shown in the IDE.
      Builder.Treat<IDataProvider<ProcessingState>>().AsCreatedWith<IActualIssuesService>(issues => issues.State);
      Builder.Treat<ICodebaseFilterService>().AsCreated<CodebaseFilterService>().AsSingleton();

      Builder.Treat<SequencePointAggregator>().AsIs().AsSingleton();
      Builder.Treat<IssuesFilter>().AsIs().AsSingleton();
      Builder.Treat<ModifiedRangeStorage>().AsIs().AsSingleton();
      Builder.Treat<HighlightingTooltipProvider>().AsIs().AsSingleton();
      Builder.Treat<SuppressActionsGenerator>().AsIs().AsSingleton();
      Builder.Treat<HighlightingService>().AsIs().AsSingleton();

      Builder.Treat<IStaThreadDispatcher>().AsCreated<StaThreadDispatcher>().AsSingleton();
    }

    /// <summary>
    /// Creates the session's scope and starts reading its stream. The session is active until its
    /// processing is Ready; then its scope ends, which closes the streaming file.
    /// </summary>
    public StartedSessionInfo StartSession(ProcessInfo processInfo, bool attachChildren)
    {
      var sessionLifetime = Lifetime.CreateNested();
      var session = CreateSessionScope(processInfo, sessionLifetime.Lifetime);
      ourLogger.Info("Start session (id: {0}): {1}", session.Id, processInfo.CommandLine);

      var detacher = CreateDetacher(session);
      if (attachChildren)
        AttachChildren(sessionLifetime.Lifetime, session);

      session.EvSessionFinished += () =>
      {
        ourLogger.Info("Session finished (id: {0}): {1}", session.Id, processInfo.CommandLine);
        myActiveSessions.Remove(session);
        sessionLifetime.Terminate();
      };
      myActiveSessions.Add(session);
      session.Start();

      return new StartedSessionInfo
      {
        SessionId = session.Id,
        Handle = session.Builder.Build<IEtwStreamingStorage>().StorageFileHandle,
        DetachEventName = detacher.EventName
      };
    }
  }
}
