/*
 * Reads managed symbols for one module. It finds methods by metadata token, finds documents by
 * debug path or lists them all, and can hand out the underlying DiaSymReader interface of a
 * requested type. Lookups may return null; readers are IDisposable.
 */
using JetBrains.Annotations;
using JetBrains.Util;

using Microsoft.DiaSymReader;

using System;
using System.Collections.Generic;
using Debugger.Common.PathResolution;

namespace Debugger.Common.ManagedSymbols
{
    public interface IManagedSymbolReader : IDisposable
    {
        [CanBeNull]
        IManagedSymbolMethod GetMethod(uint token);

        [CanBeNull]
        IManagedSymbolDocument GetDocument([NotNull] IUserDebugPath url);

        [NotNull]
        IReadOnlyList<IManagedSymbolDocument> GetDocuments();

        [CanBeNull]
        T TryGetUnmanagedReader<T>() where T : ISymUnmanagedReader;
    }
}
