// Stand-in for the maker's metadata library (JetBrains.Metadata.Reader.API.MetadataLoader): loads real assemblies
// through System.Reflection.Metadata and resolves their references (loaded assemblies, then the folders of loaded
// assemblies, then the runtime's folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Metadata.Utils;
using JetBrains.Util;

namespace JetBrains.Metadata.Reader.API
{
  public class MetadataLoader : IDisposable
  {
    private readonly List<MetadataAssembly> myAssemblies = new List<MetadataAssembly>();
    private readonly List<string> myDirectories = new List<string>();
    private MetadataAssembly myCoreLibrary;

    public MetadataLoader(params FileSystemPath[] searchDirectories)
    {
      myDirectories.AddRange(searchDirectories.Select(x => x.FullPath));
    }

    /// <summary>A loader that asks the resolver for the references it finds neither loaded nor in its folders. The
    /// assemblies are always read from their files, with their members, so the provider and the flags change nothing
    /// here.</summary>
    public MetadataLoader(JetBrains.Metadata.Access.IMetadataProvider metadataProvider, IAssemblyResolver assemblyResolver,
      bool ignoreRetargetability, bool loadTypeMembers)
    {
      myAssemblyResolver = assemblyResolver;
    }

    public MetadataLoader(JetBrains.Metadata.Access.IMetadataProvider metadataProvider, IAssemblyResolver assemblyResolver)
      : this(metadataProvider, assemblyResolver, false, true)
    {
    }

    private readonly IAssemblyResolver myAssemblyResolver;

    public MetadataLoader(IAssemblyResolver assemblyResolver) : this(null, assemblyResolver)
    {
    }

    /// <summary>The assembly at the path, or null where the file is no readable assembly.</summary>
    public IMetadataAssembly TryLoadFrom(FileSystemPath path, Func<AssemblyNameInfo, bool> loadReferencedAssemblies)
    {
      try
      {
        return LoadFrom(path, loadReferencedAssemblies);
      }
      catch (Exception e) when (e is IOException || e is BadImageFormatException || e is UnauthorizedAccessException || e is InvalidOperationException)
      {
        return null;
      }
    }

    public IMetadataAssembly LoadFrom(FileSystemPath path, Func<AssemblyNameInfo, bool> loadReferencedAssemblies = null)
    {
      lock (myAssemblies)
      {
        var loaded = myAssemblies.FirstOrDefault(x => x.Location == path);
        if (loaded != null) return loaded;
        var assembly = new MetadataAssembly(this, File.ReadAllBytes(path.FullPath), path);
        myAssemblies.Add(assembly);
        var directory = path.Directory.FullPath;
        if (!myDirectories.Contains(directory)) myDirectories.Add(directory);
        return assembly;
      }
    }

    /// <summary>
    /// Reads the assembly at the path. References are resolved on demand, so the predicate on referenced assembly
    /// names is not asked; the file is always read into memory and closed at once.
    /// </summary>
    public IMetadataAssembly LoadFrom(FileSystemPath path, Func<System.Reflection.AssemblyName, bool> loadReferencedAssembly, bool readIntoMemory) => LoadFrom(path);

    /// <summary>Loads an assembly image from memory; the location is only informative.</summary>
    public IMetadataAssembly LoadFrom(byte[] image, FileSystemPath location = null)
    {
      lock (myAssemblies)
      {
        var assembly = new MetadataAssembly(this, image, location ?? FileSystemPath.Empty);
        myAssemblies.Add(assembly);
        return assembly;
      }
    }

    public IMetadataAssembly LoadAssemblyModule(byte[] image) => LoadFrom(image);

    /// <summary>Forgets the loaded assembly with the module version id (its module was unloaded).</summary>
    public void RemoveAssemblyByMvid(Guid mvid)
    {
      lock (myAssemblies)
        myAssemblies.RemoveAll(x => x.Mvid == mvid && x != myCoreLibrary);
    }

