/*
 * Reads one module's metadata from disk in the constructor and indexes every method both by token
 * and by type name plus method name. It keeps an image body reader so that method bodies can be
 * hashed on demand. A method's hash combines its body hash with hashes of its declaring type name
 * and its own name. If the file is relative or missing, changes during reading, or fails to load,
 * the reader stays null and the MVID is Guid.Empty. IsImageBodyLoaded reports this state, and
 * GetMethodsHashes refuses to work in it. Dispose releases the reader and the loader.
 */
using System;
using System.Collections.Generic;
using DORSANEX.Plugin.Implementation;
using JetBrains.Annotations;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Reader.API;
using JetBrains.Metadata.Reader.Impl;
using JetBrains.Util;
using JetBrains.Util.Logging;
using ActualIssuesService = DORSANEX.Plugin.Implementation.ActualIssuesService;

namespace DORSANEX.Plugin.Metadata {
  public class ModuleMetadata: IModuleMetadata {
    [CanBeNull]
    private readonly IImageBodyReader myImageBodyReader;

    private readonly MetadataLoader myMetadataLoader;

    /// <summary>
    /// Passed to every body hash computation of this module, so its entries are reused across
    /// calls.
    /// </summary>
    private readonly Dictionary<uint, long> myMethodSpecificationHashesCache = new Dictionary<uint, long>();
    // ReSharper disable once InconsistentNaming
    private readonly Guid myMVID;

    private readonly Dictionary<MetadataToken, IMetadataMethod> myMetadataMethodsByToken =
      new Dictionary<MetadataToken, IMetadataMethod>();

    /// <summary>
    /// A list per key, because several methods (overloads) can share one type name and method name.
    /// </summary>
    private readonly Dictionary<ActualIssuesService.TypeFqnAndMethodName, List<IMetadataMethod>>
      myMetadataMethodsByName = new Dictionary<ActualIssuesService.TypeFqnAndMethodName, List<IMetadataMethod>>();
    
    public ModuleMetadata([NotNull] FileSystemPath moduleIlPath) {
      ModulePath = moduleIlPath ?? throw new ArgumentNullException(nameof(moduleIlPath));
      
      myMetadataLoader = new MetadataLoader(MetadataProviderFactory.DefaultProvider, new FailAssemblyResolver(OnError.LogException, null)
        , /*ignoreRetargetability = */false
        /*, loadTypeMembers = */ , true);

      // The reader and MVID come back through out parameters, since readonly fields can only be
      // assigned in the constructor.
      LoadMetaData(
        moduleIlPath, 
        myMetadataMethodsByToken, myMetadataMethodsByName, out myImageBodyReader, out myMVID);
    }

    private void LoadMetaData([NotNull] FileSystemPath moduleIlPath,
      Dictionary<MetadataToken, IMetadataMethod> metadataMethodsByToken,
      Dictionary<ActualIssuesService.TypeFqnAndMethodName, List<IMetadataMethod>> metadataMethodsByName,
      out IImageBodyReader imageBodyReader,
      out Guid mvid) {
      
      // A relative or missing path leaves both indexes empty, the reader null and the MVID
      // Guid.Empty.
      if (!moduleIlPath.IsAbsolute || !moduleIlPath.ExistsFile) {
        imageBodyReader = null;
        mvid = Guid.Empty;
        return;
      }

      // Comparing this timestamp with one taken after loading detects the file being rewritten
      // mid-read. The throw below is caught and ends with a null reader.
      var timestampOnStart = moduleIlPath.FileModificationTimeUtc;

      try {
        var metadataAssembly = myMetadataLoader.LoadFrom(moduleIlPath, info => false, true);

        mvid = metadataAssembly.Mvid;
        imageBodyReader = new ImageBodyReader(metadataAssembly);
        var timestampAfter = moduleIlPath.FileModificationTimeUtc;
        if (timestampAfter != timestampOnStart) {
          imageBodyReader.Dispose();
          throw new ApplicationException("file was modified while reading");
        }
        foreach (var type in metadataAssembly.GetTypes()) {
          foreach (var method in type.GetMethods()) {
            metadataMethodsByToken.Add(method.Token, method);
            var name = new ActualIssuesService.TypeFqnAndMethodName(method);
            if (!metadataMethodsByName.TryGetValue(name, out var list)) {
              list = new List<IMetadataMethod>();
              metadataMethodsByName.Add(name, list);
            }
            list.Add(method);
          }
        }
      }
      catch (Exception e) {
        // Every failure, including that modification check, leaves the reader null and the MVID
        // empty. Methods already added to the indexes stay there.
        imageBodyReader = null;
        mvid = Guid.Empty;
        ourLogger.Warn(e, ExceptionOrigin.External, $"Can't load module metadata {moduleIlPath}");
      }
    }


    [CanBeNull]
    public long? CalculateHash(MetadataToken methodToken) {
      // An unknown token yields null rather than an exception.
      if (!myMetadataMethodsByToken.TryGetValue(methodToken, out var method)) {
        return null;
      }

      return CalculateHash(method);
    }

    [CanBeNull]
    private long? CalculateHash(IMetadataMethod method) {
      // A missing reader or a method without a body both give null.
      var body = myImageBodyReader?.GetMethodBody(method);

      if (body == null)
        return null;

      var hash = MethodHashCalculator.ComputeMethodBodyHash(body, myMethodSpecificationHashesCache, myImageBodyReader);
      // Mixing in the type name and method name makes identical bodies in different methods hash
      // differently.
      hash = HashEx.AddHash(hash, HashEx.ComputeStringHash(method.DeclaringType.FullyQualifiedName));
      hash = HashEx.AddHash(hash, HashEx.ComputeStringHash(method.Name));
      return hash;
    }

    [NotNull]
    public List<KeyValuePair<MetadataToken, long>> GetMethodsHashes(ActualIssuesService.TypeFqnAndMethodName typeFqnAndMethodName) {     
      // Unlike CalculateHash by token, which returns null, this throws when no reader was loaded.
      if (!IsImageBodyLoaded)
        throw new ApplicationException("Method body is not loaded");

      if (!myMetadataMethodsByName.TryGetValue(typeFqnAndMethodName, out var methods)) {
        return new List<KeyValuePair<MetadataToken, long>>();
      }

      var result = new List<KeyValuePair<MetadataToken, long>>();
      foreach (var metadataMethod in methods) {
        var hash = CalculateHash(metadataMethod);
        // Methods without a body are skipped, so the result can hold fewer entries than there are
        // overloads.
        if (hash != null) {
          result.Add(new KeyValuePair<MetadataToken, long>(metadataMethod.Token, hash.Value));
        }
      }

      return result;
    }

    public bool IsImageBodyLoaded => myImageBodyReader != null;

    public FileSystemPath ModulePath { get; }

    // ReSharper disable once InconsistentNaming
    public Guid MVID => myMVID;
    private static readonly ILogger ourLogger = Logger.GetLogger<ModuleMetadata>();

    public void Dispose() {
      myImageBodyReader?.Dispose();
      myMetadataLoader.Dispose();
    }
  }
}
