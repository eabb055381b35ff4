/*
 * Adds index-based access to a document and to that document's methods (a non-null array), and
 * exposes the reader's path resolution manager.
 */
using Debugger.Common.PathResolution;
using JetBrains.Annotations;

namespace Debugger.Common.ManagedSymbols
{
    public interface IManagedSymbolReaderInternal : IManagedSymbolReader
    {
        [CanBeNull]
        IManagedSymbolDocument GetDocument(int index);

        [NotNull]
        IManagedSymbolMethod[] GetMethodsFromDocument(int index);

        IPathResolutionManager PathResolutionManager { get; }
    }
}
