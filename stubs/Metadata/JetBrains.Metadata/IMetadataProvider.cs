// Stand-in for the maker's metadata library (JetBrains.Metadata.Access.IMetadataProvider,
// JetBrains.Metadata.Access.ILReader.ILReaderMetadataProvider): opens a module's metadata from its file, read
// through System.Reflection.Metadata (ILReaderMetadataAccess), until it is disposed.
using System;
using System.IO;
using JetBrains.Metadata.Reader.API;
using JetBrains.Util;

namespace JetBrains.Metadata.Access
{
  public interface IMetadataProvider
  {
    /// <summary>The context is the module whose reference the file is; reading the file's own metadata needs none.</summary>
    IMetadataAccess GetFromFile(FileSystemPath path, IModuleReferenceResolveContext context);

    void DisposeMetadataAccess(IMetadataAccess metadataAccess);
  }
}

namespace JetBrains.Metadata.Access.ILReader
{
  public class ILReaderMetadataProvider : IMetadataProvider
  {
    public static readonly ILReaderMetadataProvider Instance = new ILReaderMetadataProvider();

    /// <summary>The file's metadata; null when it can't be read.</summary>
    public IMetadataAccess TryGetFromFile(FileSystemPath path)
    {
      try
      {
        return GetFromFile(path, null);
      }
      catch (System.Exception)
      {
        return null;
      }
    }

    public IMetadataAccess GetFromFile(FileSystemPath path, IModuleReferenceResolveContext context)
    {
      using (var stream = File.OpenRead(path.FullPath))
        return new ILReaderMetadataAccess(stream, path, path.FileModificationTimeUtc);
    }

    public void DisposeMetadataAccess(IMetadataAccess metadataAccess) => ((IDisposable) metadataAccess).Dispose();
  }
}

namespace JetBrains.Metadata.Reader.Impl
{
  using JetBrains.Metadata.Access;
  using JetBrains.Metadata.Utils;

  public static class MetadataProviderFactory
  {
    public static IMetadataProvider DefaultProvider => JetBrains.Metadata.Access.ILReader.ILReaderMetadataProvider.Instance;
  }

  public enum OnError
  {
    LogException,
    Throw
  }

  /// <summary>Resolves nothing: each request is reported as the error handling says.</summary>
  public class FailAssemblyResolver : IAssemblyResolver
  {
    private readonly OnError myOnError;
    private readonly ILogger myLogger;

    public FailAssemblyResolver(OnError onError, ILogger logger)
    {
      myOnError = onError;
      myLogger = logger ?? Logger.GetLogger<FailAssemblyResolver>();
    }

    public IMetadataAccess ResolveAssembly(AssemblyNameInfo name, out FileSystemPath assemblyLocation, IModuleReferenceResolveContext moduleReferenceResolveContext)
    {
      assemblyLocation = null;
      var message = $"Assembly {name} is not resolved";
      switch (myOnError)
      {
        case OnError.LogException:
          myLogger.Warn(message);
          break;
        case OnError.Throw:
          throw new InvalidOperationException(message);
      }
      return null;
    }
  }
}