    /// <summary>
    /// Loads a module from its metadata access (an in-memory image read by
    /// <see cref="JetBrains.Metadata.Access.ILReader.ILReaderMetadataAccess"/>) or, failing that, from its file. The
    /// module token, the reference predicate and the flag change nothing here: references are resolved on demand.
    /// </summary>
    public IMetadataAssembly LoadAssemblyModule(FileSystemPath location, JetBrains.Metadata.Access.IMetadataAccess access,
      JetBrains.Metadata.Access.MetadataToken moduleToken, Func<AssemblyNameInfo, bool> loadReferencedAssemblies, bool readIntoMemory,
      IModuleReferenceResolveContext context = null)
    {
      if (access is JetBrains.Metadata.Access.ILReader.ILReaderMetadataAccess inMemory)
        return LoadFrom(inMemory.Image, location ?? inMemory.Location);
      if (location != null && !location.IsEmpty)
        return LoadFrom(location);
      throw new ArgumentException("Neither an in-memory image nor a file location is given for the module");
    }

    /// <summary>The loaded assembly with this name, else the first file of that name in the search folders.</summary>
    public IMetadataAssembly TryResolve(AssemblyNameInfo name)
    {
      if (name.IsNullOrEmpty()) return null;
      if (string.Equals(name.Name, "mscorlib", StringComparison.OrdinalIgnoreCase) && CoreLibrary.AssemblyName.Name == "mscorlib")
        return CoreLibrary;
      lock (myAssemblies)
      {
        var loaded = myAssemblies.FirstOrDefault(x => string.Equals(x.AssemblyName.Name, name.Name, StringComparison.OrdinalIgnoreCase));
        if (loaded != null) return loaded;
      }

      var runtimeDirectory = Path.GetDirectoryName(typeof(object).Assembly.Location);
      foreach (var directory in myDirectories.Concat(new[] {runtimeDirectory, Path.Combine(runtimeDirectory, "Facades")}))
      foreach (var extension in new[] {".dll", ".exe"})
      {
        var file = Path.Combine(directory, name.Name + extension);
        if (File.Exists(file))
          return LoadFrom(FileSystemPath.Parse(file));
      }
      if (myAssemblyResolver != null)
      {
        myAssemblyResolver.ResolveAssembly(name, out var location, UniversalModuleReferenceContext.Instance);
        if (location != null && location.ExistsFile)
          return LoadFrom(location);
      }
      return null;
    }

    /// <summary>The runtime's core library, the one defining System.Object for this process.</summary>
    public IMetadataAssembly CoreLibrary
    {
      get
      {
        if (myCoreLibrary != null) return myCoreLibrary;
        lock (myAssemblies)
        {
          myCoreLibrary = myAssemblies.FirstOrDefault(x => x.ReferencedAssembliesNames.Length == 0 && x.GetTypeInfoFromQualifiedName("System.Object", false) != null);
          if (myCoreLibrary == null)
          {
            var location = FileSystemPath.Parse(typeof(object).Assembly.Location);
            myCoreLibrary = new MetadataAssembly(this, File.ReadAllBytes(location.FullPath), location);
            myAssemblies.Add(myCoreLibrary);
          }
          return myCoreLibrary;
        }
      }
    }

    public IMetadataTypeInfo GetWellKnownType(ElementType elementType)
    {
      var name = GetWellKnownTypeName(elementType);
      return name == null ? null : CoreLibrary.GetTypeInfoFromQualifiedName(name, false);
    }

    internal static string GetWellKnownTypeName(ElementType elementType)
    {
      switch (elementType)
      {
        case ElementType.Void: return "System.Void";
        case ElementType.Boolean: return "System.Boolean";
        case ElementType.Char: return "System.Char";
        case ElementType.I1: return "System.SByte";
        case ElementType.U1: return "System.Byte";
        case ElementType.I2: return "System.Int16";
        case ElementType.U2: return "System.UInt16";
        case ElementType.I4: return "System.Int32";
        case ElementType.U4: return "System.UInt32";
        case ElementType.I8: return "System.Int64";
        case ElementType.U8: return "System.UInt64";
        case ElementType.R4: return "System.Single";
        case ElementType.R8: return "System.Double";
        case ElementType.String: return "System.String";
        case ElementType.I: return "System.IntPtr";
        case ElementType.U: return "System.UIntPtr";
        case ElementType.Object: return "System.Object";
        case ElementType.TypedByRef: return "System.TypedReference";
        case ElementType.Array: case ElementType.SzArray: return "System.Array";
        case ElementType.ValueType: return "System.ValueType";
        default: return null;
      }
    }

    public void Dispose()
    {
      lock (myAssemblies)
      {
        foreach (var assembly in myAssemblies)
          assembly.Dispose();
        myAssemblies.Clear();
        myCoreLibrary = null;
      }
    }
  }
}
