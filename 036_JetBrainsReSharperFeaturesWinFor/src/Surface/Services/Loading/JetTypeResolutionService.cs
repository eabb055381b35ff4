/*
 * Resolves type names for the designer from three sources. The first is a cache of the types in
 * assemblies already loaded in the current AppDomain. The second is a type-name-to-assembly map
 * filled by UpdateTypeToAssemblyCache. The third is assemblies the Loader loads on demand from the
 * directories of the reference assemblies. GetType parses the name with CodeTypeReference,
 * resolves the base type and any generic arguments, then applies array rank, and
 * assembly-qualified lookups that succeed are added to the cache. ReferenceAssembly fires the
 * add-project-assembly signal with the path of an assembly the Loader has already loaded.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JetBrains.Annotations;
using JetBrains.Collections.Viewable;
using JetBrains.Diagnostics;
using JetBrains.Metadata.Utils;
using JetBrains.ReSharper.Features.WinForms.Designer.Protocol.Model;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.Loading
{
  public class JetTypeResolutionService
  {
    [NotNull] private readonly ISignal<FilePath> myAddProjectAssembly;
    /// <summary>
    /// Keyed by type full name, or by the whole assembly-qualified string when filled from
    /// GetTypeInternal.
    /// </summary>
    [NotNull] private readonly Dictionary<string, Type> myTypeCache;
    // Key - Type name, Value - Assembly name
    [NotNull] private readonly Dictionary<string, string> myTypeNameToAssemblyCache = new Dictionary<string, string>();

    public JetTypeResolutionService([NotNull] IEnumerable<FileSystemPath> referenceAssemblies, 
      [NotNull] ISignal<FilePath> addProjectAssembly, [NotNull] ILogger logger)
    {
      myAddProjectAssembly = addProjectAssembly;

      myTypeCache = new Dictionary<string, Type>();

      // Types are indexed by FullName, and when two assemblies define the same name the one
      // enumerated later wins. An assembly whose GetTypes throws contributes nothing.
      var assemblies = AppDomain.CurrentDomain.GetAssemblies();
      foreach (var assembly in assemblies)
        try
        {
          var types = assembly.GetTypes();
          foreach (var type in types)
          {
            // Protect me from duplicate type names
            if (type.FullName != null)
              myTypeCache[type.FullName] = type;
          }
        }
        catch (Exception)
        {
          // Ignored
        }
        
      // The Loader searches each distinct directory that holds a reference assembly.
      Loader = new WinFormsDesignerAssemblyLoader(logger, referenceAssemblies.Select(a=>a.Directory).Distinct().ToArray());
    }

    public WinFormsDesignerAssemblyLoader Loader { get; }

    public Assembly GetAssembly([NotNull] string fullAssemblyName)
    {
      return Loader.SafeGetAssemblyByName(fullAssemblyName);
    }

    public Assembly GetAssembly(AssemblyName name, bool throwOnError)
    {
      var assembly = Loader.SafeGetAssemblyByName(name.FullName);
      if (assembly != null)
        return assembly;
      if (throwOnError)
        throw new TypeLoadException($"Failed to load assembly {name}");
      return null;
    }

    public Type GetType(string name, bool throwOnError)
    {
      var codeTypeReference = new CodeTypeReference(name);

      // Names with generic or array syntax are reduced to their base type name; for System.Int32[]
      // that is System.Int32, with ArrayRank 1.
      var baseTypeName = name.Contains("[") || name.Contains("`") ? codeTypeReference.BaseType : name;
      Type baseType;
      // The predefined map is tried first, and only a miss falls back to the type cache and the
      // name's own assembly part.
      if (TryGetFromPredefinedTypeCache(baseTypeName, out var type))
        baseType = type;
      else
        baseType = GetTypeInternal(baseTypeName, throwOnError);

      if (codeTypeReference.TypeArguments.Count != 0 && baseType != null)
      {
        var typeArguments = new List<Type>();
        // Each argument is resolved by its base type name only, and without throwing.
        foreach (CodeTypeReference typeArgument in codeTypeReference.TypeArguments)
        {
          if (TryGetFromPredefinedTypeCache(typeArgument.BaseType, out var tmpType))
            typeArguments.Add(tmpType);
          else
            typeArguments.Add(GetTypeInternal(typeArgument.BaseType, false));
        }

        baseType = baseType.MakeGenericType(typeArguments.ToArray());
      }

      if (codeTypeReference.ArrayRank > 0 && baseType != null)
        baseType = codeTypeReference.ArrayRank == 1 ? baseType.MakeArrayType() : baseType.MakeArrayType(codeTypeReference.ArrayRank);

      return baseType;
    }

    private Type GetTypeInternal(string name, bool throwOnError)
    {
      if (myTypeCache.TryGetValue(name, out var result))
        return result;

      // Without a comma after the first character the name carries no assembly part, and only the
      // cache could have answered it.
      var index = name.IndexOf(",", StringComparison.Ordinal);
      if (index <= 0)
        return null;

      var fullName = name;
      // Splitting at the first comma turns Foo.Bar, FooAsm, Culture=neutral into Foo.Bar and
      // FooAsm, Culture=neutral.
      var typeFullName = fullName.Substring(0, index);
      var assemblyFullName = fullName.Substring(index + 1, name.Length - index - 1).Trim();
      try
      {
        var assembly = Loader.SafeGetAssemblyByName(assemblyFullName);
        var type = Loader.SafeGetType(typeFullName, assembly);
        if (type == null)
          return null;
        
        myTypeCache[fullName] = type;
        return type;
      }
      catch (BadImageFormatException)
      {
        // The retry uses the bare type name, which has no comma, so it succeeds only if that name
        // is already in the type cache.
        return GetTypeInternal(typeFullName, throwOnError);
      }
    }

    public Type GetType([NotNull] string name, [NotNull] Assembly assembly)
    {
      // This overload caches by type name alone, so a cached name is returned whatever assembly is
      // passed.
      if (myTypeCache.TryGetValue(name, out var type))
        return type;

      var loadedType = Loader.SafeGetType(name, assembly);
      if (loadedType != null)
        myTypeCache[name] = loadedType;

      return loadedType;
    }

    public void ReferenceAssembly(AssemblyNameInfo name)
    {
      var assembly = Loader.GetLoadedAssemblyPath(name.FullName);
      // Only assemblies the Loader itself loaded have a known path; for others nothing is fired.
      if (assembly != null)
        myAddProjectAssembly.Fire(new FilePath(assembly.FullPath, false));
    }

    public void AddSearchableDirectory(FileSystemPath directoryPath)
    {
      Loader.AddDirectory(directoryPath);
    }

    public void ReferenceAssembly(AssemblyName name)
    {
      var assemblyName = GetPathOfAssembly(name);
      if (assemblyName != null)
        myAddProjectAssembly.Fire(new FilePath(assemblyName, false));
    }

    [CanBeNull]
    public string GetPathOfAssembly(AssemblyName name)
    {
      return Loader.GetLoadedAssemblyPath(name.FullName)?.FullPath;
    }

    private bool TryGetFromPredefinedTypeCache(string name, out Type type)
    {
      type = null;
      if (!myTypeNameToAssemblyCache.ContainsKey(name))
      {
        return false;
      }

      // A map entry from Foo.Bar to FooAsm becomes Foo.Bar, FooAsm, which GetTypeInternal then
      // splits and loads.
      var typeName = name + ", " + myTypeNameToAssemblyCache[name];
      type = GetTypeInternal(typeName, false);
      return type != null;
    }

    public void UpdateTypeToAssemblyCache(IEnumerable<string> typeToAssemblyCache)
    {
      foreach (var item in typeToAssemblyCache)
      {
        // Each entry has the form type|assembly. An entry without a bar maps the name to itself,
        // and a repeated type name keeps the last assembly seen.
        var parts = item.Split('|');
        var typeName = parts.First();
        var assemblyName = parts.Last();

        myTypeNameToAssemblyCache[typeName] = assemblyName;
      }
    }
  }
}
