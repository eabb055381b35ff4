using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Util;
using Mono.Debugger.Soft;
using Mono.Debugging.Client;
using Mono.Debugging.Client.AppDomainsInfo;

namespace Mono.Debugging.Soft.SoftDebuggerAppDomainsInfo
{
  /// <summary>
  /// One assembly loaded in a domain, its modules by id, and the reference Roslyn compiles against for it.
  /// </summary>
  public class SoftDebuggerAssemblyInfo : IAssemblyInfo<AssemblyMirror, ModuleMirror>, IDisposable
  {
    private readonly ConcurrentDictionary<long, SoftDebuggerModuleInfo> myModules = new ConcurrentDictionary<long, SoftDebuggerModuleInfo>();
    private readonly Lazy<MetadataReferenceForRoslyn> myMetadataReference;

    public SoftDebuggerAssemblyInfo([NotNull] AssemblyMirror assembly, [NotNull] SoftDebuggerSession session)
    {
      Assembly = assembly;
      Session = session;
      // Only an assembly with a file on disk can be compiled against (dynamic assemblies have none).
      myMetadataReference = new Lazy<MetadataReferenceForRoslyn>(() =>
      {
        var location = FileSystemPath.TryParse(assembly.Location);
        return location.IsEmpty || !location.ExistsFile ? null : new MetadataReferenceForRoslyn(location);
      });
    }

    [NotNull] public SoftDebuggerSession Session { get; }
    public AssemblyMirror Assembly { get; }
    public MetadataReferenceForRoslyn MetadataReferenceForRoslyn => myMetadataReference.Value;

    [NotNull, ItemNotNull]
    public IEnumerable<SoftDebuggerModuleInfo> Modules => myModules.Values;

    [NotNull]
    public SoftDebuggerModuleInfo GetOrCreateModuleInfo([NotNull] ModuleMirror module) =>
      myModules.GetOrAdd(module.Id, _ => new SoftDebuggerModuleInfo(module, Session));

    [CanBeNull]
    public SoftDebuggerModuleInfo TryGetModuleInfo([NotNull] ModuleMirror module) =>
      myModules.TryGetValue(module.Id, out var info) ? info : null;

    public IEnumerable<IModuleInfo<ModuleMirror>> GetAllModules() => Modules;

    /// <summary>Forgets the module (it was unloaded) and disposes its symbol reader.</summary>
    public bool RemoveModuleInfo([NotNull] ModuleMirror module)
    {
      if (!myModules.TryRemove(module.Id, out var info))
        return false;
      info.Dispose();
      return true;
    }

    IDebuggerSession IAssemblyInfo<AssemblyMirror, ModuleMirror>.Session => Session;
    IModuleInfo<ModuleMirror> IAssemblyInfo<AssemblyMirror, ModuleMirror>.GetOrCreateModuleInfo(ModuleMirror module) => GetOrCreateModuleInfo(module);
    IModuleInfo<ModuleMirror> IAssemblyInfo<AssemblyMirror, ModuleMirror>.TryGetModuleInfo(ModuleMirror module) => TryGetModuleInfo(module);

    public void Dispose()
    {
      foreach (var module in myModules.Values)
        module.Dispose();
      myModules.Clear();
      if (myMetadataReference.IsValueCreated)
        myMetadataReference.Value?.Dispose();
    }
  }
}
