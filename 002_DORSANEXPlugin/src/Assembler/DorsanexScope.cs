/*
 * Holds the plugin-wide services and hands out one build configuration scope at a time. The
 * constructor registers locks, lifetimes, the build monitor, ETW controllers, the task scheduler
 * and data-controller plumbing in the inherited Builder. GetBuildConfigurationScope caches one
 * scope per configuration identity. When it sees a new identity, it drops the cache and builds a
 * scope on the next sequential lifetime. Each returned scope is also published through a data
 * controller, and the builder exposes that controller as IDataProvider<IBuildConfigurationScope>,
 * so resolved consumers can watch which configuration is active. Subclasses can replace scope
 * creation through the virtual factory method.
 */
using System.Collections.Generic;
using Armature;
using DORSANEX.Plugin.Dal.Storage;
using DORSANEX.Plugin.Implementation;
using DORSANEX.Plugin.Implementation.Etw;
using DORSANEX.Plugin.Implementation.Inspector;
using DORSANEX.Plugin.Implementation.Inspector.Inspections;
using DORSANEX.Plugin.Implementation.SuspicionFilterService;
using DORSANEX.Plugin.Interfaces;
using DORSANEX.Plugin.Interfaces.IdeEvents;
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.Model.Id;
using JetBrains.Annotations;
using JetBrains.Application.Threading;
using JetBrains.Common.Util.DataPipes;
using JetBrains.Common.Util.Tasks;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using TaskScheduler = DORSANEX.Plugin.Implementation.TaskScheduler;

namespace DORSANEX.Plugin.Assembler
{
  public class DorsanexScope : StandardFactory, IDorsanexScope
  {
    protected readonly Lifetime Lifetime;
    private readonly SequentialLifetimes myBuildConfigurationLifetimes;
    /// <summary>
    /// Starts with a null value, so anything reading the provider sees null until the first
    /// GetBuildConfigurationScope call.
    /// </summary>
    private readonly IDataController<IBuildConfigurationScope> myActiveBuildConfigurationController = DataProviders.Create<IBuildConfigurationScope>(null);
    private readonly Dictionary<BuildConfigurationId, IBuildConfigurationScope> myBuildConfigurations = new Dictionary<BuildConfigurationId, IBuildConfigurationScope>();

    public DorsanexScope(Lifetime lifetime, [NotNull] IBuildMonitor buildMonitor, [NotNull] IShellLocks locks)
      : base("DorsanexScope")
    {
      Lifetime = lifetime;
      // Nested in the scope lifetime; each Next() call ends the lifetime handed out before it, so
      // at most one configuration lifetime is alive at a time.
      myBuildConfigurationLifetimes = new SequentialLifetimes(Lifetime);

      Builder.Treat<IShellLocks>().AsInstance(locks);
      Builder.Treat<Lifetime>().AsInstance(lifetime);
      Builder.Treat<AsyncLifetime>().AsInstance(new AsyncLifetime(lifetime, "Dorsanex scope lifetime"));
      Builder.Treat<IBuildMonitor>().AsInstance(buildMonitor);

      Builder.Treat<IStorage>();
      Builder.Treat<IEtwSessionController>().AsCreated<EtwSessionController>().AsSingleton();
      Builder.Treat<IEtwProcessesDataProvider>().AsCreated<EtwProcessesDataProvider>().AsSingleton();
      Builder.Treat<IChildProcessesMonitor>().AsCreated<ChildProcessesMonitor>().AsSingleton();
      
      Builder.Treat<IReadonlyCollectionEvents <BuildConfigurationInfo>>();
      // The same controller object is written by GetBuildConfigurationScope and read by consumers
      // resolved from this builder.
      Builder.Treat<IDataProvider<IBuildConfigurationScope>>().AsInstance(myActiveBuildConfigurationController);
      Builder.Treat<IPriorityTaskScheduler>().AsCreated<TaskScheduler>().AsSingleton();
      Builder.Treat<IAsyncDataControllerGroup>().AsInstance(DataProviders.CreateAsyncGroup());

      Builder.Treat<PdbFileNameToSolutionFile>().AsIs().AsSingleton();
    }

    protected virtual IBuildConfigurationScope CreateBuildConfigurationScope(BuildConfigurationInfo buildConfigurationInfo)
    {
      // Each new scope is handed this scope's Builder and a fresh lifetime from
      // NextBuildConfigurationLifetime, which ends the lifetime of the previously created scope.
      return new BuildConfigurationScope(NextBuildConfigurationLifetime(), Builder, buildConfigurationInfo).ForceBuild();
    }

    protected Lifetime NextBuildConfigurationLifetime()
    {
      return myBuildConfigurationLifetimes.Next();
    }

    public IBuildConfigurationScope GetBuildConfigurationScope(BuildConfigurationInfo buildConfigurationInfo)
    {
      IBuildConfigurationScope scope;
      if (!myBuildConfigurations.TryGetValue(buildConfigurationInfo.Identity, out scope))
      {
        // A new scope ends the lifetime of the previous one, so earlier cached scopes are no longer usable.
        myBuildConfigurations.Clear();
        scope = CreateBuildConfigurationScope(buildConfigurationInfo);
        myBuildConfigurations.Add(buildConfigurationInfo.Identity, scope);
      }
      // Set on cache hits too, so asking again for a cached configuration makes it the active one
      // again.
      myActiveBuildConfigurationController.Value = scope;
      return scope;
    }
  }
}
