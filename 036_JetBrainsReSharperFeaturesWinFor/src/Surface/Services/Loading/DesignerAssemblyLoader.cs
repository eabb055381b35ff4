/*
 * Loads assemblies for the designer by resolving a full assembly name to a file in known folders
 * or the current runtime's GAC. It reads that file's bytes, loads them, and caches the assembly
 * together with its path. Later calls with the same name string reuse the cached assembly, and
 * GetLoadedAssemblyPath answers only for names loaded this way. The Safe methods run inside a
 * CurrentDomainAssemblyResolver scope created with this loader.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using JetBrains.Annotations;
using JetBrains.Diagnostics;
using JetBrains.Metadata.Reader.API;
using JetBrains.Metadata.Reader.Impl;
using JetBrains.Metadata.Utils;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.Loading
{
  public class DesignerAssemblyLoader : IAssemblyLoader
  {
    private readonly ILogger myLogger;
    private readonly IAssemblyResolver myAssemblyResolver;

    /// <summary>
    /// Kept apart from the combined resolver so AddDirectory can extend the folders it searches.
    /// </summary>
    private readonly AssemblyResolverOnFolders myFolderAssemblyResolver;
    // Avoids double loading of assemblies
    private readonly Dictionary<string, AssemblyAndLocation> myLoadedAssemblies = new Dictionary<string, AssemblyAndLocation>();

    public DesignerAssemblyLoader(ILogger logger, params FileSystemPath[] knownDirectories)
    {
      myLogger = logger;
      myFolderAssemblyResolver = new AssemblyResolverOnFolders(knownDirectories);
      myAssemblyResolver = new CombiningAssemblyResolver(
        myFolderAssemblyResolver,
        DotNetFrameworkGacAssemblyResolver.CreateOnCurrentRuntimeGac(GacResolvePreferences.FilterPlatform));
    }

    public virtual Assembly GetAssemblyByName(string fullAssemblyName)
    {
      var assemblyName = fullAssemblyName;
      // The cache is matched by the exact name string passed in.
      if (myLoadedAssemblies.TryGetValue(assemblyName, out var result))
        return result.Assembly;

      var name = AssemblyNameInfo.Parse(assemblyName);
      myAssemblyResolver.ResolveAssembly(name, out FileSystemPath realPath, new EmptyResolveContext());
      // An unresolved name is logged and gives null rather than an exception.
      if (realPath == null)
      {
        myLogger.Verbose("Can't load assembly: " + fullAssemblyName);
        return null;
      }

      // Loading from bytes leaves the file unlocked and gives the assembly an empty Location,
      // which is why the resolved path is stored alongside it.
      result = new AssemblyAndLocation(Assembly.Load(File.ReadAllBytes(realPath.FullPath)), realPath);
      myLoadedAssemblies.Add(fullAssemblyName, result);
      return result.Assembly;
    }

    [CanBeNull]
    public Assembly SafeGetAssemblyByName([NotNull] string fullAssemblyName)
    {
      using (CurrentDomainAssemblyResolver.WithKnownAssemblies(this))
        return GetAssemblyByName(fullAssemblyName);
    }

    [CanBeNull]
    public System.Type SafeGetType([NotNull] string typeName, [CanBeNull] Assembly assembly)
    {
      using (CurrentDomainAssemblyResolver.WithKnownAssemblies(this))
        return assembly?.GetType(typeName, true, true);
    }

    [CanBeNull]
    public FileSystemPath GetLoadedAssemblyPath(string fullAssemblyName)
    {
      return myLoadedAssemblies.TryGetValue(fullAssemblyName, out var value) ? value.Location : null;
    }

    public void AddDirectory([NotNull] FileSystemPath directoryPath)
    {
      // A directory already covered by the resolve paths is not added again.
      if (myFolderAssemblyResolver.IsUnderResolvePaths(directoryPath))
        return;

      myFolderAssemblyResolver.AddPath(directoryPath);
    }

    /// <summary>
    /// Pairs a loaded assembly with the file it was read from.
    /// </summary>
    private readonly struct AssemblyAndLocation
    {
      public Assembly Assembly { get; }
      public FileSystemPath Location { get; }

      public AssemblyAndLocation(Assembly assembly, FileSystemPath location)
      {
        Assembly = assembly;
        Location = location;
      }
    }
  }
}
