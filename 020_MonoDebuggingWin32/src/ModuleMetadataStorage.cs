/*
 * Caches debugger metadata per module, extension-method tables per module, and extension-method
 * namespace sets per app domain, all behind one recursive reader-writer lock. A module load reads
 * its metadata eagerly and marks the module unprocessed. A namespace query first builds tables for
 * every unprocessed module, which fills the namespace sets as a side effect. Metadata is read from
 * the module's in-memory tables, with a fallback to its file. Each loaded assembly is fed to the
 * resolvers used for later loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Autofac;
using Debugger.Common.MetadataAndPdb;
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Diagnostics;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Access.ILReader;
using JetBrains.Metadata.Reader.API;
using JetBrains.Metadata.Reader.Impl;
using JetBrains.Metadata.Utils;
using JetBrains.Util;
using JetBrains.Util.Concurrency;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client.AppDomainsInfo;
using Mono.Debugging.Evaluation.NewGen.VirtualExecution;
using Mono.Debugging.Evaluation.Metadata;
using CorMetadataUtil = Mono.Debugging.Win32.Utils.CorMetadataUtil;

namespace Mono.Debugging.Win32
{
  [DebuggerSessionComponent(typeof (CorDebuggerType))]
  public class ModuleMetadataStorage : IModuleMetadataStorage, IMetadataHolder, IDisposable
  {
    /// <summary>
    /// Starts with no folders; the directory of each loaded assembly whose file exists is added.
    /// </summary>
    private readonly AssemblyResolverOnFolders assemblyResolverOnFolders = new AssemblyResolverOnFolders(new FileSystemPath[0]);
    private readonly CachedAssembliesResolverByName assembliesResolverByName = new CachedAssembliesResolverByName();
    /// <summary>
    /// Null values are cached too, so a module whose metadata could not be read is not retried
    /// until its entry is cleared.
    /// </summary>
    private readonly Dictionary<ICorDebugModule, DebuggerModuleMetadata> metadata = new Dictionary<ICorDebugModule, DebuggerModuleMetadata>();
    /// <summary>
    /// As with metadata, a null table is cached for modules without metadata.
    /// </summary>
    private readonly Dictionary<ICorDebugModule, MethodTable> methodTables = new Dictionary<ICorDebugModule, MethodTable>();

    private readonly Dictionary<ICorDebugAppDomain, HashSet<string>> appDomainExMethodNamespaces =
      new Dictionary<ICorDebugAppDomain, HashSet<string>>();

    /// <summary>
    /// Recursion is required because GetExtensionMethodNamespacesForAppDomain holds the write lock
    /// while calling GetMethodTableForModule, which takes the read lock and then the write lock
    /// again.
    /// </summary>
    private readonly ReaderWriterLockSlim metadataLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

    /// <summary>
    /// Modules loaded since the last namespace query whose extension tables may not yet have
    /// contributed namespaces.
    /// </summary>
    private readonly HashSet<ICorDebugModule> unprocessedModules = new HashSet<ICorDebugModule>();

    public ModuleMetadataStorage(ILogger logger)
    {
      Logger = logger;
      Loader = new MetadataLoader(MetadataProviderFactory.DefaultProvider, new CombiningAssemblyResolver(
        assembliesResolverByName, assemblyResolverOnFolders));
    }

    [NotNull]
    protected ILogger Logger { get; }

    [NotNull]
    public MetadataLoader Loader { get; private set; }

    public void HandleModuleLoad(ICorDebugModule module)
    {
      using (metadataLock.UsingWriteLock())
      {
        GetOrCreateMetadataAssembly(module);
        // Marking the module here forces the next namespace query to build its table before
        // answering.
        unprocessedModules.Add(module);
      }
    }

    public void ClearMetadataForModule(ICorDebugModule module)
    {
      Logger.Trace("Clearing metadata for module " + module.GetName());
      using (metadataLock.UsingWriteLock())
      {
        ClearMetadata(module);
        ClearMethodTables(module);
        ClearNamespaces(module);
      }
    }

    public IMetadataAssemblyInternals GetMetadataForModule(ICorDebugModule module)
    {
      var moduleMetadata = GetModuleMetadata(module);
      return moduleMetadata?.MetadataAssembly?.Internals;
    }

    /// <summary>
    /// After a read-lock miss, GetOrCreateMetadataAssembly checks the cache again under the write
    /// lock, so two threads that both miss read the module's metadata only once.
    /// </summary>
    public DebuggerModuleMetadata GetModuleMetadata(ICorDebugModule module)
    {
      using (metadataLock.UsingReadLock())
      {
        if (metadata.TryGetValue(module, out DebuggerModuleMetadata result))
        {
          return result;
        }
      }

      using (metadataLock.UsingWriteLock())
      {
        return GetOrCreateMetadataAssembly(module);
      }
    }

    [CanBeNull]
    public MethodTable GetMethodTableForModule(ICorDebugModule module)
    {
      using (metadataLock.UsingReadLock())
      {
        if (methodTables.TryGetValue(module, out MethodTable result))
        {
          return result;
        }
      }

      using (metadataLock.UsingWriteLock())
      {
        // Re-checked under the write lock because another thread may have built the table after
        // the read lock was released.
        if (methodTables.TryGetValue(module, out MethodTable result))
        {
          return result;
        }

        Logger.Trace("Extensions table for module " + module.GetName() + " not found in cache. Trying to build");
        var metadataAssembly = GetOrCreateMetadataAssembly(module);
        // A module without metadata gets a null table, which is cached like a real one.
        result = metadataAssembly == null ? null : BuildExtensionsTable(metadataAssembly.MetadataAssembly, module);
        methodTables[module] = result;
        return result;
      }
    }

    public ISet<string> GetExtensionMethodNamespacesForAppDomain(ICorDebugAppDomain appDomain)
    {
      using(metadataLock.UsingReadLock())
        if (unprocessedModules.IsEmpty() && appDomainExMethodNamespaces.TryGetValue(appDomain, out var cached)) return cached;

      using (metadataLock.UsingWriteLock())
      {
        foreach (var moduleMetadata in unprocessedModules)
        {
          GetMethodTableForModule(moduleMetadata);
        }
        // Cleared only after every pending module has been processed, so a later query takes the
        // fast path.
        unprocessedModules.Clear();
        return GetOrCreateExMethodNamespacesForAppDomain(appDomain);
      }
    }

    ISet<string> GetOrCreateExMethodNamespacesForAppDomain(ICorDebugAppDomain appDomain)
    {
      if (appDomainExMethodNamespaces.TryGetValue(appDomain, out var methodNamespaces))
      {
        return methodNamespaces;
      }

      methodNamespaces =  new HashSet<string>();
      appDomainExMethodNamespaces[appDomain] = methodNamespaces;
      return methodNamespaces;
    }

    /// <summary>
    /// Modules whose name contains "LambdaEvaluation-" get no metadata. Unloading them also leaves
    /// their app domain's namespace set untouched.
    /// </summary>
    private bool IsIgnoredModule(ICorDebugModule module)
    {
      var name = module.GetName();
      return name.Contains("LambdaEvaluation-");
    }

    private void ClearNamespaces(ICorDebugModule module)
    {
      if(IsIgnoredModule(module)) return;
      var appDomain = module.GetAssembly().GetAppDomain();
      // Drops the whole namespace set of the module's app domain, not just this module's
      // namespaces.
      appDomainExMethodNamespaces.Remove(appDomain);
    }

    private void ClearMethodTables(ICorDebugModule module)
    {
      methodTables.Remove(module);
    }

    private void ClearMetadata(ICorDebugModule module)
    {
      if (metadata.TryGetValue(module, out DebuggerModuleMetadata assembly))
      {
        // The assembly is also removed from the loader by MVID, so it is not resolved from the
        // loader after the module is gone.
        Loader.RemoveAssemblyByMvid(assembly.MetadataAssembly.Mvid);
      }
      metadata.Remove(module);
    }

    private MethodTable BuildExtensionsTable(IMetadataAssembly metadataAssembly, ICorDebugModule module)
    {
      var table = new MethodTable();
      foreach (var typeInfo in metadataAssembly.GetTypes())
      {
        // C# static classes are emitted as sealed abstract types, and extension methods may only
        // be declared in non-generic static classes. Only such types are scanned.
        if (typeInfo.IsSealed && typeInfo.IsAbstract && typeInfo.GenericParameters.Length == 0)
        {
          var metadataMethods = typeInfo.GetMethods();
          // Fetching the set also creates an empty entry for the app domain even when the type has
          // no extension methods.
          var methodNamespaces = GetOrCreateExMethodNamespacesForAppDomain(module.GetAssembly().GetAppDomain());
          foreach (var metadataMethod in metadataMethods)
          {
            if (metadataMethod.IsExtensionMethod())
            {
              table.ExtensionMethods.Add(metadataMethod.Name, metadataMethod);
              methodNamespaces.Add(metadataMethod.DeclaringType.NamespaceName);
            }
          }
        }
      }
      return table;
    }

    [CanBeNull]
    private DebuggerModuleMetadata GetOrCreateMetadataAssembly(ICorDebugModule module)
    {
      // The caller must hold the write lock, because this method may add to the dictionary.
      if (metadata.TryGetValue(module, out DebuggerModuleMetadata result))
      {
        return result;
      }

      Logger.Trace("Metadata for module " + module.GetName() + " not found in cache. Trying to create");
      result = GetMetadataAssembly(module);
      metadata[module] = result;
      return result;
    }

    [CanBeNull]
    private DebuggerModuleMetadata GetMetadataAssembly(ICorDebugModule module)
    {
      string name = null;
      try
      {
        if (IsIgnoredModule(module))
        {
          return null;
        }
        name = module.GetName();
        // A name that is not an absolute path is passed on as a null location.
        FileSystemPath path = FileSystemPath.TryParse(name, FileSystemPathInternStrategy.INTERN);
        var (metadataAccess, data, disposeData) = GetMetadataAccessAndBytes(module, path);

        if (metadataAccess != null)
        {
          var metadataToken = CorMetadataUtil.GetMetadataToken(module);
          var metadataAssembly = (IMetadataAssemblyInternals) Loader.LoadAssemblyModule(
            path.IsAbsolute ? path : null,
            metadataAccess,
            metadataToken,
            info => true,
            true);

          if (metadataAssembly.Location != null && metadataAssembly.Location.ExistsFile)
            assemblyResolverOnFolders.AddPath(metadataAssembly.Location.Directory);
          if (metadataAssembly.AssemblyName != null)
          {
            assembliesResolverByName.AddAssembly(metadataAssembly.AssemblyName, metadataAccess);
          }

          // The data is marked for disposal only when the bytes came from the file fallback.
          return new DebuggerModuleMetadata((IMetadataAssembly) metadataAssembly, data, disposeData, path.IsAbsolute ? path : null);
        }
      }
      catch (Exception e)
      {
        // Any failure is logged and yields null, which the caller then caches.
        Logger.Error(e, "Failed to read metadata of module " + (name ?? "unknown"));
      }

      return null;
    }

    /// <summary>
    /// The in-memory tables are tried first. On any exception the file is read instead, and if that
    /// also fails, nulls are returned so the caller produces no metadata.
    /// </summary>
    private (IMetadataAccess, byte[], bool) GetMetadataAccessAndBytes(ICorDebugModule module, FileSystemPath path)
    {
      try
      {
        var (metadataAccess, data) = GetMetadataAccessFromMemory(module, path);
        return (metadataAccess, data, false);
      }
      catch (Exception e)
      {
        Logger.Warn(e, ExceptionOrigin.OuterWorld,
          $"Failed to read metadata of module {path} from memory via IMetaDataTables2. Falling back to reading from file");
        var metadataAccess = ILReaderMetadataProvider.Instance.TryGetFromFile(path);
        if (metadataAccess == null)
          return (null, null, false);
        return (metadataAccess, path.ReadAllBytes(), true);
      }
    }

    private static (IMetadataAccess, byte[]) GetMetadataAccessFromMemory(ICorDebugModule module,
      FileSystemPath possiblePath)
    {
      var pTables = module.GetMetadataInterface<IMetaDataTables2>();
      var data = pTables.GetMetaDataStorage();
      MemoryStream stream = new MemoryStream(data);
      var metadataAccess =
        new ILReaderMetadataAccess(stream, possiblePath.IsAbsolute ? possiblePath : null, DateTime.Now);
      return (metadataAccess, data);
    }

    /// <summary>
    /// Clears the metadata map under the lock, then disposes the loader and the lock itself, so
    /// nothing may call into the storage afterwards.
    /// </summary>
    public void Dispose()
    {
      using (metadataLock.UsingWriteLock())
      {
        metadata.Clear();
      }

      Loader?.Dispose();
      metadataLock?.Dispose();
    }
    public MetadataLoader MetadataLoader => Loader;
  }
}
