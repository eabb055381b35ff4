/*
 * Holds the per-module state for a debugging session: the module, its symbol reader, whether it is
 * the core library and a count of applied edit-and-continue deltas. Metadata is read from session
 * storage on first use and cached. Applying a delta or invalidating clears both the storage entry
 * and the cached copy, so the next read loads fresh metadata. Mvid is taken from that metadata
 * once and kept. Dispose releases only the symbol reader.
 */
using System;
using System.Linq;
using Debugger.Common.EnC;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.MetadataAndPdb;
using Debugger.Common.PathResolution;
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.Lifetimes;
using JetBrains.UI.Interop;
using Mono.Debugging.Client;
using Mono.Debugging.Client.AppDomainsInfo;
using Mono.Debugging.Utils;

namespace Mono.Debugging.Win32.CorAppDomainsInfo
{
  public class CorModuleInfo :
    IModuleInfo<ICorDebugModule>,
    IDisposable
  {
    public CorDebuggerSession Session { get; }

    public ICorDebugModule Module { get; }

    public Lifetime Lifetime { get; }

    IDebuggerSession IModuleInfo<ICorDebugModule>.Session => Session;

    public IManagedSymbolReader Reader { get; set; }

    /// <summary>
    /// Read from the session's storage on first use and again after InvalidateModuleMetadata.
    /// </summary>
    public DebuggerModuleMetadata Metadata => myMetadata ?? (myMetadata = Session.MetadataStorage.GetModuleMetadata(Module));

    public bool IsCorLib { get; }

    /// <summary>
    /// How many edit-and-continue deltas have been applied to the module.
    /// </summary>
    public uint CurrentVersion { get; private set; }

    private DebuggerModuleMetadata myMetadata;

    private Guid myMvid = Guid.Empty;

    /// <summary>
    /// Cached once non-empty; if metadata or its assembly is missing it returns Guid.Empty and
    /// tries again on the next read. InvalidateModuleMetadata does not reset it.
    /// </summary>
    public Guid Mvid =>
      myMvid != Guid.Empty
        ? myMvid
        : myMvid = Metadata?.MetadataAssembly?.Mvid ?? Guid.Empty;

    /// <summary>
    /// Module name, a colon, then the app domain ID, read from the module on each access; for
    /// example, a module in app domain 1 ends in ":1".
    /// </summary>
    public string NameWithAppDomainId => Module.GetName() + ":" + Module.GetAssembly().GetAppDomain().GetID();

    public CorModuleInfo(
      Lifetime lifetime,
      [NotNull] CorDebuggerSession session,
      [NotNull] ICorDebugModule module,
      [CanBeNull] IManagedSymbolReader reader,
      bool isCorLib)
    {
      Lifetime = lifetime;
      Session = session;
      Module = module;
      Reader = reader;
      IsCorLib = isCorLib;
    }

    /// <summary>
    /// Applies the metadata and IL of the delta to the running module; its metadata is read again afterwards.
    /// </summary>
    public void ApplyEncDelta([NotNull] EnCDelta delta)
    {
      // Queries ICorDebugModule2 and passes both byte arrays with their lengths; the result is
      // asserted before the version or cache changes.
      Module.QIStrong<ICorDebugModule2>()
        .ApplyChanges((uint) delta.MetadataDelta.Length, delta.MetadataDelta, (uint) delta.ILDelta.Length, delta.ILDelta)
        .AssertSucceeded("module2.ApplyChanges(metadata, il)");
      CurrentVersion++;
      InvalidateModuleMetadata();
    }

    public void InvalidateModuleMetadata()
    {
      // Both are cleared: clearing only myMetadata would reload stale data from storage, and
      // clearing only storage would leave the cached copy in use.
      Session.MetadataStorage.ClearMetadataForModule(Module);
      myMetadata = null;
    }

    /// <summary>
    /// Only the reader is disposed; the module and metadata are not released here.
    /// </summary>
    public void Dispose()
    {
      Reader?.Dispose();
    }
  }
}
