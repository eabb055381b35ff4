using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Metadata.Reader.API;
using JetBrains.Metadata.Utils;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.Model2.Assemblies.Interfaces;
using JetBrains.Util;

namespace Diagramming
{
  /// <summary>
  /// Makes the project model's assemblies for the assembly files of a folder (read by the metadata reader): each with
  /// its file, and with a reference to each assembly its manifest names that is also in the folder (the others the
  /// project model doesn't know).
  /// </summary>
  public static class AssemblyModelBuilder
  {
    public static IDictionary<string, SolutionAssembly> FromFolder(ISolution solution, string folder)
    {
      var files = Directory.GetFiles(folder, "*.dll").Concat(Directory.GetFiles(folder, "*.exe")).OrderBy(file => file, StringComparer.Ordinal).ToList();
      var assemblies = new Dictionary<string, SolutionAssembly>(StringComparer.OrdinalIgnoreCase);
      var references = new Dictionary<SolutionAssembly, AssemblyNameInfo[]>();
      using (var loader = new MetadataLoader(FileSystemPath.Parse(folder)))
      {
        foreach (var file in files)
        {
          var metadata = loader.TryLoadFrom(FileSystemPath.Parse(file), name => false);
          if (metadata == null || metadata.AssemblyName == null || assemblies.ContainsKey(metadata.AssemblyName.Name)) continue;
          var assembly = new SolutionAssembly(solution, metadata.AssemblyName, metadata.Mvid, FileSystemPath.Parse(file));
          assemblies[metadata.AssemblyName.Name] = assembly;
          references[assembly] = metadata.ReferencedAssembliesNames;
        }
      }
      foreach (var pair in references)
        foreach (var name in pair.Value)
          if (assemblies.TryGetValue(name.Name, out var target))
            pair.Key.AddReference(name, target);
      return assemblies;
    }
  }
}
