/*
 * Tracks the runtime modules loaded in a session, keyed by module load id. The dictionary is
 * filled from the module-load events that the ETW streaming data provider raises while the
 * lifetime is alive. Each event wraps the ModuleLoad in a new RuntimeModule.
 */
using DORSANEX.Plugin.EtwStreamingDal;
using DORSANEX.Plugin.Interfaces;
using DORSANEX.Plugin.Metadata;
using JetBrains.Annotations;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace DORSANEX.Plugin.Implementation
{
  public class SessionModules : ISessionModules
  {
    private static readonly ILogger ourLogger = Logger.GetLogger(typeof(SessionModules));

    public SessionModules (Lifetime lifetime, [NotNull] IEtwStreamingDataProvider etwStreamingDataProvider)
    {
      Modules = new DictionaryEvents<ulong, RuntimeModule>(lifetime, nameof(SessionModules));
      etwStreamingDataProvider.OnModuleLoad.Advise(lifetime, OnModuleLoad);
    }

    private void OnModuleLoad(ModuleLoad moduleLoad)
    {
      ourLogger.Verbose("OnModuleLoad load id:{0} from {1} pdb {2}", moduleLoad.Id, moduleLoad.IlPath, moduleLoad.ManagedPdbBuildPath);

      // A repeated load id replaces the earlier module. It is logged as a warning and removed
      // first, so the Add below never meets an existing key.
      if (Modules.TryGetValue(moduleLoad.Id, out var module))
      {
        ourLogger.Warn("module with id:{0} already loaded with path {1}",moduleLoad.Id, module.Module.Path);
        Modules.Remove (moduleLoad.Id);
      }

      var runtimeModule = new RuntimeModule(moduleLoad);

      Modules.Add(moduleLoad.Id, runtimeModule);
    }

    public IDictionaryEvents<ulong, RuntimeModule> Modules { get; }
  }
}
