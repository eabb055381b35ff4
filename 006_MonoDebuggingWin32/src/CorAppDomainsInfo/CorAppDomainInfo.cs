/*
 * Keeps the assembly info objects of one debuggee app domain, keyed by the ICorDebugAssembly
 * itself, and uses the inherited ObjectInfoHolder storage. Module lookups always go through the
 * owning assembly: the module's assembly is resolved first, and that assembly info is asked for
 * the module. Every assembly info created through CreateObjectInfo gets its CorLibLoaded event
 * wired to OnCorLibLoaded, which records the domain's CorLib module. The explicit interface
 * members forward to the typed public methods or to the base storage calls.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Lifetimes;
using JetBrains.Util;
using Mono.Debugging.Client;
using Mono.Debugging.Client.AppDomainsInfo;

namespace Mono.Debugging.Win32.CorAppDomainsInfo
{
  public class CorAppDomainInfo : ObjectInfoHolder<ICorDebugAssembly, ICorDebugAssembly, CorAssemblyInfo>,
    IAppDomainInfo<ICorDebugAppDomain, ICorDebugAssembly, ICorDebugModule>
  {
    public Lifetime Lifetime { get; }
    public CorDebuggerSession Session { get; }
    public ICorDebugAppDomain AppDomain { get; }
    /// <summary>
    /// Null until some assembly of this domain raises CorLibLoaded; OnCorLibLoaded is the only
    /// writer.
    /// </summary>
    public IModuleInfo<ICorDebugModule> CorLib { get; private set; }

    IDebuggerSession
      IAppDomainInfo<ICorDebugAppDomain, ICorDebugAssembly, ICorDebugModule>.
      Session => Session;

    public CorAppDomainInfo(Lifetime lifetime,
      [NotNull] ICorDebugAppDomain appDomain,
      [NotNull] CorDebuggerSession session) : base(lifetime)
    {
      Lifetime = lifetime;
      Session = session;
      AppDomain = appDomain;
    }

    [NotNull]
    public CorAssemblyInfo GetOrCreateAssemblyInfo([NotNull] ICorDebugAssembly assembly)
    {
      return GetOrCreateObjectInfo(assembly);
    }

    [NotNull]
    public CorModuleInfo GetOrCreateModuleInfo([NotNull] ICorDebugModule module)
    {
      // Creates the assembly entry too if it is missing, so the module entry always has an owning
      // assembly entry.
      return GetOrCreateAssemblyInfo(module.GetAssembly()).GetOrCreateModuleInfo(module);
    }

    [CanBeNull]
    public CorAssemblyInfo TryGetAssemblyInfo([NotNull] ICorDebugAssembly assembly)
    {
      return TryGetObjectInfo(assembly);
    }

    [CanBeNull]
    public CorModuleInfo TryGetModuleInfo([NotNull] ICorDebugModule module)
    {
      // Unlike the GetOrCreate variant, this creates nothing and returns null when the assembly
      // has no entry yet.
      return TryGetAssemblyInfo(module.GetAssembly())?.TryGetModuleInfo(module);
    }

    [NotNull]
    public IEnumerable<CorAssemblyInfo> GetAllAssemblies()
    {
      return GetAllObjectsInfo();
    }

    public bool RemoveAssemblyInfo([NotNull] ICorDebugAssembly assembly)
    {
      return RemoveObjectInfo(assembly);
    }

    IAssemblyInfo<ICorDebugAssembly, ICorDebugModule>
      IAppDomainInfo<ICorDebugAppDomain, ICorDebugAssembly, ICorDebugModule>.
      GetOrCreateAssemblyInfo(ICorDebugAssembly assembly) => GetOrCreateAssemblyInfo(assembly);

    IModuleInfo<ICorDebugModule>
      IAppDomainInfo<ICorDebugAppDomain, ICorDebugAssembly, ICorDebugModule>.
      GetOrCreateModuleInfo(ICorDebugModule module) => GetOrCreateModuleInfo(module);

    IAssemblyInfo<ICorDebugAssembly, ICorDebugModule>
      IAppDomainInfo<ICorDebugAppDomain, ICorDebugAssembly, ICorDebugModule
      >.TryGetAssemblyInfo(ICorDebugAssembly assembly) => TryGetObjectInfo(assembly);

    IModuleInfo<ICorDebugModule>
      IAppDomainInfo<ICorDebugAppDomain, ICorDebugAssembly, ICorDebugModule>.
      TryGetModuleInfo(ICorDebugModule module) => TryGetModuleInfo(module);

    IEnumerable<IAssemblyInfo<ICorDebugAssembly, ICorDebugModule>>
      IAppDomainInfo<ICorDebugAppDomain, ICorDebugAssembly, ICorDebugModule
      >.GetAllAssemblies() => GetAllObjectsInfo();

    bool IAppDomainInfo<ICorDebugAppDomain, ICorDebugAssembly, ICorDebugModule
    >.RemoveAssemblyInfo(ICorDebugAssembly assembly) => RemoveObjectInfo(assembly);

    /// <summary>
    /// The key and the stored object are the same assembly object, so both generic type arguments
    /// are ICorDebugAssembly.
    /// </summary>
    protected override ICorDebugAssembly GetKey(ICorDebugAssembly obj)
    {
      return obj;
    }

    protected override CorAssemblyInfo CreateObjectInfo(Lifetime lifetime,
      ICorDebugAssembly assembly)
    {
      var result = new CorAssemblyInfo(lifetime, Session, assembly);
      // This subscription is what lets a corlib load in any assembly of this domain update CorLib.
      result.CorLibLoaded += OnCorLibLoaded;
      return result;
    }

    private void OnCorLibLoaded(IModuleInfo<ICorDebugModule> moduleInfo)
    {
      // A module reported through CorLibLoaded must be the corlib; any other module is rejected
      // with ArgumentException.
      if (!moduleInfo.IsCorLib)
        throw new ArgumentException();

      // A second corlib load is not refused: a warning is logged and the later module replaces the
      // earlier one.
      if (CorLib != null)
        Session.Logger.Warn(
          "CorLib for " + AppDomain.GetName() + " already loaded");
      CorLib = moduleInfo;
    }
  }
}
