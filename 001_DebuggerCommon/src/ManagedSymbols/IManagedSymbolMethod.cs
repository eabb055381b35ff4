/*
 * Exposes the symbols for one method identified by its metadata token. They cover the documents
 * and sequence points of its body and its root local scope, plus optional state machine
 * hoisted-local and async stepping data.
 */
using JetBrains.Annotations;
using JetBrains.Metadata.Reader.Impl.CustomDebugInformation;

using System.Collections.Generic;

namespace Debugger.Common.ManagedSymbols
{
    public interface IManagedSymbolMethod
    {
        uint Token { get; } // 0x06xxxxxx

        /// <summary>
        /// Nullable: may be null when no kickoff method is recorded.
        /// </summary>
        [CanBeNull]
        uint? KickoffMethod { get; }

        [NotNull]
        IReadOnlyList<IManagedSymbolDocument> Documents { get; }

        [NotNull]
        IReadOnlyList<IManagedSequencePoint> SequencePoints { get; }

        [NotNull]
        IManagedLocalScope RootScope { get; }

        [CanBeNull]
        StateMachineHoistedLocalScopesData StateMachineHoistedLocalScopes { get; }

        [CanBeNull]
        AsyncMethodSteppingInformationData AsyncMethodSteppingInformation { get; }
    }
}
