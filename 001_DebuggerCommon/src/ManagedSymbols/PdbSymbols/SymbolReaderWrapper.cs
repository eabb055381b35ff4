using JetBrains.Annotations;
using JetBrains.Util;

namespace Mono.Debugging.Client.ManagedSymbols.PdbSymbols
{
  /// <summary>
  /// Routes every lookup to the provider, passing the host flag fixed at construction; exposes no
  /// unmanaged reader and owns nothing to release.
  /// </summary>
  public class SymbolReaderWrapper : IManagedSymbolReader
  {
    private readonly IModuleDebugDataProviderInternal myProvider;
    private readonly bool myCanGetInfoFromHost;

    public SymbolReaderWrapper([NotNull] IModuleDebugDataProviderInternal provider, bool canGetInfoFromHost)
    {
      myProvider = provider;
      myCanGetInfoFromHost = canGetInfoFromHost;
    }

    public IManagedSymbolMethod GetMethod(uint token) => myProvider.GetMethod(token, myCanGetInfoFromHost);

    public IManagedSymbolDocument GetDocument(FileSystemPath url) => myProvider.GetDocument(url, myCanGetInfoFromHost);

    public IManagedSymbolDocument[] GetDocuments() => myProvider.GetDocuments();

    /// <summary>
    /// Always the default of T, so callers needing an unmanaged reader get null here.
    /// </summary>
    public T TryGetUnmanagedReader<T>() where T : Microsoft.DiaSymReader.ISymUnmanagedReader => default(T);

    public void Dispose()
    {
    }
  }
}
