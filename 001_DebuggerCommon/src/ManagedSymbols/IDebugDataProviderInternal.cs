/*
 * Extends the debug data provider with ExtendedDebugData lookups. Two are asynchronous, by
 * metadata token within a module or by document path; one reads only the cache and may return
 * null; the last turns such data into a non-null PDB-specific internal reader.
 */
using JetBrains.Annotations;
using JetBrains.Metadata.Debug;
using Debugger.Common.PathResolution;
using JetBrains.Util;

using Debugger.Common.ManagedSymbols.PdbSymbols;

using System.Threading.Tasks;

namespace Debugger.Common.ManagedSymbols
{
    public interface IDebugDataProviderInternal : IDebugDataProvider
    {
        Task<ExtendedDebugData> GetTypeDebugInfoForToken([NotNull] FileSystemPath modulePath, uint token);

        Task<ExtendedDebugData> GetTypeDebugInfoForDocument([NotNull] IUserDebugPath documentPath);

        [CanBeNull]
        ExtendedDebugData GetDebugDataForDocumentFromCache([NotNull] IUserDebugPath url);

        [NotNull]
        IManagedPdbSymbolReaderInternal GetInternalReader([NotNull] ExtendedDebugData data);
    }
}
