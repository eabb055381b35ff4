/*
 * Connects the soft debugger's TypeMirror types to the metadata layer and caches assembly metadata
 * per debugger module. SoftDebuggerMetadataBinder maps types in both directions as the identity,
 * since both sides use TypeMirror. SoftMetadataStorage loads a module's metadata lazily from the
 * assembly file the debuggee reports and stores it by module Id under a reader-writer lock. It
 * also feeds each loaded assembly's folder and name into the resolvers the MetadataLoader uses for
 * later references. ClearMetadataForModule drops one entry and its loaded assembly, and Dispose
 * drops them all.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Debugger.Common.MetadataAndPdb;
using JetBrains.Annotations;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Reader.API;
using JetBrains.Metadata.Reader.Impl;
using JetBrains.Metadata.Utils;
using JetBrains.Util;
using JetBrains.Util.Concurrency;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client.AppDomainsInfo;
using Mono.Debugging.Evaluation.Metadata;
using Mono.Debugging.Evaluation.NewGen.VirtualExecution;
using Mono.Debugging.Soft.SoftDebuggerAppDomainsInfo;
using Mono.Debugger.Soft;

namespace Mono.Debugging.Soft.Metadata
{
  [DebuggerSessionComponent(typeof(SoftDebuggerType))]
  public class SoftDebuggerMetadataBinder : IDebuggerMetadataBinder<SoftEvaluationContext, TypeMirror, TypeMirror>
  {
    public TypeMirror ToMetadataType(SoftEvaluationContext context, TypeMirror type)
    {
      return type;
    }

    public TypeMirror ToDebuggerType(SoftEvaluationContext context, TypeMirror metadataType)
    {
      return metadataType;
    }

    public TypeMirror ToMetadataTypeInfo(SoftEvaluationContext context, TypeMirror metadataType)
    {
      // It is unclear what we should return should here: metadataType or its raw definition
      // currently we return here metadataType and resolve require two types: metadata type definition and its instantiation
      return metadataType;
    }
  }

  [DebuggerSessionComponent(typeof(SoftDebuggerType))]
  public class SoftMetadataStorage : IMetadataHolder, IDisposable
  {
    [Injected]
    public SoftDebuggerAppDomainsManager AppDomainsManager { get; protected internal set; }

    /// <summary>
    /// GetModuleMetadata uses this for its FileExistenceCache, so it must be injected before the
    /// first lookup.
    /// </summary>
    [Injected]
    public SoftDebuggerSession Session { get; protected internal set; }

    private readonly ILogger myLogger;
    public MetadataLoader MetadataLoader { get; }
    /// <summary>
    /// TryGetMetadata fills both resolvers, and the constructor combines them, so each loaded
    /// assembly helps resolve the references of assemblies loaded later.
    /// </summary>
    private readonly AssemblyResolverOnFolders myAssemblyResolverOnFolders = new AssemblyResolverOnFolders();
    private readonly CachedAssembliesResolverByName myAssembliesResolverByName = new CachedAssembliesResolverByName();
    /// <summary>
    /// Keyed by ModuleMirror.Id. A value is null when loading failed, which keeps that failure
    /// cached until ClearMetadataForModule removes it.
    /// </summary>
    private readonly Dictionary<long, DebuggerModuleMetadata> myIdToMetadata = new Dictionary<long, DebuggerModuleMetadata>();
    private readonly ReaderWriterLockSlim myMetadataLock = new ReaderWriterLockSlim();

    public SoftMetadataStorage(ILogger logger)
    {
      myLogger = logger;
      MetadataLoader = new MetadataLoader(
        MetadataProviderFactory.DefaultProvider,
        new CombiningAssemblyResolver(myAssembliesResolverByName,
          myAssemblyResolverOnFolders),
        false, false);
    }

    [CanBeNull]
    public IMetadataAssemblyInternals GetMetadataForModule([NotNull] ModuleMirror module)
    {
      return GetModuleMetadata(module)?.MetadataAssembly.Internals;
    }

    [CanBeNull]
    public DebuggerModuleMetadata GetModuleMetadata([NotNull] ModuleMirror module)
    {
      // Fast path: a cached entry, including a cached null, is returned under the shared read
      // lock.
      using (myMetadataLock.UsingReadLock())
        if (myIdToMetadata.TryGetValue(module.Id, out var value))
          return value;

      // The check is repeated under the write lock because another thread may have stored the
      // entry between the read lock's release and this acquisition. Without the repeat, the
      // assembly could be loaded twice.
      using (myMetadataLock.UsingWriteLock())
      {
        if (myIdToMetadata.TryGetValue(module.Id, out var value))
          return value;

        myLogger.Trace($"Metadata for module {module.Name} not found in cache. Trying to create");
        var path = FileSystemPath.TryParse(module.Assembly.Location);
        // A missing or invalid path returns null without caching it, so a later call checks the
        // file again.
        if (!path.IsValidAndExistFile(x =>
          Session.FileExistenceCache.Exists(x) == FileSystemPath.Existence.File))
        {
          myLogger.Trace($"Module {module.Name}, skipped because file not exist");
          return null;
        }
        var result = TryGetMetadata(path);
        // The result is stored even when TryGetMetadata returned null.
        myIdToMetadata[module.Id] = result;
        return result;
      }
    }

    public void ClearMetadataForModule([NotNull] ModuleMirror module)
    {
      using (myMetadataLock.UsingWriteLock())
      {
        // A null entry has no loaded assembly to remove, so only its cache slot is dropped.
        if (myIdToMetadata.TryGetValue(module.Id, out var value) && value != null)
          MetadataLoader.RemoveAssemblyByMvid(value.MetadataAssembly.Mvid);
        myIdToMetadata.Remove(module.Id);
      }
    }

    /// <summary>
    /// Loads the assembly through MetadataLoader, registers its folder and name with the resolvers,
    /// and wraps it together with the file's bytes. Any exception is logged and turned into a null
    /// result.
    /// </summary>
    private DebuggerModuleMetadata TryGetMetadata(FileSystemPath path)
    {
      try
      {
        var assembly = MetadataLoader.LoadAssemblyModule(
          path, null, MetadataToken.Nil, info => true, true);
        if (assembly.Location != null && assembly.Location.ExistsFile)
        {
          // add directory where assembly placed
          myAssemblyResolverOnFolders.AddPath(assembly.Location.Directory);
        }

        if (assembly.AssemblyName != null)
          // add by assembly full name
          myAssembliesResolverByName.AddAssembly(assembly.AssemblyName, assembly.MetadataAccess);

        // The whole assembly file is read into memory and kept with the metadata.
        return new DebuggerModuleMetadata(assembly, path.ReadAllBytes(), true, path);
      }
      catch (Exception ex)
      {
        myLogger.Error(ex, $"Failed to read metadata from {path}");
      }

      return null;
    }

    /// <summary>
    /// Clears the cache under the lock before disposing the loader and the lock itself. After this
    /// call the storage can't be used.
    /// </summary>
    public void Dispose()
    {
      using (myMetadataLock.UsingWriteLock())
        myIdToMetadata.Clear();

      MetadataLoader?.Dispose();
      myMetadataLock?.Dispose();
    }
  }
}
