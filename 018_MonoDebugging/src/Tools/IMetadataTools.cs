/*
 * Declares the queries that shared evaluation code runs on a back end's own type and method
 * objects: base, declaring and nested types, methods filtered by name and binding flags, names,
 * staticness and return types.
 */
using System.Collections.Generic;
using System.Reflection;
using JetBrains.Annotations;

namespace Mono.Debugging.Tools
{
  /// <summary>
  /// Queries over one back end's types and methods (its own metadata objects), so shared code can walk them.
  /// </summary>
  public interface IMetadataTools<TMetaType, TMetaMethod>
  {
    /// <summary>
    /// Type objects may not be reference-equal for the same type, so callers compare them through
    /// this comparer.
    /// </summary>
    [NotNull] IEqualityComparer<TMetaType> TypeComparer { get; }
    [CanBeNull] TMetaType GetBaseType([NotNull] TMetaType type);
    [NotNull] TMetaMethod[] GetMethods([NotNull] TMetaType typeInfo, BindingFlags flags = BindingFlags.Default);
    [NotNull] TMetaMethod[] GetMethods([NotNull] TMetaType typeInfo, [NotNull] string name, bool caseSensitive = true, BindingFlags flags = BindingFlags.Default);
    [CanBeNull] TMetaType GetDeclaringType([NotNull] TMetaMethod method);
    [CanBeNull] TMetaType GetDeclaringType([NotNull] TMetaType type);
    [NotNull] TMetaType[] GetNestedTypes([NotNull] TMetaType type);
    [NotNull] string GetFullyQualifiedName([NotNull] TMetaType type);
    [NotNull] string GetShortName([NotNull] TMetaType type);
    bool IsStatic([NotNull] TMetaMethod method);
    /// <summary>
    /// Answers whether a type named by its qualified name can be found from the method's context.
    /// </summary>
    bool TypeIsAvailable([NotNull] string typeName, [NotNull] TMetaMethod metaMethod);
    [CanBeNull] TMetaType GetReturnType([NotNull] TMetaMethod method);
  }
}
