/*
 * Pairs a local variable's non-null name with its IL index.
 */
using JetBrains.Annotations;

namespace Debugger.Common.ManagedSymbols
{
    public interface IManagedLocalVariable
    {
        [NotNull]
        string Name { get; }

        int IlIndex { get; }
    }
}
