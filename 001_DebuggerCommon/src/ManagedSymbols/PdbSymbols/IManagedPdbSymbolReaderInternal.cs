/*
 * Internal symbol reader that also reports the DebugInfoType it reads.
 */
using JetBrains.Metadata.Utils.PE.Directories;

namespace Debugger.Common.ManagedSymbols.PdbSymbols
{
    public interface IManagedPdbSymbolReaderInternal : IManagedSymbolReaderInternal
    {
        DebugInfoType Type { get; }
    }
}
