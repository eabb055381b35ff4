using System;
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using Mono.Debugging.Client;
using Mono.Debugging.Client.AppDomainsInfo;
using Mono.Debugging.Client.ManagedSymbols;
using Mono.Debugging.Utils;

namespace Mono.Debugging.Win32.CorAppDomainsInfo
{
  public class CorModuleInfo :
    IModuleInfo<ICorDebugModule>,
    IDisposable
  {
    public CorDebuggerSession Session { get; }

    public ICorDebugModule Module { get; }

    public IManagedSymbolReader Reader { get; set; }

    public ModuleMetadata ModuleMetadata { get; }

    public bool IsCorLib { get; }

    /// <summary>
    /// Guid.Empty doubles as "not yet computed", so a module with no metadata is looked up again on
    /// every read.
    /// </summary>
    private Guid myMvid = Guid.Empty;

    /// <summary>
    /// Falls back to Guid.Empty when metadata or its assembly is missing, and caches only a
    /// non-empty value.
    /// </summary>
    public Guid Mvid =>
      myMvid != Guid.Empty
        ? myMvid
        : myMvid = ModuleMetadata?.MetadataAssembly?.Mvid ?? Guid.Empty;

    IDebuggerSession IModuleInfo<ICorDebugModule>.Session => Session;

    public CorModuleInfo(
      [NotNull] CorDebuggerSession session,
      [NotNull] ICorDebugModule module,
      [CanBeNull] IManagedSymbolReader reader,
      bool isCorLib)
    {
      Session = session;
      Module = module;
      Reader = reader;
      IsCorLib = isCorLib;

      // Metadata is fetched from the session's storage here rather than passed in, even though the
      // caller may have fetched it already.
      ModuleMetadata = session.MetadataStorage.GetModuleMetadata(module);
    }

    /// <summary>
    /// Only the symbol reader is released; the COM module is not.
    /// </summary>
    public void Dispose()
    {
      Reader?.Dispose();
    }
  }
}
