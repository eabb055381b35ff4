using JetBrains.Metadata.Utils.PE.Directories;

namespace Mono.Debugging.Client.ManagedSymbols.PdbSymbols
{
    public interface IManagedPdbSymbolReaderInternal : IManagedSymbolReaderInternal
    {
        /// <summary>
        /// Kind of debug directory entry the symbols were read from.
        /// </summary>
        DebugInfoType Type { get; }
    }
}
