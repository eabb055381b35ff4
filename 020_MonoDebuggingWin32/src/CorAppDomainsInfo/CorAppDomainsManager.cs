/*
 * Keeps a session's cache of app domains, keyed by app domain ID. Each app domain info holds its
 * assemblies, and each assembly info holds its modules. A lookup climbs from a module to its
 * assembly and then to its app domain. GetOrCreate calls create any missing level on the way.
 * TryGet calls create nothing and return null at the first level that is missing. The explicit
 * interface members forward to the public ones. The symbol-document queries scan every module and
 * keep only those whose symbols match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.PathResolution;
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client;
using Mono.Debugging.Client.AppDomainsInfo;
using Mono.Debugging.Win32.Utils;

namespace Mono.Debugging.Win32.CorAppDomainsInfo
{
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  public class CorAppDomainsManager : 
    ObjectInfoHolder<uint, ICorDebugAppDomain, CorAppDomainInfo>,
    IAppDomainsManager<ICorDebugAppDomain, ICorDebugAssembly, ICorDebugModule>
  {
    public CorDebuggerSession Session { get; }

    IDebuggerSession IAppDomainsManager<ICorDebugAppDomain, ICorDebugAssembly, ICorDebugModule>.Session => Session;

    public CorAppDomainsManager(Lifetime lifetime, [NotNull] CorDebuggerSession session) : base(lifetime)
    {
      Session = session;
    }

    [NotNull]
    public CorAppDomainInfo GetOrCreateAppDomainInfo([NotNull] ICorDebugAppDomain appDomain)
    {
      return GetOrCreateObjectInfo(appDomain);
    }

    [NotNull]
    public CorAssemblyInfo GetOrCreateAssemblyInfo([NotNull] ICorDebugAssembly assembly)
    {
      // The assembly info lives inside its app domain info, so the app domain entry is found or
      // created first.
      ICorDebugAppDomain appDomain = assembly.GetAppDomain();

      CorAppDomainInfo corAppDomainInfo = GetOrCreateAppDomainInfo(appDomain);
      return corAppDomainInfo.GetOrCreateAssemblyInfo(assembly);
    }

    [NotNull]
    public CorModuleInfo GetOrCreateModuleInfo([NotNull] ICorDebugModule module)
    {
      ICorDebugAssembly assembly = module.GetAssembly();
      // Same chain one level up: the module's assembly, and that assembly's app domain, are
      // created first if missing.
      CorAssemblyInfo corAssemblyInfo = GetOrCreateAssemblyInfo(assembly);

      return corAssemblyInfo.GetOrCreateModuleInfo(module);
    }

    [CanBeNull]
    public CorAppDomainInfo TryGetAppDomainInfo([NotNull] ICorDebugAppDomain appDomain)
    {
      return TryGetObjectInfo(appDomain);
    }

    [CanBeNull]
    public CorAssemblyInfo TryGetAssemblyInfo([NotNull] ICorDebugAssembly assembly)
    {
      ICorDebugAppDomain appDomain = assembly.GetAppDomain();

      // A missing app domain or assembly entry yields null; nothing is created on this path.
      return
        TryGetAppDomainInfo(appDomain)
          ?.TryGetAssemblyInfo(assembly);
    }

    [CanBeNull]
    public CorModuleInfo TryGetModuleInfo([NotNull] ICorDebugModule module)
    {
      ICorDebugAssembly assembly = module.GetAssembly();

      // Null if the app domain, assembly or module entry is missing.
      return
        TryGetAssemblyInfo(assembly)
          ?.TryGetModuleInfo(module);
    }

    [NotNull]
    public IEnumerable<CorAppDomainInfo> GetAllAppDomains()
    {
      return GetAllObjectsInfo();
    }

    public bool RemoveAppDomianInfo([NotNull] ICorDebugAppDomain appDomain)
    {
      return RemoveObjectInfo(appDomain);
    }

    IAppDomainInfo<ICorDebugAppDomain, ICorDebugAssembly, ICorDebugModule>
      IAppDomainsManager<ICorDebugAppDomain, ICorDebugAssembly, ICorDebugModule>.GetOrCreateAppDomainInfo(
        ICorDebugAppDomain appDomain)
    {
      return GetOrCreateAppDomainInfo(appDomain);
    }

    IAssemblyInfo<ICorDebugAssembly, ICorDebugModule> 
      IAppDomainsManager<ICorDebugAppDomain, ICorDebugAssembly, ICorDebugModule>.GetOrCreateAssemblyInfo(
        ICorDebugAssembly assembly)
    {
      return GetOrCreateAssemblyInfo(assembly);
    }

    IModuleInfo<ICorDebugModule> IAppDomainsManager<ICorDebugAppDomain, ICorDebugAssembly, ICorDebugModule>.GetOrCreateModuleInfo(
      ICorDebugModule module)
    {
      return GetOrCreateModuleInfo(module);
    }

    IAppDomainInfo<ICorDebugAppDomain, ICorDebugAssembly, ICorDebugModule>
      IAppDomainsManager<ICorDebugAppDomain, ICorDebugAssembly, ICorDebugModule>.TryGetAppDomainInfo(
        ICorDebugAppDomain appDomain)
    {
      // Calls the base lookup directly; the result is the same as TryGetAppDomainInfo.
      return TryGetObjectInfo(appDomain);
    }

    IAssemblyInfo<ICorDebugAssembly, ICorDebugModule> IAppDomainsManager<ICorDebugAppDomain, ICorDebugAssembly, ICorDebugModule>.TryGetAssemblyInfo(
      ICorDebugAssembly assembly)
    {
      return TryGetAssemblyInfo(assembly);
    }

    IModuleInfo<ICorDebugModule> IAppDomainsManager<ICorDebugAppDomain, ICorDebugAssembly, ICorDebugModule>.TryGetModuleInfo(
      ICorDebugModule module)
    {
      return TryGetModuleInfo(module);
    }

    IEnumerable<IAppDomainInfo<ICorDebugAppDomain, ICorDebugAssembly, ICorDebugModule>>
      IAppDomainsManager<ICorDebugAppDomain, ICorDebugAssembly, ICorDebugModule>.GetAllAppDomains()
    {
      return GetAllObjectsInfo();
    }

    bool IAppDomainsManager<ICorDebugAppDomain, ICorDebugAssembly, ICorDebugModule>.RemoveAppDomainInfo(ICorDebugAppDomain appDomain)
    {
      return RemoveObjectInfo(appDomain);
    }

    /// <summary>
    /// Keyed by the app domain ID, so two wrapper objects that report the same ID share one entry.
    /// </summary>
    protected override uint GetKey(ICorDebugAppDomain appDomain)
    {
      return appDomain.GetID();
    }

    /// <summary>
    /// The lifetime comes from the base holder and ends the app domain info's resources with it.
    /// </summary>
    protected override CorAppDomainInfo CreateObjectInfo(Lifetime lifetime, ICorDebugAppDomain appDomain)
    {
      return new CorAppDomainInfo(lifetime, appDomain, Session);
    }

    /// <summary>
    /// Every loaded module whose symbols hold a document for the path, with that document.
    /// </summary>
    public IEnumerable<Tuple<IManagedSymbolDocument, IModuleInfo<ICorDebugModule>>> GetSymbolDocumentsWithModules(IUserDebugPath path) =>
      this.GetAllModules().Select(x => Tuple.Create(x.Reader?.GetDocument(path), (IModuleInfo<ICorDebugModule>) x)).Where(x => x.Item1 != null).ToList();

    /// <summary>
    /// For each module, takes the first symbol document whose OriginUrl equals the url's. Modules
    /// without a reader or a match are dropped, and ToList returns a snapshot taken at call time.
    /// </summary>
    public IEnumerable<Tuple<IManagedSymbolDocument, IModuleInfo<ICorDebugModule>>> GetSymbolDocumentsWithModules(ISymbolUrl url) =>
      this.GetAllModules().Select(x => Tuple.Create(x.Reader?.GetDocuments().FirstOrDefault(document => document.Url?.OriginUrl == url.OriginUrl),
        (IModuleInfo<ICorDebugModule>) x)).Where(x => x.Item1 != null).ToList();
  }
}
