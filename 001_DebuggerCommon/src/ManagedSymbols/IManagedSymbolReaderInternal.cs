using JetBrains.Annotations;

namespace Mono.Debugging.Client.ManagedSymbols
{
    public interface IManagedSymbolReaderInternal : IManagedSymbolReader
    {
        /// <summary>
        /// Index-based access to documents; null when no document exists at index.
        /// </summary>
        [CanBeNull]
        IManagedSymbolDocument GetDocument(int index);

        [NotNull]
        IManagedSymbolMethod[] GetMethodsFromDocument(int index);

        IDebugPathConverter PathConverter { get; }
    }
}
