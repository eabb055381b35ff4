/*
 * Keeps the debuggee's application domains in a concurrent map keyed by domain id. Each domain
 * info holds its assemblies, and each assembly info holds its modules, so every lookup walks
 * domain, then assembly, then module. The GetOrCreate methods build any missing level on the way
 * down, so asking for a module also registers its assembly and domain. The TryGet methods only
 * read, and they return null at the first level that is missing. Removing a domain or clearing the
 * map disposes the infos, which disposes the modules below them. The explicit interface members
 * forward to the typed ones, so callers of the generic interface get the same objects.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.PathResolution;
using JetBrains.Annotations;
using Mono.Debugger.Soft;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client;
using Mono.Debugging.Client.AppDomainsInfo;
using Mono.Debugging.Soft.Utils;

namespace Mono.Debugging.Soft.SoftDebuggerAppDomainsInfo
{
  /// <summary>
  /// The debuggee's application domains by id, with their assemblies and modules below them; asking for a module
  /// registers its assembly and domain too.
  /// </summary>
  [DebuggerSessionComponent(typeof(SoftDebuggerType))]
  public class SoftDebuggerAppDomainsManager : IAppDomainsManager<AppDomainMirror, AssemblyMirror, ModuleMirror>
  {
    /// <summary>
    /// Keyed by the mirror's Id, not by the mirror object, so two mirrors of one domain share a
    /// single info.
    /// </summary>
    private readonly ConcurrentDictionary<long, SoftDebuggerAppDomainInfo> myAppDomains = new ConcurrentDictionary<long, SoftDebuggerAppDomainInfo>();

    public SoftDebuggerAppDomainsManager([NotNull] SoftDebuggerSession session)
    {
      Session = session;
    }

    [NotNull] public SoftDebuggerSession Session { get; }

    /// <summary>
    /// GetOrAdd may run the factory more than once when threads race, but only one info is stored,
    /// and every caller gets that stored one.
    /// </summary>
    [NotNull]
    public SoftDebuggerAppDomainInfo GetOrCreateAppDomainInfo([NotNull] AppDomainMirror appDomain) =>
      myAppDomains.GetOrAdd(appDomain.Id, _ => new SoftDebuggerAppDomainInfo(appDomain, Session));

    /// <summary>
    /// Goes through the assembly's own Domain, so the assembly is filed under the right domain even
    /// if no domain-create event has registered that domain yet.
    /// </summary>
    [NotNull]
    public SoftDebuggerAssemblyInfo GetOrCreateAssemblyInfo([NotNull] AssemblyMirror assembly) =>
      GetOrCreateAppDomainInfo(assembly.Domain).GetOrCreateAssemblyInfo(assembly);

    [NotNull]
    public SoftDebuggerModuleInfo GetOrCreateModuleInfo([NotNull] ModuleMirror module) =>
      GetOrCreateAssemblyInfo(module.Assembly).GetOrCreateModuleInfo(module);

    [CanBeNull]
    public SoftDebuggerAppDomainInfo TryGetAppDomainInfo([NotNull] AppDomainMirror appDomain) =>
      myAppDomains.TryGetValue(appDomain.Id, out var info) ? info : null;

    /// <summary>
    /// Each step stops at the first missing level and creates nothing. A module whose domain was
    /// never registered gives null.
    /// </summary>
    [CanBeNull]
    public SoftDebuggerModuleInfo TryGetModuleInfo([NotNull] ModuleMirror module) =>
      TryGetAppDomainInfo(module.Assembly.Domain)?.TryGetAssemblyInfo(module.Assembly)?.TryGetModuleInfo(module);

    [NotNull, ItemNotNull]
    public IEnumerable<SoftDebuggerAppDomainInfo> GetAllAppDomains() => myAppDomains.Values;

    /// <summary>
    /// Lazily flattens the three levels over the live concurrent collections, so an enumeration can
    /// see infos added or removed while it runs.
    /// </summary>
    public IEnumerable<SoftDebuggerModuleInfo> GetAllModuleInfos() => GetAllAppDomains().SelectMany(x => x.Assemblies).SelectMany(x => x.Modules);

    /// <summary>Forgets the domain and disposes what it holds (its modules' symbol readers).</summary>
    public bool RemoveAppDomainInfo([NotNull] AppDomainMirror appDomain)
    {
      // TryRemove hands the info to a single caller, so each removal disposes it once. An unknown
      // id returns false and disposes nothing.
      if (!myAppDomains.TryRemove(appDomain.Id, out var info))
        return false;
      info.Dispose();
      return true;
    }

    public void Clear()
    {
      // Disposes every domain info, which disposes its assemblies and modules, before the map is
      // emptied.
      foreach (var info in myAppDomains.Values)
        info.Dispose();
      myAppDomains.Clear();
    }

    /// <summary>The types of the name in the debuggee (any loaded assembly).</summary>
    [NotNull, ItemNotNull]
    public IEnumerable<TypeMirror> ForceGetTypesForName([NotNull] string typeName, bool ignoreCase, bool includeNotLoaded)
    {
      // VirtualMachine is null until the session has connected. A runtime below protocol 2.9
      // cannot be asked for types by name, so both cases give the shared empty array.
      var vm = Session.VirtualMachine;
      if (vm == null || !vm.Version.AtLeast(2, 9))
        return EmptyTypes;
      return vm.GetTypes(typeName, ignoreCase);
    }

    /// <summary>The methods of the loaded types defined in a source file, by its short name.</summary>
    [NotNull, ItemNotNull]
    public IEnumerable<MethodMirror> GetMethods([NotNull] string sourceFile) =>
      TypeMirrorUtil.GetTypes(this, ShortName.Create(sourceFile)).SelectMany(x => x.GetMethods());

    public IEnumerable<Tuple<IManagedSymbolDocument, IModuleInfo<ModuleMirror>>> GetSymbolDocumentsWithModules(IUserDebugPath path) =>
      GetSymbolDocumentsWithModules(module => module.GetDocument(path));

    public IEnumerable<Tuple<IManagedSymbolDocument, IModuleInfo<ModuleMirror>>> GetSymbolDocumentsWithModules(ISymbolUrl url) =>
      GetSymbolDocumentsWithModules(module => module.GetDocument(url));

    private IEnumerable<Tuple<IManagedSymbolDocument, IModuleInfo<ModuleMirror>>> GetSymbolDocumentsWithModules(Func<SoftDebuggerModuleInfo, IManagedSymbolDocument> getDocument)
    {
      // ToArray takes a snapshot first. getDocument may read a module's symbols, and the loop then
      // walks a fixed set instead of the live collections. Modules without a matching document are
      // skipped, and the results are yielded lazily.
      foreach (var module in GetAllModuleInfos().ToArray())
      {
        var document = getDocument(module);
        if (document != null)
          yield return Tuple.Create(document, (IModuleInfo<ModuleMirror>) module);
      }
    }

    [CanBeNull]
    public SoftDebuggerAssemblyInfo TryGetAssemblyInfo([NotNull] AssemblyMirror assembly) =>
      TryGetAppDomainInfo(assembly.Domain)?.TryGetAssemblyInfo(assembly);

    /// <summary>
    /// The explicit interface members below only widen the typed results to the generic interfaces.
    /// </summary>
    IDebuggerSession IAppDomainsManager<AppDomainMirror, AssemblyMirror, ModuleMirror>.Session => Session;

    IAppDomainInfo<AppDomainMirror, AssemblyMirror, ModuleMirror> IAppDomainsManager<AppDomainMirror, AssemblyMirror, ModuleMirror>.GetOrCreateAppDomainInfo(AppDomainMirror appDomain) =>
      GetOrCreateAppDomainInfo(appDomain);

    IAssemblyInfo<AssemblyMirror, ModuleMirror> IAppDomainsManager<AppDomainMirror, AssemblyMirror, ModuleMirror>.GetOrCreateAssemblyInfo(AssemblyMirror assembly) =>
      GetOrCreateAssemblyInfo(assembly);

    IModuleInfo<ModuleMirror> IAppDomainsManager<AppDomainMirror, AssemblyMirror, ModuleMirror>.GetOrCreateModuleInfo(ModuleMirror module) =>
      GetOrCreateModuleInfo(module);

    IAssemblyInfo<AssemblyMirror, ModuleMirror> IAppDomainsManager<AppDomainMirror, AssemblyMirror, ModuleMirror>.TryGetAssemblyInfo(AssemblyMirror assembly) =>
      TryGetAssemblyInfo(assembly);

    IEnumerable<IAppDomainInfo<AppDomainMirror, AssemblyMirror, ModuleMirror>> IAppDomainsManager<AppDomainMirror, AssemblyMirror, ModuleMirror>.GetAllAppDomains() =>
      GetAllAppDomains();

    IAppDomainInfo<AppDomainMirror, AssemblyMirror, ModuleMirror> IAppDomainsManager<AppDomainMirror, AssemblyMirror, ModuleMirror>.TryGetAppDomainInfo(AppDomainMirror appDomain) =>
      TryGetAppDomainInfo(appDomain);

    IModuleInfo<ModuleMirror> IAppDomainsManager<AppDomainMirror, AssemblyMirror, ModuleMirror>.TryGetModuleInfo(ModuleMirror module) =>
      TryGetModuleInfo(module);

    /// <summary>
    /// One shared empty result, so the type lookup allocates nothing when it cannot query the
    /// runtime.
    /// </summary>
    private static readonly TypeMirror[] EmptyTypes = new TypeMirror[0];
  }
}
