// Stand-in for the maker's metadata library (JetBrains.Metadata.Reader.API): more questions about metadata types —
// their arguments, bases and interfaces, CLR-style names, implicit conversions and primitive kinds.
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Utils;

namespace JetBrains.Metadata.Reader.API
{
  public static class MetadataTypeQueriesEx
  {
    extension(IMetadataAssemblyInternals assembly)
    {
      public IMetadataAccess MetadataAccess => ((IMetadataAssembly) assembly).MetadataAccess;
    }

    public static IMetadataType[] GetGenericArgumentsForType(this IMetadataType type) =>
      (type as IMetadataClassType)?.Arguments ?? new IMetadataType[0];

    /// <summary>The interfaces the class type declares, with its arguments put in.</summary>
    public static IMetadataClassType[] GetInterfaces(this IMetadataClassType type) =>
      type.Type.Interfaces.Select(x => (IMetadataClassType) ((IMetadataType) x).SubstituteGenericArguments(type)).ToArray();

    /// <summary>Every base class and every interface the type implements, nearest first.</summary>
    public static IEnumerable<IMetadataClassType> GetBaseTypesAndInterfacesRecursive(this IMetadataClassType type)
    {
      var seen = new HashSet<string>();
      var queue = new Queue<IMetadataClassType>();
      queue.Enqueue(type);
      while (queue.Count > 0)
      {
        var current = queue.Dequeue();
        if (current.Type == null) continue;
        var bases = new List<IMetadataClassType>();
        if (current.GetBaseType() is IMetadataClassType baseType) bases.Add(baseType);
        bases.AddRange(current.GetInterfaces());
        foreach (var next in bases.Where(x => seen.Add(x.FullName)))
        {
          yield return next;
          queue.Enqueue(next);
        }
      }
    }

    /// <summary>The type's name with its generic parameters, e.g. "Dictionary&lt;TKey, TValue&gt;".</summary>
    public static string ShortNameWithTypeParameters(this IMetadataTypeInfo type)
    {
      var name = type.Name;
      var tick = name.IndexOf('`');
      if (tick >= 0) name = name.Substring(0, tick);
      return type.GenericParameters.Length == 0 ? name : name + "<" + string.Join(", ", type.GenericParameters.Select(x => x.Name)) + ">";
    }
  }
}
