/*
 * Maps an IL offset to a source span in a document, given by start and end line and column, plus a
 * hidden flag.
 */
using JetBrains.Annotations;

using JetBrains.Util;

namespace Debugger.Common.ManagedSymbols
{
    public interface IManagedSequencePoint
    {
        int StartLine { get; }

        int EndLine { get; }

        int StartColumn { get; }

        int EndColumn { get; }

        int Offset { get; }

        bool IsHidden { get; }

        [NotNull]
        IManagedSymbolDocument Document { get; }
    }
}
