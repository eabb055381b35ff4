using JetBrains.Annotations;
using JetBrains.Lifetimes;
using JetBrains.Util;
using Debugger.Common.PathResolution;
using Debugger.Common.SymReaders;

namespace Debugger.Common.ManagedSymbols
{
    /// <summary>
    /// Each create method returns null when no reader can be built. The reader lives as long as the lifetime.
    /// </summary>
    public interface IManagedSymbolReaderFactory
    {
        /// <summary>
        /// Starts from the assembly path, unlike the overloads below that take the symbol file or its bytes.
        /// </summary>
        [CanBeNull]
        SymbolsData CreateManagedSymbolReaderForAssembly(Lifetime lifetime, [NotNull] FileSystemPath assemblyPath, DebugSymbolsKind symbolsKind, [NotNull] IMetadataImportHolder metadataImportHolder, [NotNull] IPathResolutionManager pathConverter);

        [CanBeNull]
        SymbolsData CreateManagedSymbolReader(Lifetime lifetime, [NotNull] FileSystemPath symbolFilePath, DebugSymbolsKind symbolsKind, [NotNull] IMetadataImportHolder metadataImportHolder, [NotNull] IPathResolutionManager pathConverter);

        [CanBeNull]
        SymbolsData CreateManagedSymbolReader(Lifetime lifetime, [NotNull] byte[] symbolsArray, DebugSymbolsKind symbolsKind, [NotNull] IMetadataImportHolder metadataImportHolder, [NotNull] IPathResolutionManager pathConverter);
    }
}
