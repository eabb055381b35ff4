// Stand-in for the maker's metadata library (JetBrains.Metadata.Reader.API.MetadataUtil): questions about types and
// methods read from metadata.
using System;
using System.IO;
using System.Linq;
using JetBrains.Metadata.Utils;

namespace JetBrains.Metadata.Reader.API
{
  public static class MetadataUtil
  {
    /// <summary>Whether the type is declared in the runtime's core library (the assembly that defines System.Object).</summary>
    public static bool IsRuntimeCoreLibType(IMetadataType type) => MetadataTypeEx.IsRuntimeCoreLibType(type);

    /// <summary>Whether the module file is a runtime core library (mscorlib, System.Private.CoreLib, netstandard).</summary>
    public static bool IsRuntimeCoreLibAssembly(string moduleFileName)
    {
      if (string.IsNullOrEmpty(moduleFileName)) return false;
      var name = Path.GetFileNameWithoutExtension(moduleFileName);
      return string.Equals(name, "mscorlib", StringComparison.OrdinalIgnoreCase) ||
             string.Equals(name, "System.Private.CoreLib", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>The type definition behind a class type, or null for arrays, pointers and other constructed types.</summary>
    public static IMetadataTypeInfo GetTypeInfoForMetadataType(IMetadataType type) => (type as IMetadataClassType)?.Type;

    /// <summary>Whether the method carries an attribute of any of the given types (compared by full name).</summary>
    public static bool HasAttributeOfTypes(IMetadataMethod method, params Type[] attributeTypes) =>
      method.CustomAttributesTypeNames.Any(name => attributeTypes.Any(t => t.FullName == name.FullName.GetText()));

    public static bool IsGeneric(IMetadataMethod method) => method.GenericArguments.Length > 0;
  }
}
