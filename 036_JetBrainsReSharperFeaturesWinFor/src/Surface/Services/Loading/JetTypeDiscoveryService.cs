using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using JetBrains.Annotations;

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.Loading
{
  /// <summary>
  /// Finds types among the assemblies the designer's type loader can search.
  /// </summary>
  public class JetTypeDiscoveryService : ITypeDiscoveryService
  {
    [NotNull] private readonly JetTypeResolutionService myTypeResolutionService;

    public JetTypeDiscoveryService([NotNull] JetTypeResolutionService typeResolutionService)
    {
      myTypeResolutionService = typeResolutionService;
    }

    /// <summary>
    /// Types derived from the base type, or all types for a null base type; global types are those of GAC
    /// assemblies.
    /// </summary>
    public ICollection GetTypes(Type baseType, bool excludeGlobalTypes)
    {
      var result = new List<Type>();
      foreach (var assembly in myTypeResolutionService.Loader.SearchableAssemblies.ToList())
      {
        if (excludeGlobalTypes && assembly.GlobalAssemblyCache)
          continue;
        result.AddRange(GetTypes(assembly).Where(type => type != null && (baseType == null || baseType.IsAssignableFrom(type))));
      }
      return result;
    }

    [NotNull]
    private static IEnumerable<Type> GetTypes([NotNull] Assembly assembly)
    {
      try
      {
        return assembly.GetTypes();
      }
      catch (ReflectionTypeLoadException e)
      {
        return e.Types;
      }
    }
  }
}
