/*
 * Import scopes chain through Parent, which may be null; each scope's Imports list is annotated
 * non-null.
 */
using JetBrains.Annotations;

using System.Collections.Generic;

namespace Debugger.Common.ManagedSymbols
{
    public interface IManagedImportScope
    {
        [CanBeNull]
        IManagedImportScope Parent { get; }

        [NotNull]
        IReadOnlyList<IManagedImport> Imports { get; }
    }
}
