using JetBrains.Annotations;
using JetBrains.Util;

using Mono.Debugging.Client.AppDomainsInfo;
using Microsoft.DiaSymReader;
using System;
using System.IO;

namespace Mono.Debugging.Client.ManagedSymbols
{
    /// <summary>
    /// Each create method returns null when no reader can be built.
    /// </summary>
    public interface IManagedSymbolReaderFactory : IDisposable
    {
        /// <summary>
        /// Starts from the assembly path, unlike the overloads below that take the symbol file or a
        /// stream; metadata may be null.
        /// </summary>
        [CanBeNull]
        IManagedSymbolReader CreateManagedSymbolReaderForAssembly([NotNull] FileSystemPath assemblyPath, DebuggerOptions.DebugSymbolsKind symbolsKind, [CanBeNull] ModuleMetadata metadata, [NotNull] IDebugPathConverter pathConverter);

        [CanBeNull]
        IManagedSymbolReader CreateManagedSymbolReader([NotNull] FileSystemPath symbolFilePath, DebuggerOptions.DebugSymbolsKind symbolsKind, [CanBeNull] ModuleMetadata metadata, [NotNull] IDebugPathConverter pathConverter);

        [CanBeNull]
        IManagedSymbolReader CreateManagedSymbolReader([NotNull] Stream stream, DebuggerOptions.DebugSymbolsKind symbolsKind, [CanBeNull] ModuleMetadata metadata, [NotNull] IDebugPathConverter pathConverter);
    }
}
