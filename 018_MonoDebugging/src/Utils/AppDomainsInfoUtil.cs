/*
 * Extension helpers that flatten the app-domain model (manager → app domains → assemblies →
 * modules) with LINQ and look up modules, corlib modules, Roslyn metadata references and symbol
 * documents. The manager-level module and corlib queries start from GetAllAppDomains, and every
 * lookup by MVID goes through the per-domain GetModuleForMvid. Both symbol-manager helpers pick
 * their lookup key the same way: the symbol URL when the manager has one, otherwise the best
 * resolved user path. The sequences are built with deferred LINQ operators, so they are enumerated
 * against the domain state at the time they are iterated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.PathResolution;
using JetBrains.Annotations;
using JetBrains.Metadata.Utils.References;
using JetBrains.Util;
using Microsoft.CodeAnalysis;
using Mono.Debugging.Client.AppDomainsInfo;

namespace Mono.Debugging.Utils
{
    public static class AppDomainsInfoUtil
    {
        /// <summary>
        /// Get all assemblies in all app domains
        /// </summary>
        [NotNull]
        public static IEnumerable<IAssemblyInfo<TAssembly, TModule>> GetAllAssemblies<TAppDomain, TAssembly, TModule>(
            [NotNull] this IAppDomainsManager<TAppDomain, TAssembly, TModule> manager)
        {
            // Assemblies from every domain are concatenated in domain order, so an assembly loaded
            // into two domains shows up once per domain.
            return manager.GetAllAppDomains().SelectMany(x => x.GetAllAssemblies());
        }

        /// <summary>
        /// Returns all modules in all app domains
        /// </summary>
        [NotNull]
        public static IEnumerable<IModuleInfo<TModule>> GetAllModules<TAppDomain, TAssembly, TModule>(
            [NotNull] this IAppDomainsManager<TAppDomain, TAssembly, TModule> manager)
        {
            // Goes through the manager-level GetAllAssemblies above, so modules are flattened
            // across every domain and every assembly.
            return manager.GetAllAssemblies().SelectMany(x => x.GetAllModules());
        }

        /// <summary>
        /// Returns all modules in the <paramref name="appDomainInfo"/>.
        /// </summary>
        [NotNull]
        public static IEnumerable<IModuleInfo<TModule>> GetAllModules<TAppDomain, TAssembly, TModule>(
            [NotNull] this IAppDomainInfo<TAppDomain, TAssembly, TModule> appDomainInfo)
        {
            return appDomainInfo.GetAllAssemblies().SelectMany(x => x.GetAllModules());
        }

        [NotNull, ItemNotNull]
        public static IEnumerable<Tuple<IManagedSymbolDocument, IModuleInfo<TModule>>>
            GetSymbolDocumentsWithModules<TModule>(
                this IVirtualPathSymbolManager symbolManager,
                IAppDomainsManager<TModule> appDomainsManager)
        {
            // A symbol URL takes precedence; the resolved user path is only the fallback when no
            // URL is available.
            var symbolUrl = symbolManager.TryGetSymbolUrl();
            if (symbolUrl == null)
                return appDomainsManager.GetSymbolDocumentsWithModules(symbolManager.ResolveBestUserPath());
            // The cast selects the overload that takes an ISymbolUrl rather than a path.
            return appDomainsManager.GetSymbolDocumentsWithModules((ISymbolUrl) symbolUrl);
        }

        /// <summary>
        /// Return first 'CorLib' module.
        /// </summary>
        [CanBeNull]
        public static IModuleInfo<TModule> GetCorLibModule<TAppDomain, TAssembly, TModule>([NotNull] this IAppDomainsManager<TAppDomain, TAssembly, TModule> manager)
        {
            // Yields null when no app domain has a CorLib module.
            return manager.GetAllCorLibModules().FirstOrDefault();
        }

        /// <summary>
        /// Return 'CorLib' modules, for every app domain.
        /// </summary>
        [NotNull]
        public static IEnumerable<IModuleInfo<TModule>> GetAllCorLibModules<TAppDomain, TAssembly, TModule>(
            [NotNull] this IAppDomainsManager<TAppDomain, TAssembly, TModule> manager)
        {
            // Domains whose CorLib is still null are skipped, so the result can have fewer items
            // than there are domains.
            return manager.GetAllAppDomains().SelectNotNull(x => x.CorLib);
        }

        [NotNull, ItemNotNull]
        public static IEnumerable<MetadataReferenceForRoslyn> GetMetadataReferencesForRoslyn<TAppDomain, TAssembly, TModule>(
            [NotNull] this IAppDomainInfo<TAppDomain, TAssembly, TModule> appDomainInfo)
        {
            // Assemblies without a Roslyn metadata reference are dropped instead of being passed
            // on as null.
            return appDomainInfo.GetAllAssemblies().Select(x => x.MetadataReferenceForRoslyn).WhereNotNull();
        }

        [NotNull, ItemNotNull]
        public static IEnumerable<MetadataReferenceForRoslyn> GetMetadataReferencesForRoslyn<TAppDomain, TAssembly, TModule>(
            [NotNull] this IAppDomainsManager<TAppDomain, TAssembly, TModule> manager,
            [NotNull] TAppDomain appDomain)
        {
            // An app domain the manager does not know gives an empty array instead of null,
            // keeping the ItemNotNull/NotNull contract.
            return manager.TryGetAppDomainInfo(appDomain)?.GetMetadataReferencesForRoslyn() ?? EmptyArray<MetadataReferenceForRoslyn>.Instance;
        }

        /// <summary>
        /// Among all modules in all app domains, returns the ones whose MVID is equal to given one.
        /// </summary>
        [NotNull]
        public static IEnumerable<IModuleInfo<TModule>> GetModulesForMvid<TAppDomain, TAssembly, TModule>(
            [NotNull] this IAppDomainsManager<TAppDomain, TAssembly, TModule> manager, Guid mvid)
        {
            // An empty MVID is rejected up front; GetModuleForMvid checks it again per domain.
            if (mvid == Guid.Empty) throw new ArgumentException();
            // Each domain contributes at most one module, and domains without a match are skipped.
            // For example, with three domains and the module loaded into two of them, two modules
            // are returned.
            return manager.GetAllAppDomains().SelectNotNull(x => x.GetModuleForMvid(mvid));
        }

        /// <summary>
        /// Returns module in <paramref name="appDomainInfo"/> whose MVID is equal to given one.
        /// </summary>
        [CanBeNull]
        public static IModuleInfo<TModule>
            GetModuleForMvid<TAppDomain, TAssembly, TModule>(
                [NotNull] this IAppDomainInfo<TAppDomain, TAssembly, TModule> appDomainInfo,
                Guid mvid)
        {
            // Guid.Empty cannot identify a module, so it is rejected instead of matching some
            // module whose Mvid happens to be empty.
            if (mvid == Guid.Empty) throw new ArgumentException("mvid is Empty");
            // The first matching module wins; any later module with the same MVID in this domain
            // is ignored.
            return appDomainInfo.GetAllModules().FirstOrDefault(x => x.Mvid == mvid);
        }

        /// <summary>
        /// Returns document for module.
        /// </summary>
        [CanBeNull]
        public static IManagedSymbolDocument TryGetDocumentForModule(
            [NotNull] this IVirtualPathSymbolManager manager,
            [NotNull] IModuleInfo moduleInfo)
        {
            // Uses the same URL-first, user-path-fallback choice as GetSymbolDocumentsWithModules.
            var symbolUrl = manager.TryGetSymbolUrl();
            if (symbolUrl == null)
                return moduleInfo.GetDocument(manager.ResolveBestUserPath());
            return moduleInfo.GetDocument((ISymbolUrl) symbolUrl);
        }
    }
}
