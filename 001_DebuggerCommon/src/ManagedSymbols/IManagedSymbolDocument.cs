using JetBrains.Annotations;
using JetBrains.Metadata.Debug;
using JetBrains.Util;

using Microsoft.DiaSymReader;

using System;

namespace Mono.Debugging.Client.ManagedSymbols
{
    public interface IManagedSymbolDocument
    {
        DebugDataOrigin Origin { get; }

        [NotNull]
        FileSystemPath URL { get; }

        [NotNull]
        string OriginUrl { get; }

        [NotNull]
        IManagedSymbolMethod[] Methods { get; }

        /// <summary>
        /// Null when the symbols record no checksum; CheckSumAlgorithmId says how Checksum was
        /// computed.
        /// </summary>
        [CanBeNull]
        byte[] Checksum { get; }

        Guid CheckSumAlgorithmId { get; }
    }
}
