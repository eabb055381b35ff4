/*
 * Models a tree of IL offset ranges inside a method. Each scope links to its parent (nullable),
 * its children, its local variables, the owning method and an optional import scope.
 */
using JetBrains.Annotations;

namespace Debugger.Common.ManagedSymbols
{
    public interface IManagedLocalScope
    {
        int StartOffset { get; }

        int EndOffset { get; }

        [NotNull]
        IManagedLocalScope[] Children { get; }

        [NotNull]
        IManagedLocalVariable[] LocalVariables { get; }

        [NotNull]
        IManagedSymbolMethod Method { get; }

        [CanBeNull]
        IManagedLocalScope Parent { get; }

        [CanBeNull]
        IManagedImportScope ImportScope { get; }
    }
}
