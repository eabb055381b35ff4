using JetBrains.Annotations;

using System.Collections.Generic;

namespace Mono.Debugging.Client.ManagedSymbols
{
    public interface IManagedImportScope
    {
        /// <summary>
        /// Null ends the chain; walk Parent to gather imports from enclosing scopes.
        /// </summary>
        [CanBeNull]
        IManagedImportScope Parent { get; }

        [NotNull]
        IReadOnlyList<IManagedImport> Imports { get; }
    }
}
