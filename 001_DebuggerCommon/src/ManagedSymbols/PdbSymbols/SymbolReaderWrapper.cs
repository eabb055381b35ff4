/*
 * Adapts a module debug-data provider to the managed symbol reader interface: method lookups by
 * token and document lookups by path go to the provider together with the flag given at
 * construction. No unmanaged reader sits behind it, so unmanaged reader requests yield the type's
 * default and disposal releases nothing.
 */
using System;
using System.Collections.Generic;
using Debugger.Common.PathResolution;
using JetBrains.Annotations;
using JetBrains.Util;

namespace Debugger.Common.ManagedSymbols.PdbSymbols
{
  public class SymbolReaderWrapper : IManagedSymbolReader
  {
    private readonly IModuleDebugDataProviderInternal myProvider;
    private readonly IPathResolutionManager myPathResolutionManager;
    /// <summary>
    /// Handed unchanged to every provider lookup, so one wrapper always queries the provider in the
    /// same mode.
    /// </summary>
    private readonly bool myCanGetInfoFromHost;

    public SymbolReaderWrapper([NotNull] IModuleDebugDataProviderInternal provider, [NotNull] IPathResolutionManager pathResolutionManager, bool canGetInfoFromHost)
    {
      myProvider = provider;
      myPathResolutionManager = pathResolutionManager;
      myCanGetInfoFromHost = canGetInfoFromHost;
    }

    public IManagedSymbolMethod GetMethod(uint token) => myProvider.GetMethod(token, myCanGetInfoFromHost);

    public IManagedSymbolDocument GetDocument(IUserDebugPath url) => myProvider.GetDocument(url, myCanGetInfoFromHost);

    /// <summary>
    /// The provider serves lookups by token and path only, so listing every document is not supported.
    /// </summary>
    public IReadOnlyList<IManagedSymbolDocument> GetDocuments() => throw new NotSupportedException();

    public T TryGetUnmanagedReader<T>() where T : Microsoft.DiaSymReader.ISymUnmanagedReader => default(T);

    public void Dispose()
    {
    }
  }
}
