using JetBrains.Annotations;
using JetBrains.Util;

using Microsoft.DiaSymReader;

using System;

namespace Mono.Debugging.Client.ManagedSymbols
{
    /// <summary>
    /// Dispose when done; GetMethod returns null when a token has no symbol data.
    /// </summary>
    public interface IManagedSymbolReader : IDisposable
    {
        [CanBeNull]
        IManagedSymbolMethod GetMethod(uint token);

        [CanBeNull]
        IManagedSymbolDocument GetDocument([NotNull] FileSystemPath url);

        [NotNull]
        IManagedSymbolDocument[] GetDocuments();

        /// <summary>
        /// Null when the underlying reader is not of type T.
        /// </summary>
        [CanBeNull]
        T TryGetUnmanagedReader<T>() where T : ISymUnmanagedReader;
    }
}
