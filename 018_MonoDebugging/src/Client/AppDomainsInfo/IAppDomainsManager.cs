using System;
using System.Collections.Generic;
using System.Linq;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.MetadataAndPdb;
using Debugger.Common.PathResolution;
using JetBrains.Annotations;
using JetBrains.Lifetimes;

namespace Mono.Debugging.Client.AppDomainsInfo
{
  /// <summary>
  /// A module loaded in the debuggee, with its symbols and metadata.
  /// </summary>
  public interface IModuleInfo
  {
    Guid Mvid { get; }
    [CanBeNull] string NameWithAppDomainId { get; }
    bool IsCorLib { get; }
    [CanBeNull] IManagedSymbolReader Reader { get; set; }
    [CanBeNull] DebuggerModuleMetadata Metadata { get; }
  }

  public interface IModuleInfo<out TModule> : IModuleInfo
  {
    [NotNull] IDebuggerSession Session { get; }
    [NotNull] TModule Module { get; }

    /// <summary>Ends when the module is unloaded.</summary>
    Lifetime Lifetime { get; }
  }

  /// <summary>An assembly loaded in an application domain, with its modules.</summary>
  public interface IAssemblyInfo<out TAssembly, TModule>
  {
    [NotNull] IDebuggerSession Session { get; }
    [NotNull] TAssembly Assembly { get; }
    [CanBeNull] MetadataReferenceForRoslyn MetadataReferenceForRoslyn { get; }

    [NotNull] IModuleInfo<TModule> GetOrCreateModuleInfo([NotNull] TModule module);
    [CanBeNull] IModuleInfo<TModule> TryGetModuleInfo([NotNull] TModule module);
    [NotNull, ItemNotNull] IEnumerable<IModuleInfo<TModule>> GetAllModules();
    bool RemoveModuleInfo([NotNull] TModule module);
  }

  /// <summary>An application domain of the debuggee, with its assemblies.</summary>
  public interface IAppDomainInfo<out TAppDomain, TAssembly, TModule> : IDisposable
  {
    [NotNull] IDebuggerSession Session { get; }
    [NotNull] TAppDomain AppDomain { get; }

    /// <summary>The runtime's core library in this domain; null until it is loaded.</summary>
    [CanBeNull] IModuleInfo<TModule> CorLib { get; }

    [NotNull] IAssemblyInfo<TAssembly, TModule> GetOrCreateAssemblyInfo([NotNull] TAssembly assembly);
    [NotNull] IModuleInfo<TModule> GetOrCreateModuleInfo([NotNull] TModule module);
    [CanBeNull] IAssemblyInfo<TAssembly, TModule> TryGetAssemblyInfo([NotNull] TAssembly assembly);
    [CanBeNull] IModuleInfo<TModule> TryGetModuleInfo([NotNull] TModule module);
    [NotNull, ItemNotNull] IEnumerable<IAssemblyInfo<TAssembly, TModule>> GetAllAssemblies();
    bool RemoveAssemblyInfo([NotNull] TAssembly assembly);
  }

  /// <summary>
  /// The modules of the debuggee by the symbol documents they hold.
  /// </summary>
  public interface IAppDomainsManager<TModule>
  {
    [NotNull, ItemNotNull]
    IEnumerable<Tuple<IManagedSymbolDocument, IModuleInfo<TModule>>> GetSymbolDocumentsWithModules([NotNull] IUserDebugPath path);

    [NotNull, ItemNotNull]
    IEnumerable<Tuple<IManagedSymbolDocument, IModuleInfo<TModule>>> GetSymbolDocumentsWithModules([NotNull] ISymbolUrl url);
  }

  /// <summary>
  /// The debuggee's application domains, their assemblies and modules.
  /// </summary>
  public interface IAppDomainsManager<TAppDomain, TAssembly, TModule> : IAppDomainsManager<TModule>
  {
    [NotNull] IDebuggerSession Session { get; }

    [NotNull] IAppDomainInfo<TAppDomain, TAssembly, TModule> GetOrCreateAppDomainInfo([NotNull] TAppDomain appDomain);
    [NotNull] IAssemblyInfo<TAssembly, TModule> GetOrCreateAssemblyInfo([NotNull] TAssembly assembly);
    [NotNull] IModuleInfo<TModule> GetOrCreateModuleInfo([NotNull] TModule module);
    [CanBeNull] IAppDomainInfo<TAppDomain, TAssembly, TModule> TryGetAppDomainInfo([NotNull] TAppDomain appDomain);
    [CanBeNull] IAssemblyInfo<TAssembly, TModule> TryGetAssemblyInfo([NotNull] TAssembly assembly);
    [CanBeNull] IModuleInfo<TModule> TryGetModuleInfo([NotNull] TModule module);
    [NotNull, ItemNotNull] IEnumerable<IAppDomainInfo<TAppDomain, TAssembly, TModule>> GetAllAppDomains();
    bool RemoveAppDomainInfo([NotNull] TAppDomain appDomain);
  }

  public static class ModuleInfoEx
  {
    /// <summary>The module's symbol document for the user's file; null without symbols or such a document.</summary>
    [CanBeNull]
    public static IManagedSymbolDocument GetDocument([NotNull] this IModuleInfo moduleInfo, [NotNull] IUserDebugPath path) =>
      moduleInfo.Reader?.GetDocument(path);

    /// <summary>The module's symbol document with this url (as the symbols record it, compared ignoring case).</summary>
    [CanBeNull]
    public static IManagedSymbolDocument GetDocument([NotNull] this IModuleInfo moduleInfo, [NotNull] ISymbolUrl url) =>
      moduleInfo.Reader?.GetDocuments().FirstOrDefault(x => string.Equals(x.Url?.OriginUrl, url.OriginUrl, StringComparison.OrdinalIgnoreCase));
  }
}
