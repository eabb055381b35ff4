/*
 * Answers the metadata queries for types and methods read from the debuggee's assemblies, mostly
 * by reading the metadata objects' own properties. The two GetMethods overloads share one filter
 * that turns BindingFlags into static/instance and public/non-public tests. Types count as equal
 * by full name and by assembly name without regard to case, rather than by reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JetBrains.Metadata.Reader.API;

namespace Mono.Debugging.Tools.Impl
{
  /// <summary>
  /// <see cref="IMetadataTools{TMetaType,TMetaMethod}"/> over the metadata read from the debuggee's assemblies
  /// (JetBrains.Metadata): the same answers for every back end.
  /// </summary>
  public class MetadataTools : IMetadataTools<IMetadataTypeInfo, IMetadataMethod>
  {
    public IEqualityComparer<IMetadataTypeInfo> TypeComparer { get; } = new TypeInfoComparer();

    /// <summary>
    /// A type with no base type yields null.
    /// </summary>
    public IMetadataTypeInfo GetBaseType(IMetadataTypeInfo type) => type.Base?.Type;

    public IMetadataMethod[] GetMethods(IMetadataTypeInfo typeInfo, BindingFlags flags = BindingFlags.Default) =>
      typeInfo.GetMethods().Where(x => Matches(x, flags)).ToArray();

    public IMetadataMethod[] GetMethods(IMetadataTypeInfo typeInfo, string name, bool caseSensitive = true, BindingFlags flags = BindingFlags.Default)
    {
      var comparison = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
      // Ordinal comparison, with case ignored when caseSensitive is false; the binding-flags
      // filter applies after the name test.
      return typeInfo.GetMethods().Where(x => string.Equals(x.Name, name, comparison) && Matches(x, flags)).ToArray();
    }

    public IMetadataTypeInfo GetDeclaringType(IMetadataMethod method) => method.DeclaringType;

    public IMetadataTypeInfo GetDeclaringType(IMetadataTypeInfo type) => type.DeclaringType;

    public IMetadataTypeInfo[] GetNestedTypes(IMetadataTypeInfo type) => type.GetNestedTypes();

    public string GetFullyQualifiedName(IMetadataTypeInfo type) => type.FullyQualifiedName;

    public string GetShortName(IMetadataTypeInfo type) => type.Name;

    public bool IsStatic(IMetadataMethod method) => method.IsStatic;

    /// <summary>Whether the method's assembly, or an assembly it references, defines the type.</summary>
    public bool TypeIsAvailable(string typeName, IMetadataMethod metaMethod)
    {
      // A method with no declaring type, or a declaring type with no assembly, makes the answer
      // false.
      var assembly = metaMethod.DeclaringType?.Assembly;
      return assembly != null && assembly.GetTypeInfoFromQualifiedName(typeName, true) != null;
    }

    /// <summary>
    /// Only a return type that is a class type gives its type info; any other kind of return type,
    /// or none, gives null.
    /// </summary>
    public IMetadataTypeInfo GetReturnType(IMetadataMethod method) => (method.ReturnValue?.Type as IMetadataClassType)?.Type;

    /// <summary>BindingFlags.Default matches every method; otherwise the static/instance and public/non-public
    /// flags given must match.</summary>
    private static bool Matches(IMetadataMethod method, BindingFlags flags)
    {
      if (flags == BindingFlags.Default) return true;
      // A flag group that is empty allows both of its cases. With flags Public|Static, a public
      // static method matches and a public instance method fails; with Public alone, static and
      // instance methods both pass if they are public.
      var staticOk = (flags & (BindingFlags.Static | BindingFlags.Instance)) == 0 ||
                     (method.IsStatic ? (flags & BindingFlags.Static) != 0 : (flags & BindingFlags.Instance) != 0);
      var accessOk = (flags & (BindingFlags.Public | BindingFlags.NonPublic)) == 0 ||
                     (method.IsPublic ? (flags & BindingFlags.Public) != 0 : (flags & BindingFlags.NonPublic) != 0);
      return staticOk && accessOk;
    }

    private sealed class TypeInfoComparer : IEqualityComparer<IMetadataTypeInfo>
    {
      /// <summary>
      /// Two distinct objects are equal when the full names match and the declaring assembly names
      /// match ignoring case; two null assembly names also count as equal.
      /// </summary>
      public bool Equals(IMetadataTypeInfo x, IMetadataTypeInfo y) =>
        ReferenceEquals(x, y) || x != null && y != null && x.FullyQualifiedName == y.FullyQualifiedName &&
        string.Equals(x.DeclaringAssemblyName?.Name, y.DeclaringAssemblyName?.Name, StringComparison.OrdinalIgnoreCase);

      /// <summary>
      /// Hashes only the full name, so objects that Equals calls equal always hash alike.
      /// </summary>
      public int GetHashCode(IMetadataTypeInfo obj) => obj.FullyQualifiedName.GetHashCode();
    }
  }
}
