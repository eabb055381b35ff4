using JetBrains.Annotations;
using JetBrains.Metadata.Debug;
using JetBrains.Util;

using Mono.Debugging.Client.ManagedSymbols.PdbSymbols;

using System.Threading.Tasks;

namespace Mono.Debugging.Client.ManagedSymbols
{
    public interface IDebugDataProviderInternal : IDebugDataProvider
    {
        /// <summary>
        /// Asynchronous; token is a raw metadata token inside the module at modulePath.
        /// </summary>
        Task<ExtendedDebugData> GetTypeDebugInfoForToken([NotNull] FileSystemPath modulePath, uint token);

        Task<ExtendedDebugData> GetTypeDebugInfoForDocument([NotNull] FileSystemPath documentPath);

        /// <summary>
        /// Reads the cache only; null means no debug data is cached for url.
        /// </summary>
        [CanBeNull]
        ExtendedDebugData GetDebugDataForDocumentFromCache([NotNull] FileSystemPath url);

        [NotNull]
        IManagedPdbSymbolReaderInternal GetInternalReader([NotNull] ExtendedDebugData data);
    }
}
