/*
 * Tracks what the debugger knows about one app domain: info objects per assembly, created on
 * demand and keyed by the assembly interface itself, and per-module info reached through them.
 * Module lookups first resolve the module's owning assembly and then ask that assembly's info, so
 * module state always lives under its assembly. Each assembly info made here reports back when it
 * sees the core library module, and the latest report becomes CorLib. The explicit interface
 * members forward to the public typed methods.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.UI.Interop;
using JetBrains.Util;
using JetBrains.Util.Logging;
using Mono.Debugging.Client;
using Mono.Debugging.Client.AppDomainsInfo;

namespace Mono.Debugging.Win32.CorAppDomainsInfo
{
  public class CorAppDomainInfo : ObjectInfoHolder<ICorDebugAssembly, ICorDebugAssembly, CorAssemblyInfo>,
    IAppDomainInfo<ICorDebugAppDomain, ICorDebugAssembly, ICorDebugModule>, IDisposable
  {
    public CorAppDomainInfo([NotNull] ICorDebugAppDomain appDomain, [NotNull] CorDebuggerSession session)
    {
      Session = session;
      AppDomain = appDomain;
    }

    public CorDebuggerSession Session { get; }
    public ICorDebugAppDomain AppDomain { get; }
    /// <summary>
    /// Stays null until an assembly info created in CreateObjectInfo raises CorLibLoaded; it is set
    /// only in OnCorLibLoaded.
    /// </summary>
    public IModuleInfo<ICorDebugModule> CorLib { get; private set; }

    IDebuggerSession IAppDomainInfo<ICorDebugAppDomain, ICorDebugAssembly, ICorDebugModule>.Session => Session;

    IAssemblyInfo<ICorDebugAssembly, ICorDebugModule> IAppDomainInfo<ICorDebugAppDomain, ICorDebugAssembly, ICorDebugModule>.GetOrCreateAssemblyInfo(ICorDebugAssembly assembly)
    {
      return GetOrCreateAssemblyInfo(assembly);
    }

    [NotNull]
    public CorAssemblyInfo GetOrCreateAssemblyInfo(
      [NotNull] ICorDebugAssembly assembly)
    {
      return base.GetOrCreateObjectInfo(assembly);
    }

    IModuleInfo<ICorDebugModule> IAppDomainInfo<ICorDebugAppDomain, ICorDebugAssembly, ICorDebugModule>.GetOrCreateModuleInfo(ICorDebugModule module)
    {
      return GetOrCreateModuleInfo(module);
    }

    [NotNull]
    public CorModuleInfo GetOrCreateModuleInfo([NotNull] ICorDebugModule module)
    {
      // Because the assembly entry is created when missing, asking for any module also registers
      // its owning assembly.
      var assembly = module.GetAssembly();
      var assemblyInfo = GetOrCreateAssemblyInfo(assembly);

      return assemblyInfo.GetOrCreateModuleInfo(module);
    }

    IAssemblyInfo<ICorDebugAssembly, ICorDebugModule> IAppDomainInfo<ICorDebugAppDomain, ICorDebugAssembly, ICorDebugModule>.TryGetAssemblyInfo(ICorDebugAssembly assembly)
    {
      return TryGetAssemblyInfo(assembly);
    }

    [CanBeNull]
    public CorAssemblyInfo TryGetAssemblyInfo(
      [NotNull] ICorDebugAssembly assembly)
    {
      return base.TryGetObjectInfo(assembly);
    }

    IModuleInfo<ICorDebugModule> IAppDomainInfo<ICorDebugAppDomain, ICorDebugAssembly, ICorDebugModule>.TryGetModuleInfo(ICorDebugModule module)
    {
      return TryGetModuleInfo(module);
    }

    [CanBeNull]
    public CorModuleInfo TryGetModuleInfo([NotNull] ICorDebugModule module)
    {
      // Nothing is created here: if the owning assembly has no entry, null is returned without
      // looking at its modules.
      var assembly = module.GetAssembly();
      var assemblyInfo = TryGetAssemblyInfo(assembly);
      if (assemblyInfo == null)
        return null;

      return assemblyInfo.TryGetModuleInfo(module);
    }

    IEnumerable<IAssemblyInfo<ICorDebugAssembly, ICorDebugModule>> IAppDomainInfo<ICorDebugAppDomain, ICorDebugAssembly, ICorDebugModule>.
      GetAllAssemblies()
    {
      return base.GetAllObjectsInfo();
    }

    [NotNull]
    public IEnumerable<CorAssemblyInfo> GetAllAssemblies()
    {
      return base.GetAllObjectsInfo();
    }

    bool IAppDomainInfo<ICorDebugAppDomain, ICorDebugAssembly, ICorDebugModule>.RemoveAssemblyInfo(ICorDebugAssembly assembly)
    {
      return RemoveAssemblyInfo(assembly);
    }

    public bool RemoveAssemblyInfo([NotNull] ICorDebugAssembly assembly)
    {
      return base.RemoveObjectInfo(assembly);
    }

    protected override ICorDebugAssembly GetKey(ICorDebugAssembly obj)
    {
      // The assembly COM object is its own key, so a lookup finds an entry only for an assembly
      // object that the base holder treats as equal.
      return obj;
    }

    protected override CorAssemblyInfo CreateObjectInfo(
      ICorDebugAssembly assembly)
    {
      var assemblyInfo = new CorAssemblyInfo(Session, assembly);
      // Subscribing at creation lets every assembly entry made through this method update this
      // domain's CorLib.
      assemblyInfo.CorLibLoaded += OnCorLibLoaded;

      return assemblyInfo;
    }

    private void OnCorLibLoaded(IModuleInfo<ICorDebugModule> moduleInfo)
    {
      // Only a module flagged IsCorLib may be reported; anything else throws.
      if (!moduleInfo.IsCorLib)
      {
        throw new ArgumentException();
      }

      // A second report does not fail: it logs a warning naming the domain and then overwrites the
      // earlier module.
      if (CorLib != null)
      {
        Session.Logger.Warn("CorLib for " + AppDomain.GetName() + " already loaded");
      }

      CorLib = moduleInfo;
    }
  }
}
