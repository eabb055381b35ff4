/*
 * Wraps one debuggee module with its symbol reader, its MVID and its metadata, under a lifetime
 * nested in the session's lifetime. The reader is read on first access under a lock, and the
 * result is cached, including a null result. The setter can put in a reader or suppress reading.
 * Dispose terminates the lifetime that the reader was created under. GetDocument finds a source
 * document of the module by user path or by symbol URL.
 */
using System;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.MetadataAndPdb;
using Debugger.Common.PathResolution;
using Debugger.Common.SymReaders;
using JetBrains.Annotations;
using JetBrains.Lifetimes;
using JetBrains.Util;
using Mono.Debugger.Soft;
using Mono.Debugging.Client;
using Mono.Debugging.Client.AppDomainsInfo;

namespace Mono.Debugging.Soft.SoftDebuggerAppDomainsInfo
{
  /// <summary>
  /// One module of the debuggee with its symbols (read on first use, as the session's symbols kind says: PDB, or the
  /// .mdb beside the assembly) and its metadata. Its lifetime ends when the module is unloaded.
  /// </summary>
  public class SoftDebuggerModuleInfo : IModuleInfo<ModuleMirror>, IDisposable
  {
    /// <summary>
    /// Also serves as the lock object for the reader fields.
    /// </summary>
    private readonly LifetimeDefinition myLifetimeDefinition;
    private IManagedSymbolReader myReader;
    /// <summary>
    /// A flag kept apart from myReader, so a module without symbols caches its null reader and is
    /// not read again on every access.
    /// </summary>
    private bool myReaderRead;
    private Guid myMvid;

    public SoftDebuggerModuleInfo([NotNull] ModuleMirror module, [NotNull] SoftDebuggerSession session)
    {
      Module = module;
      Session = session;
      // Nested, so ending the session also ends the lifetime of every module.
      myLifetimeDefinition = session.Lifetime.CreateNested();
      var assemblyName = module.Assembly.GetName().Name;
      // Compares the assembly's simple name with the core library names of the Mono/.NET Framework
      // runtime and of .NET Core.
      IsCorLib = assemblyName == "mscorlib" || assemblyName == "System.Private.CoreLib";
    }

    [NotNull] public SoftDebuggerSession Session { get; }
    public ModuleMirror Module { get; }
    public Lifetime Lifetime => myLifetimeDefinition.Lifetime;
    public bool IsCorLib { get; }
    public string NameWithAppDomainId => $"{Module.Name} ({Module.Assembly.Domain.Id})";

    /// <summary>The module version id; from protocol 2.7 the runtime gives it, else the metadata does.</summary>
    public Guid Mvid
    {
      get
      {
        // Guid.Empty means the value has not been computed yet. A module whose MVID resolves to
        // Empty is looked up again on each access.
        if (myMvid != Guid.Empty)
          return myMvid;
        // From protocol 2.7 the runtime reports the id. Older runtimes fall back to the metadata,
        // and to Guid.Empty when there is none.
        return myMvid = Module.VirtualMachine.Version.AtLeast(2, 7) ? Module.ModuleVersionId : Metadata?.MetadataAssembly?.Mvid ?? Guid.Empty;
      }
    }

    public DebuggerModuleMetadata Metadata => Session.MetadataStorage.GetModuleMetadata(Module);

    public IManagedSymbolReader Reader
    {
      get
      {
        lock (myLifetimeDefinition)
        {
          if (!myReaderRead)
          {
            // The flag is set before reading. A re-entrant access on the same thread, which the
            // Monitor lock allows, then gets the cached null instead of starting a second read.
            myReaderRead = true;
            myReader = ReadSymbols();
          }
          return myReader;
        }
      }
      set
      {
        lock (myLifetimeDefinition)
        {
          // Marks the reader as read, so a later get never replaces the reader that was put in.
          myReaderRead = true;
          myReader = value;
        }
      }
    }

    [CanBeNull]
    private IManagedSymbolReader ReadSymbols()
    {
      var location = FileSystemPath.TryParse(Module.Assembly.Location);
      // An assembly with no location, such as a dynamic one, or a session without a factory gets
      // no reader.
      if (location.IsEmpty || Session.SymbolReaderFactory == null)
        return null;
      try
      {
        // Created under the module's lifetime, so Dispose releases the reader with it.
        var symbols = Session.SymbolReaderFactory.CreateManagedSymbolReaderForAssembly(Lifetime, location, Session.SymbolsKind,
          MetadataImportHolder.Empty, Session.PathResolutionManager);
        return symbols?.Reader;
      }
      catch (Exception e)
      {
        // A read failure is logged and cached as a null reader, like a module without symbols.
        Session.Logger.Warn(e, $"Failed to read symbols of {location}");
        return null;
      }
    }

    public IManagedSymbolDocument GetDocument(IUserDebugPath path) => Reader?.GetDocument(path);

    public IManagedSymbolDocument GetDocument(ISymbolUrl url)
    {
      var reader = Reader;
      if (reader == null)
        return null;
      foreach (var document in reader.GetDocuments())
      {
        // An exact match of the origin URL is tried first. Otherwise the URL is converted by the
        // path resolution manager and matched. The first document that matches wins.
        if (document.Url.OriginUrl == url.OriginUrl || document.Url.Match(Session.PathResolutionManager.ToManagedSymbolUrl(url)))
          return document;
      }
      return null;
    }

    IDebuggerSession IModuleInfo<ModuleMirror>.Session => Session;

    public override string ToString() => NameWithAppDomainId;

    public void Dispose() => myLifetimeDefinition.Terminate();
  }
}
