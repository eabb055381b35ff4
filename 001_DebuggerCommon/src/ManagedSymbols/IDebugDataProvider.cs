/*
 * Declares lookups of managed symbol data keyed by module path, module version id or source
 * document path. Results marked CanBeNull may be null, while the cached documents query is
 * annotated non-null; canGetInfoFromHost is passed per call.
 */
using JetBrains.Annotations;
using Debugger.Common.PathResolution;
using JetBrains.Util;

using System;

namespace Debugger.Common.ManagedSymbols
{
    public interface IDebugDataProvider
    {
        [CanBeNull]
        IManagedSymbolReader GetSymbolReader([NotNull] FileSystemPath modulePath, Guid mvid, bool canGetInfoFromHost);

        [CanBeNull]
        FileSystemPath TryGetModulePath(Guid mvid);

        [CanBeNull]
        Tuple<IManagedSymbolDocument, Guid> GetDocumentAndMvid(IUserDebugPath url, bool canGetInfoFromHost);

        [NotNull]
        Tuple<IManagedSymbolDocument, Guid>[] GetCachedDocumentsAndMvids();

        bool DocumentFromDebugDataCache(FileSystemPath documentPath);
    }
}
