/*
 * Tracks one debuggee application domain and keeps a thread-safe cache of per-assembly info keyed
 * by assembly id. Entries are created on demand, and they are disposed when removed or when the
 * domain is disposed. Module info always lives under its assembly's entry, so module lookups go
 * through the assembly first. The explicit interface members forward to the typed public members.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Mono.Debugger.Soft;
using Mono.Debugging.Client;
using Mono.Debugging.Client.AppDomainsInfo;

namespace Mono.Debugging.Soft.SoftDebuggerAppDomainsInfo
{
  /// <summary>
  /// One application domain of the debuggee and the assemblies loaded in it, by assembly id.
  /// </summary>
  public class SoftDebuggerAppDomainInfo : IAppDomainInfo<AppDomainMirror, AssemblyMirror, ModuleMirror>
  {
    /// <summary>
    /// Keyed by AssemblyMirror.Id, so two mirrors with the same id share one entry; the concurrent
    /// dictionary allows lookups and updates from several threads.
    /// </summary>
    private readonly ConcurrentDictionary<long, SoftDebuggerAssemblyInfo> myAssemblies = new ConcurrentDictionary<long, SoftDebuggerAssemblyInfo>();

    public SoftDebuggerAppDomainInfo([NotNull] AppDomainMirror appDomain, [NotNull] SoftDebuggerSession session)
    {
      AppDomain = appDomain;
      Session = session;
    }

    [NotNull] public SoftDebuggerSession Session { get; }
    public AppDomainMirror AppDomain { get; }
    public long Id => AppDomain.Id;
    public string Name => AppDomain.FriendlyName;

    /// <summary>The module of the domain's core library, once its assembly was loaded.</summary>
    public IModuleInfo<ModuleMirror> CorLib => Assemblies.SelectMany(x => x.Modules).FirstOrDefault(x => x.IsCorLib);

    [NotNull, ItemNotNull]
    public IEnumerable<SoftDebuggerAssemblyInfo> Assemblies => myAssemblies.Values;

    /// <summary>
    /// GetOrAdd stores at most one entry per id, and every caller receives that stored instance,
    /// even when two callers race on the same assembly.
    /// </summary>
    [NotNull]
    public SoftDebuggerAssemblyInfo GetOrCreateAssemblyInfo([NotNull] AssemblyMirror assembly) =>
      myAssemblies.GetOrAdd(assembly.Id, _ => new SoftDebuggerAssemblyInfo(assembly, Session));

    [CanBeNull]
    public SoftDebuggerAssemblyInfo TryGetAssemblyInfo([NotNull] AssemblyMirror assembly) =>
      myAssemblies.TryGetValue(assembly.Id, out var info) ? info : null;

    /// <summary>Forgets the assembly (it was unloaded) and disposes its modules' readers.</summary>
    public bool RemoveAssemblyInfo([NotNull] AssemblyMirror assembly)
    {
      // Only the caller that actually removes the entry disposes it, so a repeated removal returns
      // false and never disposes twice.
      if (!myAssemblies.TryRemove(assembly.Id, out var info))
        return false;
      info.Dispose();
      return true;
    }

    public IEnumerable<IAssemblyInfo<AssemblyMirror, ModuleMirror>> GetAllAssemblies() => Assemblies;

    /// <summary>
    /// Creates the assembly entry if it is missing, then the module entry within it.
    /// </summary>
    [NotNull]
    public SoftDebuggerModuleInfo GetOrCreateModuleInfo([NotNull] ModuleMirror module) => GetOrCreateAssemblyInfo(module.Assembly).GetOrCreateModuleInfo(module);

    /// <summary>
    /// Never creates anything; returns null when either the assembly or the module has no entry
    /// yet.
    /// </summary>
    [CanBeNull]
    public SoftDebuggerModuleInfo TryGetModuleInfo([NotNull] ModuleMirror module) => TryGetAssemblyInfo(module.Assembly)?.TryGetModuleInfo(module);

    IDebuggerSession IAppDomainInfo<AppDomainMirror, AssemblyMirror, ModuleMirror>.Session => Session;

    IAssemblyInfo<AssemblyMirror, ModuleMirror> IAppDomainInfo<AppDomainMirror, AssemblyMirror, ModuleMirror>.GetOrCreateAssemblyInfo(AssemblyMirror assembly) =>
      GetOrCreateAssemblyInfo(assembly);

    IModuleInfo<ModuleMirror> IAppDomainInfo<AppDomainMirror, AssemblyMirror, ModuleMirror>.GetOrCreateModuleInfo(ModuleMirror module) => GetOrCreateModuleInfo(module);

    IAssemblyInfo<AssemblyMirror, ModuleMirror> IAppDomainInfo<AppDomainMirror, AssemblyMirror, ModuleMirror>.TryGetAssemblyInfo(AssemblyMirror assembly) =>
      TryGetAssemblyInfo(assembly);

    IModuleInfo<ModuleMirror> IAppDomainInfo<AppDomainMirror, AssemblyMirror, ModuleMirror>.TryGetModuleInfo(ModuleMirror module) => TryGetModuleInfo(module);

    /// <summary>
    /// Disposes every cached assembly first, then empties the cache.
    /// </summary>
    public void Dispose()
    {
      foreach (var assembly in myAssemblies.Values)
        assembly.Dispose();
      myAssemblies.Clear();
    }
  }
}
