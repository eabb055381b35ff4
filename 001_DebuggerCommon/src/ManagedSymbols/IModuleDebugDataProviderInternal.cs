using JetBrains.Annotations;
using JetBrains.Metadata.Debug;
using JetBrains.Util;

namespace Mono.Debugging.Client.ManagedSymbols
{
    public interface IModuleDebugDataProviderInternal : IModuleDebugDataProvider
    {
        /// <summary>
        /// Both lookups return null when nothing is found; GetDocuments returns an empty array
        /// instead.
        /// </summary>
        [CanBeNull]
        IManagedSymbolMethod GetMethod(uint token, bool canGetInfoFromHost);

        [CanBeNull]
        IManagedSymbolDocument GetDocument(FileSystemPath url, bool canGetInfoFromHost);

        [NotNull]
        IManagedSymbolDocument[] GetDocuments();

        void AddDebugData([NotNull] ExtendedDebugData data);
    }
}
