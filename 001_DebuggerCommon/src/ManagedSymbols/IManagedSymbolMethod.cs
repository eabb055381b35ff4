using JetBrains.Annotations;
using JetBrains.Metadata.Reader.Impl.CustomDebugInformation;

using System.Collections.Generic;

namespace Mono.Debugging.Client.ManagedSymbols
{
    public interface IManagedSymbolMethod
    {
        uint Token { get; } // 0x06xxxxxx

        /// <summary>
        /// For a compiler-generated state machine method, the token of the user method that starts
        /// it; otherwise null.
        /// </summary>
        [CanBeNull]
        uint? KickoffMethod { get; }

        [NotNull]
        IReadOnlyCollection<IManagedSymbolDocument> Documents { get; }

        [NotNull]
        IManagedSequencePoint[] SequencePoints { get; }

        [NotNull]
        IManagedLocalScope RootScope { get; }

        [CanBeNull]
        StateMachineHoistedLocalScopesData StateMachineHoistedLocalScopes { get; }

        [CanBeNull]
        AsyncMethodSteppingInformationData AsyncMethodSteppingInformation { get; }
    }
}
