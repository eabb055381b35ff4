using System;
using System.Collections.Generic;
using System.Linq;
using DORSANEX.Plugin.Interfaces;
using DORSANEX.Plugin.Interfaces.Services;
using DORSANEX.Plugin.Metadata;
using JetBrains.Lifetimes;
using JetBrains.Util;

namespace DORSANEX.Plugin.Implementation.ActualIssuesService
{
  public partial class ActualIssuesService : IActualIssuesService
  {
    /// <summary>
    /// While a session lives it is counted as processing, and each module it loads outdates the
    /// archived issues whose methods that build of the module changed. When it ends, the IL hashes of
    /// its stored methods are taken and its issues are archived.
    /// </summary>
    private void OnNewSession(Lifetime sessionAliveLifetime, ISession session)
    {
      mySessionsCountDataController.Value++;

      var metadata = new Dictionary<ulong, Lazy<IModuleMetadata>>();
      session.Modules.Modules.AddRemove.Advise(sessionAliveLifetime, args =>
      {
        if (!args.IsAdding)
          return;

        lock (myLock)
        {
          var runtimeModule = args.Value.Value;
          var moduleMetadata = new Lazy<IModuleMetadata>(() => new ModuleMetadata(runtimeModule.Module.Path));
          metadata[args.Value.Key] = moduleMetadata;
          if (runtimeModule.IsIlAvailable)
            myOutdater.Outdate(moduleMetadata.Value);
        }
      });

      sessionAliveLifetime.OnTermination(() =>
      {
        lock (myLock)
        {
          ourLogger.Trace("OnSessionFinished {0}", session.Id);
          foreach (var pair in session.Modules.Modules.ToArray().Where(pair => pair.Value.IsIlAvailable))
            myOutdater.CalculateIlHashes(metadata.GetValueSafe(pair.Key) ?? new Lazy<IModuleMetadata>(() => new ModuleMetadata(pair.Value.Module.Path)), pair.Value);
          foreach (var moduleMetadata in metadata.Values.Where(m => m.IsValueCreated))
            ((ModuleMetadata) moduleMetadata.Value).Dispose();

          myMerger.OnSessionFinished(session.Id);
          mySessionsCountDataController.Value--;
        }
      });
    }
  }
}
