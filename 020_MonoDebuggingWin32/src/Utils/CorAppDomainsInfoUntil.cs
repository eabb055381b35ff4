/*
 * Extension methods that walk the three-level cache of app domain, assembly and module records
 * held by CorAppDomainsManager. Each one resolves a debuggee assembly or module to its record by
 * first resolving its owning app domain and then its assembly. The GetOrCreate variants fill in
 * missing levels on the way down. The TryGet variants stop with null at the first missing level,
 * and the Remove variants return false when the parent record is absent. The GetAll variants
 * flatten the hierarchy with deferred SelectMany calls, so each enumeration reads the records
 * present at that moment.
 */
#nullable enable
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using Mono.Debugging.Win32.CorAppDomainsInfo;

namespace Mono.Debugging.Win32.Utils
{
  public static class CorAppDomainsInfoUntil
  {
    [NotNull]
    public static CorAssemblyInfo GetOrCreateAssemblyInfo([NotNull] this CorAppDomainsManager manager,
      [NotNull] ICorDebugAssembly assembly)
    {
      // The app domain record is obtained or created first, then the assembly record is obtained
      // or created under it.
      var di = manager.GetOrCreateAppDomainInfo(assembly.GetAppDomain());
      return di.GetOrCreateAssemblyInfo(assembly);
    }

    [NotNull]
    public static CorModuleInfo GetOrCreateModuleInfo([NotNull] this CorAppDomainsManager manager,
      [NotNull] ICorDebugModule module)
    {
      // Chains through the assembly overload, so a module from a domain not yet seen creates the
      // domain, assembly and module records in one call.
      var ai = manager.GetOrCreateAssemblyInfo(module.GetAssembly());
      return ai.GetOrCreateModuleInfo(module);
    }

    [NotNull]
    public static CorModuleInfo GetOrCreateModuleInfo([NotNull] this CorAppDomainInfo appDomainInfo,
      [NotNull] ICorDebugModule module)
    {
      // Starts from a domain record the caller already holds; the module's assembly is looked up
      // under that record only, and nothing here checks that the module belongs to it.
      var ai = appDomainInfo.GetOrCreateAssemblyInfo(module.GetAssembly());
      return ai.GetOrCreateModuleInfo(module);
    }

    [CanBeNull]
    public static CorAssemblyInfo TryGetAssemblyInfo([NotNull] this CorAppDomainsManager manager,
      [NotNull] ICorDebugAssembly assembly)
    {
      var adi = manager.TryGetAppDomainInfo(assembly.GetAppDomain());
      // A missing domain record yields null and nothing is created.
      return adi?.TryGetAssemblyInfo(assembly);
    }

    [CanBeNull]
    public static CorModuleInfo TryGetModuleInfo([NotNull] this CorAppDomainsManager manager,
      [NotNull] ICorDebugModule module)
    {
      // Resolves through TryGetAssemblyInfo, so null comes back if either the domain or the
      // assembly record is missing.
      var ai = manager.TryGetAssemblyInfo(module.GetAssembly());
      return ai?.TryGetModuleInfo(module);
    }

    [CanBeNull]
    public static CorModuleInfo TryGetModuleInfo([NotNull] this CorAppDomainInfo appDomainInfo,
      [NotNull] ICorDebugModule module)
    {
      var ai = appDomainInfo.TryGetAssemblyInfo(module.GetAssembly());
      return ai?.TryGetModuleInfo(module);
    }

    public static bool RemoveAssemblyInfo([NotNull] this CorAppDomainsManager manager, [NotNull] ICorDebugAssembly assembly)
    {
      var assemblyInfo = manager.TryGetAppDomainInfo(assembly.GetAppDomain());
      // False when no domain record exists, so a removal never creates records.
      return assemblyInfo != null && assemblyInfo.RemoveAssemblyInfo(assembly);
    }

    public static bool RemoveModuleInfo([NotNull] this CorAppDomainsManager manager, [NotNull] ICorDebugModule module)
    {
      var moduleInfo = manager.TryGetAssemblyInfo(module.GetAssembly());
      // Looks up, without creating, the assembly record that owns the module; if it is missing
      // there is nothing to remove and the result is false.
      return moduleInfo != null && moduleInfo.RemoveModuleInfo(module);
    }

    public static bool RemoveModuleInfo([NotNull] this CorAppDomainInfo appDomainInfo, [NotNull] ICorDebugModule module)
    {
      var moduleInfo = appDomainInfo.TryGetAssemblyInfo(module.GetAssembly());
      return moduleInfo != null && moduleInfo.RemoveModuleInfo(module);
    }

    [CanBeNull]
    public static CorModuleInfo GetCorLibModule([NotNull] this CorAppDomainInfo appDomainInfo)
    {
      // Searches every module of every assembly in the domain and returns the first flagged as the
      // core library, or null when none is.
      return appDomainInfo.GetAllModules().FirstOrDefault(x => x.IsCorLib);
    }

    [NotNull]
    public static System.Collections.Generic.IEnumerable<CorModuleInfo> GetAllModules([NotNull] this CorAppDomainInfo appDomainInfo)
    {
      return appDomainInfo.GetAllAssemblies().SelectMany(x => x.GetAllModules());
    }
    
    [NotNull]
    public static System.Collections.Generic.IEnumerable<CorAssemblyInfo> GetAllAssemblies([NotNull] this CorAppDomainsManager manager)
    {
      // Deferred: the domains are enumerated only when the result is iterated.
      return manager.GetAllAppDomains().SelectMany(x => x.GetAllAssemblies());
    }
    
    [NotNull]
    public static System.Collections.Generic.IEnumerable<CorModuleInfo> GetAllModules([NotNull] this CorAppDomainsManager manager)
    {
      // Flattens domains to assemblies to modules.
      return manager.GetAllAssemblies().SelectMany(x => x.GetAllModules());
    }
  }
}
