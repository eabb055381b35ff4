/*
 * Adapts an internal module debug-data provider to the managed symbol reader interface by
 * forwarding method and document lookups to it, passing along whether information may be taken
 * from the host. It exposes no unmanaged reader and holds nothing that needs releasing.
 */
using JetBrains.Annotations;
using JetBrains.Util;

namespace Mono.Debugging.Client.ManagedSymbols.PdbSymbols {
  public class SymbolReaderWrapper : IManagedSymbolReader {

    private readonly IModuleDebugDataProviderInternal myProvider;
    private readonly bool myCanGetInfoFromHost;

    public SymbolReaderWrapper([NotNull] IModuleDebugDataProviderInternal provider, bool canGetInfoFromHost) {
      myProvider = provider;
      myCanGetInfoFromHost = canGetInfoFromHost;
    }

    public IManagedSymbolMethod GetMethod(uint token) {
      return myProvider.GetMethod(token, myCanGetInfoFromHost);
    }

    public IManagedSymbolDocument GetDocument(FileSystemPath url) {
      return myProvider.GetDocument(url, myCanGetInfoFromHost);
    }

    public IManagedSymbolDocument[] GetDocuments() {
      return myProvider.GetDocuments();
    }

    /// <summary>
    /// No unmanaged reader stands behind this wrapper, so callers asking for one get default, which
    /// is null for the interface types T is constrained to.
    /// </summary>
    public T TryGetUnmanagedReader<T>() where T : Microsoft.DiaSymReader.ISymUnmanagedReader {
      return default;
    }

    /// <summary>
    /// Empty because the wrapper only references the provider and releases nothing of its own.
    /// </summary>
    public void Dispose() {
    }
  }
}
