/*
 * Describes a source document known to the symbols. It has a URL, an origin and the methods with
 * code in it, plus an optional checksum whose algorithm CheckSumAlgorithmId identifies.
 */
using JetBrains.Annotations;
using JetBrains.Metadata.Debug;
using JetBrains.Util;

using Microsoft.DiaSymReader;

using System;
using System.Collections.Generic;

namespace Debugger.Common.ManagedSymbols
{
    public interface IManagedSymbolDocument
    {
        DebugDataOrigin Origin { get; }

        [NotNull]
        IManagedSymbolUrl Url { get; }

        [NotNull]
        IReadOnlyList<IManagedSymbolMethod> Methods { get; }

        [CanBeNull]
        byte[] Checksum { get; }

        Guid CheckSumAlgorithmId { get; }
    }
}
